using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// The runtime class of an object, shown by its full name (for property grids and traces).
	/// </summary>
	public class ClassType
	{
		public ClassType(Type type)
		{
			Type = type;
		}

		public Type Type { get; private set; }

		public override string ToString()
		{
			return Type?.FullName ?? "";
		}
	}
}
