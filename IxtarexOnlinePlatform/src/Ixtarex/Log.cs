using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Ixtarex.Logs;

namespace Ixtarex
{
    /// <summary>
    /// Process-wide log. Entries go to every logger added with AddLogger; with none added they go
    /// to the console. Fatal and Error entries are never filtered, the other levels pass only when
    /// their level is enabled and their caller file and member pass LogFilesFilter and
    /// LogMembersFilter.
    /// </summary>
    public static class Log
    {
        static readonly object sync = new object();
        static readonly List<ILogger> loggers = new List<ILogger>();

        /// <summary>
        /// Levels that are written. Fatal and Error are written whatever this holds.
        /// </summary>
        public static LogLevel EnabledLevels { get; set; } =
            LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug | LogLevel.Server;

        /// <summary>
        /// When true, entries are written without the "(file:member:line)" suffix.
        /// </summary>
        public static bool DisableLogFileMemberLine { get; set; }

        /// <summary>
        /// File names (without folder, with or without extension). When not empty, only entries
        /// logged from these files are written.
        /// </summary>
        public static List<string> LogFilesFilter { get; set; } = new List<string>();

        /// <summary>
        /// Member names. When not empty, only entries logged from these members are written.
        /// </summary>
        public static List<string> LogMembersFilter { get; set; } = new List<string>();

        /// <summary>
        /// Gives the current stack trace text, appended to Fatal entries. Null leaves it out.
        /// </summary>
        public static Func<string> StackTraceProvider { get; set; }

        public static bool TestLogCategory(LogLevel level)
        {
            return (EnabledLevels & level) == level;
        }

        public static void AddLogger(ILogger logger)
        {
            lock (sync)
            {
                if (logger != null && !loggers.Contains(logger))
                {
                    loggers.Add(logger);
                }
            }
        }

        public static void RemoveLogger(ILogger logger)
        {
            lock (sync)
            {
                loggers.Remove(logger);
            }
        }

        public static void Debug(string message, string category = null, Exception e = null, Exception exception = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            => AddEntry(LogLevel.Debug, message, category, e, exception, file, member, line);

        public static void Info(string message, string category = null, Exception e = null, Exception exception = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            => AddEntry(LogLevel.Info, message, category, e, exception, file, member, line);

        public static void Warning(string message, string category = null, Exception e = null, Exception exception = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            => AddEntry(LogLevel.Warning, message, category, e, exception, file, member, line);

        public static void Error(string message, string category = null, Exception e = null, Exception exception = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            => AddEntry(LogLevel.Error, message, category, e, exception, file, member, line);

        public static void Fatal(string message, string category = null, Exception e = null, Exception exception = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            => AddEntry(LogLevel.Fatal, message, category, e, exception, file, member, line);

        /// <summary>
        /// Logs an error only when the condition holds.
        /// </summary>
        public static void ErrorWhen(bool condition, string message, string category = null, Exception e = null, Exception exception = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (condition)
            {
                AddEntry(LogLevel.Error, message, category, e, exception, file, member, line);
            }
        }

        /// <summary>
        /// Logs an error when the condition does not hold; execution goes on.
        /// </summary>
        public static void Assert(bool condition, string message = null, string category = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                AddEntry(LogLevel.Error, "Assertion failed" + (message != null ? ": " + message : ""), category, null, null, file, member, line);
            }
        }

        /// <summary>
        /// Writes one entry. The two exception arguments are both written when given (callers pass
        /// the exception in either place).
        /// </summary>
        public static void AddEntry(LogLevel level, string message, string category = null, Exception e = null, Exception exception = null,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            bool always = level == LogLevel.Fatal || level == LogLevel.Error;
            if (!always)
            {
                if (!TestLogCategory(level) || !PassesFilters(file, member))
                {
                    return;
                }
            }

            var text = new StringBuilder();
            text.Append('[').Append(level).Append(']');
            if (!string.IsNullOrEmpty(category))
            {
                text.Append('[').Append(category).Append(']');
            }
            text.Append(' ').Append(message);
            if (!DisableLogFileMemberLine && !string.IsNullOrEmpty(file))
            {
                text.Append(" (").Append(Path.GetFileName(file)).Append(':').Append(member).Append(':').Append(line).Append(')');
            }
            if (e != null)
            {
                text.Append('\n').Append(e);
            }
            if (exception != null && exception != e)
            {
                text.Append('\n').Append(exception);
            }
            if (level == LogLevel.Fatal && StackTraceProvider != null)
            {
                text.Append('\n').Append(StackTraceProvider());
            }

            ILogger[] targets;
            lock (sync)
            {
                targets = loggers.ToArray();
            }
            if (targets.Length == 0)
            {
                Console.WriteLine(text.ToString());
                return;
            }
            foreach (var logger in targets)
            {
                logger.Write(level, category, text.ToString());
            }
        }

        static bool PassesFilters(string file, string member)
        {
            var files = LogFilesFilter;
            if (files != null && files.Count > 0)
            {
                string name = Path.GetFileName(file ?? "");
                string bare = Path.GetFileNameWithoutExtension(name);
                if (!files.Contains(name) && !files.Contains(bare))
                {
                    return false;
                }
            }
            var members = LogMembersFilter;
            if (members != null && members.Count > 0 && !members.Contains(member ?? ""))
            {
                return false;
            }
            return true;
        }
    }
}
