using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a field of a vertex struct with the vertex attribute it holds (see VertexFieldInfo
	/// and MeshComponent.AddPart).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public abstract class VertexAttribute : Attribute
	{
		protected VertexAttribute(VertexAttributes attribute)
		{
			Attribute = attribute;
		}

		public VertexAttributes Attribute { get; private set; }
	}

	public class VertexPositionAttribute : VertexAttribute
	{
		public VertexPositionAttribute() : base(VertexAttributes.Position)
		{
		}
	}

	/// <summary>
	/// The texture coordinates of set index (0 to 15).
	/// </summary>
	public class VertexTextureAttribute : VertexAttribute
	{
		public VertexTextureAttribute(int index) : base(VertexAttributes.Texture0 + index)
		{
		}
	}

	/// <summary>
	/// The color of set index (0 or 1).
	/// </summary>
	public class VertexColorAttribute : VertexAttribute
	{
		public VertexColorAttribute(int index) : base(VertexAttributes.Color0 + index)
		{
		}
	}
}
