using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a string (or list of strings) property as data file names, with the label and the
	/// file filter that the editor's file picker shows, e.g. ("Level", "*.level").
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class FileNameAttribute : Attribute
	{
		public string Label { get; private set; }

		public string Filter { get; private set; }

		public FileNameAttribute(string label, string filter)
		{
			Label = label;
			Filter = filter;
		}
	}
}
