using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The vertex layout of a vertex struct: its fields marked with a VertexAttribute, their
	/// offsets, and the native descriptor made from them (one per struct type).
	/// </summary>
	public class VertexDescriptor
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VertexDescriptor_Construct(int stride);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VertexDescriptor_AddAttribute(IntPtr self, VertexAttributes attribute, VertexAttributeTypes type, int valueCount, int offset);

		private static readonly Dictionary<Type, VertexDescriptor> descriptors = new Dictionary<Type, VertexDescriptor>();

		private VertexDescriptor(Type vertexType)
		{
			// Only fields marked with VertexAttribute are described. Offsets come from
			// Marshal.OffsetOf, so they follow the marshalled layout rather than declaration
			// order.
			Fields = vertexType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(x => x.IsDefined(typeof(VertexAttribute), false))
				.Select(x => new VertexFieldInfo { FieldInfo = x, Attribute = x.GetCustomAttribute<VertexAttribute>(), Offset = (int)Marshal.OffsetOf(vertexType, x.Name) })
				.ToArray();
			// The stride is the marshalled size of the whole struct, including unmarked fields and
			// padding.
			GlitchDescriptor = new GlitchVertexDescriptor { Handle = VertexDescriptor_Construct(Marshal.SizeOf(vertexType)) };
			foreach (VertexFieldInfo field in Fields)
			{
				Type type = field.FieldInfo.FieldType;
				// Color32 goes to the native side as 4 unsigned bytes. Any other field is counted
				// in floats, so a 12-byte field gives 3.
				bool bytes = type == typeof(Color32);
				int count = bytes ? 4 : Marshal.SizeOf(type) / sizeof(float);
				VertexDescriptor_AddAttribute(GlitchDescriptor.Handle, field.Attribute.Attribute, bytes ? VertexAttributeTypes.UByte : VertexAttributeTypes.Float, count, field.Offset);
			}
		}

		public VertexFieldInfo[] Fields { get; private set; }

		public GlitchVertexDescriptor GlitchDescriptor { get; private set; }

		public static VertexDescriptor FromType(Type vertexType)
		{
			// The lock makes concurrent first calls build a single descriptor per type. It stays
			// held while the native descriptor is made.
			lock (descriptors)
			{
				if (!descriptors.TryGetValue(vertexType, out VertexDescriptor descriptor))
				{
					// Descriptors are kept for the life of the process and are never removed.
					descriptor = descriptors[vertexType] = new VertexDescriptor(vertexType);
				}
				return descriptor;
			}
		}
	}
}
