using System;

namespace Ixtarex.Aspects
{
	/// <summary>
	/// Marks a class's static token resolver: the method that finds a member's fast access token
	/// by its FastTokenKey, handing names it does not know to its base one level deeper.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class AOPMethodFastAccessAttribute : Attribute
	{
	}
}
