/*
 * Wraps one parameter of a native material, or a global parameter when the material pointer is
 * IntPtr.Zero, as a pointer and id pair that each native call receives unchanged. Typed setters
 * and getters move values across: Vector2, Vector3 and Color go as the address of a local copy,
 * Vector4 and Matrix4 by value, and arrays as an address with a count and element size. The object
 * forms choose the typed call from the parameter's native type when reading and from the value's
 * runtime type when writing. The last managed Texture set is kept so GetTexture can return it.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A parameter of a material (IntPtr.Zero for the global parameters), by its id in it; an id
	/// below 0 is a parameter the material does not have (IsValid false).
	/// </summary>
	public class MaterialParameter : IMaterialParameter
	{
		/// <summary>
		/// The value types of parameters as the native side numbers them.
		/// </summary>
		public enum ValueType
		{
			/// <summary>
			/// Members after None take 1, 2, 3 and so on in order (Int is 1, Texture2DArray is 10),
			/// so their order must match the native numbering.
			/// </summary>
			None = 0,
			Int,
			Float,
			Vector2,
			Vector3,
			Vector4,
			Matrix4,
			Color,
			Texture2D,
			TextureCube,
			Texture2DArray
		}

		#region extern

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern ValueType Material_GetParameterType(IntPtr self, int id);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_GetParameterMetadata(IntPtr self, int id, string key);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetIntValue(IntPtr self, int id, int value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Material_GetIntValue(IntPtr self, int id);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetFloatValue(IntPtr self, int id, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float Material_GetFloatValue(IntPtr self, int id);

		/// <summary>
		/// Vector2, Vector3 and Color cross as a pointer to the value, unlike Vector4 and Matrix4,
		/// which are passed by value.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetVector2Value(IntPtr self, int id, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_GetVector2Value(IntPtr self, int id, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetVector3Value(IntPtr self, int id, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_GetVector3Value(IntPtr self, int id, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetVector4Value(IntPtr self, int id, Vector4 value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Vector4 Material_GetVector4Value(IntPtr self, int id);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetMatrix4Value(IntPtr self, int id, Matrix4 value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Matrix4 Material_GetMatrix4Value(IntPtr self, int id);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetColorValue(IntPtr self, int id, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_GetColorValue(IntPtr self, int id, IntPtr ret);

		/// <summary>
		/// values is the address of count elements of valueSize bytes each, as SetArray passes
		/// them.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetArrayValue(IntPtr self, int id, IntPtr values, int count, int valueSize);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Material_SetTextureValue(IntPtr self, int id, IntPtr texture);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Material_GetTextureValue(IntPtr self, int id);

		#endregion

		/// <summary>
		/// IntPtr.Zero for a global parameter; this class takes no native reference on the
		/// material, so the pointer is only as good as the Material that handed it out.
		/// </summary>
		private readonly IntPtr material;

		/// <summary>
		/// Comes from Material_GetParameterId or the global lookup; a negative id means the
		/// parameter does not exist.
		/// </summary>
		private readonly int id;

		/// <summary>
		/// The managed texture last set, returned by GetTexture while the native side holds it.
		/// </summary>
		private Texture texture;

		/// <summary>
		/// Built only by Material's GetParameter, GetGlobalParameter and AddGlobalParameter.
		/// </summary>
		internal MaterialParameter(IntPtr material, int id)
		{
			this.material = material;
			this.id = id;
		}

		/// <summary>
		/// Ids from 0 up name a parameter, so a lookup that fails with -1 gives false.
		/// </summary>
		public bool IsValid => id >= 0;

		public bool IsGlobal => material == IntPtr.Zero;

		/// <summary>
		/// A null native result becomes a null string, so a missing key reads as null.
		/// </summary>
		public string GetMetadata(string key)
		{
			return Marshal.PtrToStringAnsi(Material_GetParameterMetadata(material, id, key));
		}

		/// <summary>
		/// TextureCube and Texture2DArray are tested exactly before the catch-all Texture test, so
		/// any other texture type maps to Texture2D and any unlisted type to None.
		/// </summary>
		internal static ValueType GetValueType(Type type)
		{
			if (type == typeof(int)) return ValueType.Int;
			if (type == typeof(float)) return ValueType.Float;
			if (type == typeof(Vector2)) return ValueType.Vector2;
			if (type == typeof(Vector3)) return ValueType.Vector3;
			if (type == typeof(Vector4)) return ValueType.Vector4;
			if (type == typeof(Matrix4)) return ValueType.Matrix4;
			if (type == typeof(Color)) return ValueType.Color;
			if (type == typeof(TextureCube)) return ValueType.TextureCube;
			if (type == typeof(Texture2DArray)) return ValueType.Texture2DArray;
			if (typeof(Texture).IsAssignableFrom(type)) return ValueType.Texture2D;
			return ValueType.None;
		}

		/// <summary>
		/// The reverse of the static GetValueType; None or an unknown native number gives null.
		/// </summary>
		public Type GetValueType()
		{
			switch (Material_GetParameterType(material, id))
			{
				case ValueType.Int: return typeof(int);
				case ValueType.Float: return typeof(float);
				case ValueType.Vector2: return typeof(Vector2);
				case ValueType.Vector3: return typeof(Vector3);
				case ValueType.Vector4: return typeof(Vector4);
				case ValueType.Matrix4: return typeof(Matrix4);
				case ValueType.Color: return typeof(Color);
				case ValueType.Texture2D: return typeof(Texture2D);
				case ValueType.TextureCube: return typeof(TextureCube);
				case ValueType.Texture2DArray: return typeof(Texture2DArray);
				default: return null;
			}
		}

		/// <summary>
		/// The value as its type gives it (see GetValueType); null for a parameter of no known type.
		/// </summary>
		public object GetValueObject()
		{
			Type type = GetValueType();
			if (type == typeof(int)) return GetInt();
			if (type == typeof(float)) return GetFloat();
			if (type == typeof(Vector2)) return GetVector2();
			if (type == typeof(Vector3)) return GetVector3();
			if (type == typeof(Vector4)) return GetVector4();
			if (type == typeof(Matrix4)) return GetMatrix4();
			if (type == typeof(Color)) return GetColor();
			// Every texture kind goes through GetTexture, so the result is the managed wrapper
			// last set here, not one built from the native handle.
			if (type != null && typeof(Texture).IsAssignableFrom(type)) return GetTexture();
			return null;
		}

		/// <summary>
		/// Sets a value of one of the types that SetValue takes.
		/// </summary>
		public void SetValueObject(object value)
		{
			// A null value matches no case and throws; Color32 is converted to Color, and a string
			// is taken as a texture file name.
			switch (value)
			{
				case int i: SetValue(i); break;
				case float f: SetValue(f); break;
				case Vector2 v2: SetValue(v2); break;
				case Vector3 v3: SetValue(v3); break;
				case Vector4 v4: SetValue(v4); break;
				case Matrix4 m: SetValue(m); break;
				case Color c: SetValue(c); break;
				case Color32 c32: SetValue(c32); break;
				case Texture t: SetValue(t); break;
				case string s: SetTexture(s); break;
				default: throw new ArgumentException($"A material parameter cannot take a {value?.GetType().Name ?? "null"}.");
			}
		}

		/// <summary>
		/// Sets the texture of that data file (or MakeName name).
		/// </summary>
		public void SetTexture(string fileName)
		{
			// A null or empty name clears the texture, since SetValue(null) sends IntPtr.Zero.
			SetValue(string.IsNullOrEmpty(fileName) ? null : Texture.FromFile(fileName, Texture.CreateOptions.Default));
		}

		public void SetValue(int value) { Material_SetIntValue(material, id, value); }

		public void SetValue(float value) { Material_SetFloatValue(material, id, value); }

		/// <summary>
		/// The address is of the by-value copy on this stack frame, so it is valid only during the
		/// native call.
		/// </summary>
		public unsafe void SetValue(Vector2 value) { Material_SetVector2Value(material, id, (IntPtr)(&value)); }

		public unsafe void SetValue(Vector3 value) { Material_SetVector3Value(material, id, (IntPtr)(&value)); }

		public void SetValue(Vector4 value) { Material_SetVector4Value(material, id, value); }

		public void SetValue(Matrix4 value) { Material_SetMatrix4Value(material, id, value); }

		public unsafe void SetValue(Color value) { Material_SetColorValue(material, id, (IntPtr)(&value)); }

		public void SetValue(Color32 value) { SetValue(value.ToColor()); }

		public void SetValue(Texture value)
		{
			// The wrapper is stored before the native call so GetTexture can hand it back later.
			texture = value;
			Material_SetTextureValue(material, id, value?.Handle ?? IntPtr.Zero);
		}

		public void SetValueTexture(IntPtr value)
		{
			// A raw handle has no managed wrapper here, so the stored one is dropped and
			// GetTexture returns null for it.
			texture = null;
			Material_SetTextureValue(material, id, value);
		}

		private void SetArray<T>(T[] values) where T : struct
		{
			using (PinnedPointer pinned = new PinnedPointer(values))
			{
				// The count is the element count, not bytes: a float[] of 3 passes count 3 and
				// valueSize 4.
				Material_SetArrayValue(material, id, (IntPtr)pinned, values.Length, Marshal.SizeOf<T>());
			}
		}

		public void SetValue(int[] value) { SetArray(value); }

		public void SetValue(float[] value) { SetArray(value); }

		public void SetValue(Vector2[] value) { SetArray(value); }

		public void SetValue(Vector3[] value) { SetArray(value); }

		public void SetValue(Vector4[] value) { SetArray(value); }

		public void SetValue(Matrix4[] value) { SetArray(value); }

		public int GetInt() { return Material_GetIntValue(material, id); }

		public float GetFloat() { return Material_GetFloatValue(material, id); }

		public unsafe Vector2 GetVector2()
		{
			// Zeroed first, then filled by the native side through its address.
			Vector2 result = default(Vector2);
			Material_GetVector2Value(material, id, (IntPtr)(&result));
			return result;
		}

		public unsafe Vector3 GetVector3()
		{
			Vector3 result = default(Vector3);
			Material_GetVector3Value(material, id, (IntPtr)(&result));
			return result;
		}

		public Vector4 GetVector4() { return Material_GetVector4Value(material, id); }

		public Matrix4 GetMatrix4() { return Material_GetMatrix4Value(material, id); }

		public unsafe Color GetColor()
		{
			Color result = default(Color);
			Material_GetColorValue(material, id, (IntPtr)(&result));
			return result;
		}

		/// <summary>
		/// Read as Color, then converted, so precision follows ToColor32.
		/// </summary>
		public Color32 GetColor32() { return GetColor().ToColor32(); }

		/// <summary>
		/// The texture set through this wrapper; null when none is set, or when it was set
		/// natively (see SetValueTexture).
		/// </summary>
		public Texture GetTexture()
		{
			// The native handle decides: with no native texture the result is null even if a
			// wrapper was stored earlier.
			return Material_GetTextureValue(material, id) == IntPtr.Zero ? null : texture;
		}
	}
}
