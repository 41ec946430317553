using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A part of a mesh: one primitive type, one material, its vertex and index buffers.
	/// </summary>
	public class MeshPart : MeshComponent.MeshPartInternal
	{
		internal MeshPart(MeshComponent meshComponent, int partIndex, Type vertexType = null) : base(meshComponent, partIndex, vertexType)
		{
		}
	}

	/// <summary>
	/// A part made with vertices of type T (see MeshComponent.AddPart).
	/// </summary>
	public class MeshPart<T> : MeshPart where T : struct
	{
		internal MeshPart(MeshComponent meshComponent, int partIndex) : base(meshComponent, partIndex, typeof(T))
		{
		}
	}
}
