using System;

namespace Ixtarex.Util
{
	public static class MoreEnvironment
	{
		/// <summary>
		/// Stack traces cost time; they are taken only when this is on (in the editor).
		/// </summary>
		public static bool EnableStackTrace { get; set; }

		/// <summary>
		/// The current stack trace when EnableStackTrace is on, empty otherwise.
		/// </summary>
		public static string StackTraceProvider()
		{
			return EnableStackTrace ? Environment.StackTrace : "";
		}
	}
}
