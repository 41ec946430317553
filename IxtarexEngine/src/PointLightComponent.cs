using System;
using System.ComponentModel;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A light from a sphere of PointRadius, in every direction.
	/// </summary>
	[Ixtarex.Sequences.Scriptable]
	[Component("Graphics/Lighting/Point Light")]
	public class PointLightComponent : LightComponent
	{
		public PointLightComponent() : this(IntPtr.Zero) { }

		public PointLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
			SetLightType_private(LightType.Point);
		}

		[Category("Point Light")]
		public float PointRadius
		{
			get { return GetPointRadius(); }
			set { SetPointRadius(value); }
		}
	}
}
