namespace Ixtarex.Engine
{
	/// <summary>
	/// What a world render pass draws; handed to the components' OnBeforeRender and OnRender.
	/// </summary>
	public class RenderInfo
	{
		public World World { get; private set; }

		public RenderFilter Filter { get; private set; }

		/// <summary>
		/// Whether the pass clears the target first.
		/// </summary>
		public bool Clear { get; private set; }

		/// <summary>
		/// The camera the pass is drawn through: the world's main camera.
		/// </summary>
		public CameraComponent Camera { get; private set; }

		public RenderInfo(World world, RenderFilter filter, bool clear)
		{
			World = world;
			Filter = filter;
			Clear = clear;
			Camera = world.MainCamera;
		}
	}
}
