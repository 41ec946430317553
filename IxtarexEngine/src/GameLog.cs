using System;
using Ixtarex.Logs;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The application's log outputs: while the application lives, log entries go to the
	/// console (standard error for errors and fatal errors).
	/// </summary>
	public static class GameLog
	{
		private class ConsoleLogger : ILogger
		{
			public void Write(LogLevel level, string category, string text)
			{
				if (level == LogLevel.Fatal || level == LogLevel.Error)
				{
					Console.Error.WriteLine(text);
				}
				else
				{
					Console.WriteLine(text);
				}
			}
		}

		private static ConsoleLogger consoleLogger;

		public static void AddLoggers()
		{
			if (consoleLogger == null)
			{
				consoleLogger = new ConsoleLogger();
				Log.AddLogger(consoleLogger);
			}
		}

		public static void RemoveLoggers()
		{
			if (consoleLogger != null)
			{
				Log.RemoveLogger(consoleLogger);
				consoleLogger = null;
			}
		}
	}
}
