using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a read-only property that the editor shows as plain text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class InfoTextAttribute : Attribute
	{
	}
}
