using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The native engine's log: its entries are handed to the function set here.
	/// </summary>
	public static class Logger
	{
		public enum LogLevel
		{
			Fatal,
			Error,
			Warning,
			Info,
			Debug
		}

		public delegate void LogFunction(LogLevel logLevel, string category, string log);

		/// <summary>
		/// The delegate must stay reachable for as long as native code may log.
		/// </summary>
		public static void SetLogFunction(LogFunction function)
		{
			Logger_SetLogFunction(function);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Logger_SetLogFunction(LogFunction function);
	}
}
