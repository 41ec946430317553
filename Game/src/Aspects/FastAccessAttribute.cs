using System;

namespace Game.Aspects
{
	/// <summary>
	/// Marks a game class whose members are reached through fast access; the engine's own
	/// attribute (Ixtarex.Aspects) marks fields and properties only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FastAccessAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a member of a [FastAccess] class as one of its fast-access items.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class FastAccessitemAttribute : Attribute
	{
	}
}
