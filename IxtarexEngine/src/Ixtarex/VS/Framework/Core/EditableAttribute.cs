using System;

namespace Ixtarex.VS.Framework.Core
{
	/// <summary>
	/// Editor metadata: the member is edited in the inspector as the given kind of value, under
	/// the given label (the member's name without one).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class EditableAttribute : Attribute
	{
		public EditableAttribute()
		{
		}

		public EditableAttribute(EditType type, string label = null)
		{
			Type = type;
			Label = label;
		}

		public EditType Type { get; private set; }

		public string Label { get; private set; }
	}

	/// <summary>
	/// How an editable member is edited: a whole number, or the name of one table of the
	/// member's workbook.
	/// </summary>
	public enum EditType
	{
		INTEGER,
		TABLENAME_SINGLE
	}
}
