using System;

namespace Ixtarex.Sequences
{
	/// <summary>
	/// Marks a type, or an event of it, that sequences (cutscenes and scripted flows) can drive
	/// and listen to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
	public class ScriptableAttribute : Attribute
	{
	}
}
