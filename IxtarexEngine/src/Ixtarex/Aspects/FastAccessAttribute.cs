using System;

namespace Ixtarex.Aspects
{
	/// <summary>
	/// Marks a field that generated code reads and writes by token (see IFastAccess) rather
	/// than by reflection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
	public class FastAccessAttribute : Attribute
	{
	}
}
