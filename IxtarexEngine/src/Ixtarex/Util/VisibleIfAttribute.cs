using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a property that the editor shows only while the boolean member of the same object
	/// named by SourceName is true.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class VisibleIfAttribute : Attribute
	{
		public string SourceName { get; private set; }

		public VisibleIfAttribute(string sourceName)
		{
			SourceName = sourceName;
		}
	}

	/// <summary>
	/// Marks a property that the editor shows only while the boolean member of the same object
	/// named by SourceName is false.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class VisibleIfNotAttribute : Attribute
	{
		public string SourceName { get; private set; }

		public VisibleIfNotAttribute(string sourceName)
		{
			SourceName = sourceName;
		}
	}
}
