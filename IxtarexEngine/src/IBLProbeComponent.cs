using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An image based lighting probe of the native scene: the environment seen from the object,
	/// lighting what lies around it. By default its influence is a sphere around the object: full
	/// within InnerRadius, fading out up to OuterRadius.
	/// </summary>
	public abstract class IBLProbeComponent : SceneNodeComponent, Volume
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr IBLProbeComponent_Construct();

		protected IBLProbeComponent() : base(IntPtr.Zero)
		{
		}

		protected override void ConstructNative()
		{
			InitSelf(IBLProbeComponent_Construct(), true);
		}

		[Category("Influence")]
		public float InnerRadius { get; set; } = 5;

		[Category("Influence")]
		public float OuterRadius { get; set; } = 10;

		/// <summary>
		/// Inside InnerRadius: the distance from the object, and a weight of 1.
		/// </summary>
		public virtual bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight)
		{
			innerDist = (pos - GameObject.WorldPosition).Length;
			innerWeight = innerDist <= InnerRadius ? 1 : 0;
			return innerDist <= InnerRadius;
		}

		/// <summary>
		/// Inside OuterRadius: the distance from the object, and a weight falling from 1 at
		/// InnerRadius to 0 at OuterRadius.
		/// </summary>
		public virtual bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight)
		{
			outerDist = (pos - GameObject.WorldPosition).Length;
			outerWeight = GameMath.Clamp01((OuterRadius - outerDist) / System.Math.Max(OuterRadius - InnerRadius, 1e-4f));
			return outerDist <= OuterRadius;
		}

		/// <summary>
		/// The unit volume to the world: scaled by OuterRadius, moved to the object.
		/// </summary>
		public virtual unsafe Matrix4 GetVolumeToWorld()
		{
			return VolumeComponent.ScaleTranslation(new Vector3(OuterRadius, OuterRadius, OuterRadius), GameObject.WorldPosition);
		}

		protected static int ComputeFastToken(FastTokenKey fastTokenKey, int level)
		{
			return GetIndex(fastTokenKey, level);
		}
	}
}
