using System;

namespace Ixtarex.Aspects
{
	/// <summary>
	/// Whether the property grid may set the property to null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AllowNullAttribute : Attribute
	{
		public AllowNullAttribute(bool allow)
		{
			Allow = allow;
		}

		public bool Allow { get; private set; }
	}
}
