using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a component type that exists only for the editor (see Component.IsEditorOnly).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class EditorOnlyAttribute : Attribute
	{
	}
}
