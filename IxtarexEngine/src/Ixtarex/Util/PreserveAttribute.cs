using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Keeps a member that is reached only by reflection from being stripped by the linker.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class PreserveAttribute : Attribute
	{
	}
}
