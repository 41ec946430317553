using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The vertex attributes of a mesh part, from the native mask (one bit per VertexAttributes
	/// slot).
	/// </summary>
	public class VertexAttributesCollection : IEnumerable<VertexAttributes>
	{
		private readonly uint mask;

		public VertexAttributesCollection(uint mask)
		{
			this.mask = mask;
		}

		public bool Contains(VertexAttributes attribute)
		{
			return (mask & (1u << (int)attribute)) != 0;
		}

		public IEnumerator<VertexAttributes> GetEnumerator()
		{
			return Enumerable.Range(0, 32).Select(x => (VertexAttributes)x).Where(Contains).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
