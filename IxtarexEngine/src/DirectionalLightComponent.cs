using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A light from infinitely far, along the object's down axis; it reaches everywhere alike.
	/// </summary>
	[Ixtarex.Sequences.Scriptable]
	[Component("Graphics/Lighting/Directional Light")]
	public class DirectionalLightComponent : LightComponent
	{
		public DirectionalLightComponent() : this(IntPtr.Zero) { }

		public DirectionalLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
			SetLightType_private(LightType.Directional);
		}

		public override float Contribution(Vector3 position)
		{
			return LightIntensity;
		}
	}
}
