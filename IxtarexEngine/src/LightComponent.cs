/*
 * Wraps a native scene light node: ConstructNative creates the node, and each property reads or
 * writes it through the native pointer Self. Subclasses pick the node's light type with
 * SetLightType_private and expose the parameters of their kind through the protected get and set
 * pairs. LightUsage and HasPriority are plain managed properties. Contribution ranks a light at a
 * position from LightIntensity, LightRadius and the object's world position.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The base of the light components: a light node of the native scene of one LightType, with
	/// its color and intensity. Dynamic lights are handed to the shaders each frame by the
	/// LightManagerComponent (the strongest ones at the camera first); static ones are baked.
	/// </summary>
	public abstract class LightComponent : SceneNodeComponent
	{
		/// <summary>
		/// Held only by LightUsage, which defaults to Dynamic; no code here passes it to the native
		/// node.
		/// </summary>
		public enum Usage
		{
			Dynamic,
			Static
		}

		#region extern

		/// <summary>
		/// Every entry below takes the native node pointer as its first argument; the getters of
		/// the color write their result through the pointer they are given instead of returning it.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr LightComponent_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetLightType_private(IntPtr self, LightType type);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetLightColor(IntPtr self, IntPtr color);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_GetLightColor(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetLightIntensity(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float LightComponent_GetLightIntensity(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetLightRadius(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float LightComponent_GetLightRadius(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetPointRadius(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float LightComponent_GetPointRadius(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetConeAngle(IntPtr self, float degrees);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float LightComponent_GetConeAngle(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetInnerConeAngle(IntPtr self, float degrees);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float LightComponent_GetInnerConeAngle(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetAreaWidth(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float LightComponent_GetAreaWidth(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void LightComponent_SetAreaHeight(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float LightComponent_GetAreaHeight(IntPtr self);

		#endregion

		/// <summary>
		/// The scene node pointer is handed straight to the base class.
		/// </summary>
		protected LightComponent(IntPtr sceneNode) : base(sceneNode)
		{
		}

		protected override void ConstructNative()
		{
			// The native light node is created here and its pointer given to InitSelf, which the
			// property accessors then reach through Self.
			InitSelf(LightComponent_Construct(), true);
		}

		protected void SetLightType_private(LightType type)
		{
			// Called by subclasses to fix which kind of light the native node is.
			LightComponent_SetLightType_private(Self, type);
		}

		[Category("General")]
		public unsafe Color LightColor
		{
			get
			{
				Color result = Color.White;
				// The native call fills the local through its address; a local needs no pinning,
				// so the address stays valid for the call.
				LightComponent_GetLightColor(Self, (IntPtr)(&result));
				return result;
			}
			// value is a parameter on the stack, so its address can be passed directly for the
			// duration of the call.
			set { LightComponent_SetLightColor(Self, (IntPtr)(&value)); }
		}

		[Category("General")]
		public virtual float LightIntensity
		{
			// Virtual so a subclass can reinterpret intensity; it can still reach the native value
			// through GetLightIntensity and SetLightIntensity.
			get { return GetLightIntensity(); }
			set { SetLightIntensity(value); }
		}

		/// <summary>
		/// The distance at which the light's contribution falls to nothing.
		/// </summary>
		[Category("General")]
		public float LightRadius
		{
			get { return LightComponent_GetLightRadius(Self); }
			set { LightComponent_SetLightRadius(Self, value); }
		}

		[Category("General")]
		public Usage LightUsage { get; set; } = Usage.Dynamic;

		/// <summary>
		/// A light with priority is handed to the shaders before the others, however far.
		/// </summary>
		[Category("General")]
		public bool HasPriority { get; set; }

		/// <summary>
		/// How much the light gives at the position: its intensity over the squared distance,
		/// nothing beyond LightRadius (a radius of 0 reaches everywhere).
		/// </summary>
		public virtual float Contribution(Vector3 position)
		{
			// Straight-line distance from the light's game object to the queried position.
			float distance = (GameObject.WorldPosition - position).Length;
			// A radius of 0 or less skips this cut-off, so such a light reaches every distance.
			if (LightRadius > 0 && distance > LightRadius)
			{
				return 0;
			}
			// The squared distance is clamped to 1e-4 so a position on the light gives a finite
			// value: intensity 2 at distance 2 gives 2 / 4 = 0.5, and at distance 0 gives 2 /
			// 0.0001 = 20000.
			return LightIntensity / System.Math.Max(distance * distance, 1e-4f);
		}

		/// <summary>
		/// These protected pairs forward to the native node unchanged, for subclasses to wrap in
		/// properties of their own light type.
		/// </summary>
		protected float GetLightIntensity() { return LightComponent_GetLightIntensity(Self); }

		protected void SetLightIntensity(float value) { LightComponent_SetLightIntensity(Self, value); }

		protected float GetPointRadius() { return LightComponent_GetPointRadius(Self); }

		protected void SetPointRadius(float value) { LightComponent_SetPointRadius(Self, value); }

		protected float GetConeAngle() { return LightComponent_GetConeAngle(Self); }

		protected void SetConeAngle(float degrees) { LightComponent_SetConeAngle(Self, degrees); }

		protected float GetInnerConeAngle() { return LightComponent_GetInnerConeAngle(Self); }

		protected void SetInnerConeAngle(float degrees) { LightComponent_SetInnerConeAngle(Self, degrees); }

		protected float GetAreaWidth() { return LightComponent_GetAreaWidth(Self); }

		protected void SetAreaWidth(float value) { LightComponent_SetAreaWidth(Self, value); }

		protected float GetAreaHeight() { return LightComponent_GetAreaHeight(Self); }

		protected void SetAreaHeight(float value) { LightComponent_SetAreaHeight(Self, value); }
	}
}
