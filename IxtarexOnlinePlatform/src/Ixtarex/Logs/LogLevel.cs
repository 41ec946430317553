using System;

namespace Ixtarex.Logs
{
    /// <summary>
    /// Severity of a log entry. Each level is one bit, so a set of enabled levels fits in one
    /// value (see Log.TestLogCategory).
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Info = 8,
        Debug = 16,
        /// <summary>Entries written by the game server side.</summary>
        Server = 32,
    }
}
