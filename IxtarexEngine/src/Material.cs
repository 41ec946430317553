using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A material of the native renderer: the techniques of an effect file (a Collada .bdae
	/// library) with their parameters and render states. Several wrappers may share one native
	/// material (FromHandle); each holds a reference to it until disposed. The global parameters
	/// are shared by every shader (lights, environment maps).
	/// </summary>
	public class Material : IDisposable
	{
		#region extern

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_FromFile(string fileName, string technique);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_Grab(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_Drop(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_Clone(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool copyParameters);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_CopyFrom(IntPtr self, IntPtr other);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_GetName(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_GetFileName(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetCurrentTechnique(IntPtr self, string technique);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_GetCurrentTechnique(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Material_GetTechniqueCount(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_GetTechniqueName(IntPtr self, int index);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Material_GetTechniqueParameterCount(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_GetTechniqueParameterName(IntPtr self, int index);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Material_GetParameterId(IntPtr self, string name);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Material_GetGlobalParameterId(string name);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Material_AddGlobalParameter(string name, MaterialParameter.ValueType type, int count);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetDepthTestEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Material_GetDepthTestEnabled(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetDepthWriteEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Material_GetDepthWriteEnabled(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetCullMode(IntPtr self, CullMode value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern CullMode Material_GetCullMode(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetStencil(IntPtr self, StencilMode value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern StencilMode Material_GetStencil(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetBlendMode(IntPtr self, BlendMode value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern BlendMode Material_GetBlendMode(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetSortByMaterial(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Material_GetSortByMaterial(IntPtr self);

		#endregion

		protected Material(IntPtr handle)
		{
			Handle = handle;
			UserData = new MaterialUserData(this);
			FileName = Marshal.PtrToStringAnsi(Material_GetFileName(handle));
			if (FileName != null && GameApplication.Instance != null)
			{
				GameApplication.Instance.DataChanged += Game_DataChanged;
			}
		}

		public IntPtr Handle { get; private set; }

		/// <summary>
		/// The effect file the material comes from, null for one made in code.
		/// </summary>
		public string FileName { get; private set; }

		public string Name => Marshal.PtrToStringAnsi(Material_GetName(Handle));

		/// <summary>
		/// Raised when the material's effect file changes on disk.
		/// </summary>
		public event Action DataChanged;

		private void Game_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
		{
			if (string.Equals(e.FilePath, FileName, StringComparison.OrdinalIgnoreCase))
			{
				DataChanged?.Invoke();
			}
		}

		/// <summary>
		/// The material of an effect file, with the technique of that name current (its first one
		/// without); null when the file has no such material.
		/// </summary>
		public static Material FromFile(string fileName, string technique = null)
		{
			IntPtr handle = Material_FromFile(fileName, technique);
			return handle == IntPtr.Zero ? null : new Material(handle);
		}

		/// <summary>
		/// A wrapper of an existing native material, which it holds until disposed.
		/// </summary>
		public static Material FromHandle(IntPtr handle)
		{
			if (handle == IntPtr.Zero)
			{
				return null;
			}
			Material_Grab(handle);
			return new Material(handle);
		}

		/// <summary>
		/// A new native material with the same techniques and render states; with copyParameters,
		/// also the same parameter values.
		/// </summary>
		public Material Clone(bool copyParameters)
		{
			IntPtr handle = Material_Clone(Handle, copyParameters);
			return handle == IntPtr.Zero ? null : new Material(handle);
		}

		/// <summary>
		/// Takes the parameter values of the other material that this one has too.
		/// </summary>
		public void CopyFrom(Material other)
		{
			Material_CopyFrom(Handle, other.Handle);
		}

		public string CurrentTechnique
		{
			get { return Marshal.PtrToStringAnsi(Material_GetCurrentTechnique(Handle)); }
			set { Material_SetCurrentTechnique(Handle, value); }
		}

		public IEnumerable<string> Techniques
		{
			get
			{
				int count = Material_GetTechniqueCount(Handle);
				for (int i = 0; i < count; i++)
				{
					yield return Marshal.PtrToStringAnsi(Material_GetTechniqueName(Handle, i));
				}
			}
		}

		/// <summary>
		/// The names of the parameters of the current technique.
		/// </summary>
		public IEnumerable<string> GetCurrentTechniqueParameters()
		{
			int count = Material_GetTechniqueParameterCount(Handle);
			return Enumerable.Range(0, count).Select(i => Marshal.PtrToStringAnsi(Material_GetTechniqueParameterName(Handle, i))).ToList();
		}

		/// <summary>
		/// The parameter of that name; IsValid is false when the material has none.
		/// </summary>
		public MaterialParameter GetParameter(string name)
		{
			return new MaterialParameter(Handle, Material_GetParameterId(Handle, name));
		}

		public bool HasParameter(string name)
		{
			return GetParameter(name).IsValid;
		}

		/// <summary>
		/// The global parameter of that name; IsValid is false when none was added.
		/// </summary>
		public static MaterialParameter GetGlobalParameter(string name)
		{
			return new MaterialParameter(IntPtr.Zero, Material_GetGlobalParameterId(name));
		}

		/// <summary>
		/// Adds a global parameter of that type (an array of count values when count is above 1);
		/// an existing one of that name is returned as it is.
		/// </summary>
		public static MaterialParameter AddGlobalParameter(string name, Type type, int count = 1)
		{
			return new MaterialParameter(IntPtr.Zero, Material_AddGlobalParameter(name, MaterialParameter.GetValueType(type), count));
		}

		public bool DepthTestEnabled
		{
			get { return Material_GetDepthTestEnabled(Handle); }
			set { Material_SetDepthTestEnabled(Handle, value); }
		}

		public bool DepthWriteEnabled
		{
			get { return Material_GetDepthWriteEnabled(Handle); }
			set { Material_SetDepthWriteEnabled(Handle, value); }
		}

		public CullMode CullMode
		{
			get { return Material_GetCullMode(Handle); }
			set { Material_SetCullMode(Handle, value); }
		}

		public StencilMode Stencil
		{
			get { return Material_GetStencil(Handle); }
			set { Material_SetStencil(Handle, value); }
		}

		public BlendMode BlendMode
		{
			get { return Material_GetBlendMode(Handle); }
			set { Material_SetBlendMode(Handle, value); }
		}

		/// <summary>
		/// The renderer's settings kept with the material.
		/// </summary>
		public MaterialUserData UserData { get; private set; }

		public class MaterialUserData
		{
			private readonly Material material;

			internal MaterialUserData(Material material)
			{
				this.material = material;
			}

			/// <summary>
			/// Transparent objects of this material are drawn together instead of back to front.
			/// </summary>
			public bool SortByMaterial
			{
				get { return Material_GetSortByMaterial(material.Handle); }
				set { Material_SetSortByMaterial(material.Handle, value); }
			}
		}

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
			{
				if (FileName != null && GameApplication.Instance != null)
				{
					GameApplication.Instance.DataChanged -= Game_DataChanged;
				}
				Material_Drop(Handle);
				Handle = IntPtr.Zero;
			}
		}
	}
}
