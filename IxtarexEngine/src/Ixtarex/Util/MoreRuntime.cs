using System;
using System.Collections.Generic;

namespace Ixtarex.Util
{
	public static class MoreRuntime
	{
		/// <summary>
		/// Compares native handles by value, without boxing (keys of dictionaries by handle).
		/// </summary>
		public static readonly IEqualityComparer<IntPtr> IntPtrEqualityComparer = EqualityComparer<IntPtr>.Default;
	}
}
