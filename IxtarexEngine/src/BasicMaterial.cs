using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A material made in code, lit by an ambient and a diffuse color (editor gizmos, debug
	/// drawing), with the render states of MaterialStates.
	/// </summary>
	public class BasicMaterial : Material
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr BasicMaterial_Construct(MaterialStates states);

		public BasicMaterial(MaterialStates states) : base(BasicMaterial_Construct(states))
		{
		}

		public Color32 AmbiantLightColor
		{
			get { return GetParameter("AmbiantLightColor").GetColor32(); }
			set { GetParameter("AmbiantLightColor").SetValue(value); }
		}

		public Color32 DiffuseColor
		{
			get { return GetParameter("DiffuseColor").GetColor32(); }
			set { GetParameter("DiffuseColor").SetValue(value); }
		}
	}
}
