// The native engine's own enums, as its functions take them.
namespace glitch.video
{
	/// <summary>
	/// Vertex attribute slots of the native renderer, numbered as Ixtarex.Engine.VertexAttributes.
	/// </summary>
	public enum E_VERTEX_ATTRIBUTE
	{
		EVA_POSITION = 0,
		EVA_TEXCOORD0 = 1,
		EVA_NORMAL = 17,
		EVA_COLOR0 = 18,
		EVA_COLOR1 = 19,
		EVA_COUNT = 32
	}

	/// <summary>
	/// Features that a video driver may have (see PostProcessManager.QueryFeature).
	/// </summary>
	public enum E_VIDEO_DRIVER_FEATURE
	{
		EVDF_RENDER_TO_TARGET = 0,
		EVDF_MULTISAMPLING,
		EVDF_DEPTH_TEXTURE,
		EVDF_HALF_FLOAT_RENDER_TARGET
	}
}

namespace glitch.scene
{
	/// <summary>
	/// How the native scene culls a node: never, by its box, by its box or sphere against the
	/// camera's frustum, or always.
	/// </summary>
	public enum E_CULLING_TYPE
	{
		EAC_OFF = 0,
		EAC_BOX,
		EAC_FRUSTUM_BOX,
		EAC_FRUSTUM_SPHERE,
		/// <summary>
		/// Culled always: the node is not drawn.
		/// </summary>
		EAC_ALWAYS_FAIL
	}
}

namespace glitch.collada
{
	/// <summary>
	/// An animation channel of a Collada file.
	/// </summary>
	public class SChannel
	{
		/// <summary>
		/// What a channel animates.
		/// </summary>
		public enum Type
		{
			Translation = 0,
			Rotation,
			Scale,
			Visibility,
			Weight,
			Other
		}
	}
}
