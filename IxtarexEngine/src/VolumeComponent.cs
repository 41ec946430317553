using System.ComponentModel;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A box volume on its game object: Size around the object (in its space, moved and scaled
	/// with it), whose influence is full inside the box shrunk by Falloff on each side and fades
	/// out to the box's faces.
	/// </summary>
	[Component("Graphics/Volume", true)]
	public class VolumeComponent : Component, Volume
	{
		[Category("Volume")]
		public Vector3 Size { get; set; } = new Vector3(1, 1, 1);

		[Category("Volume")]
		public float Falloff { get; set; } = 0.1f;

		/// <summary>
		/// How far inside the box the position is (negative outside): the smallest distance to a
		/// face, in the object's space.
		/// </summary>
		private float Depth(Vector3 pos)
		{
			Vector3 local = GameObject.WorldToObject(pos);
			float x = Size.X * 0.5f - System.Math.Abs(local.X);
			float y = Size.Y * 0.5f - System.Math.Abs(local.Y);
			float z = Size.Z * 0.5f - System.Math.Abs(local.Z);
			return System.Math.Min(x, System.Math.Min(y, z));
		}

		public bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight)
		{
			innerDist = Depth(pos) - Falloff;
			innerWeight = innerDist >= 0 ? 1 : 0;
			return innerDist >= 0;
		}

		public bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight)
		{
			outerDist = Depth(pos);
			outerWeight = GameMath.Clamp01(outerDist / System.Math.Max(Falloff, 1e-4f));
			return outerDist >= 0;
		}

		/// <summary>
		/// The unit cube to the world: scaled by Size, moved to the object.
		/// </summary>
		public Matrix4 GetVolumeToWorld()
		{
			return ScaleTranslation(Size * GameObject.AppliedScale, GameObject.WorldPosition);
		}

		/// <summary>
		/// A matrix that scales then moves (row vectors: the translation in M[12..14]).
		/// </summary>
		internal static unsafe Matrix4 ScaleTranslation(Vector3 scale, Vector3 translation)
		{
			Matrix4 m = default(Matrix4);
			m.M[0] = scale.X;
			m.M[5] = scale.Y;
			m.M[10] = scale.Z;
			m.M[12] = translation.X;
			m.M[13] = translation.Y;
			m.M[14] = translation.Z;
			m.M[15] = 1;
			return m;
		}
	}
}
