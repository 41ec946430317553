/*
 * Profiling hooks whose calls the compiler removes unless ENABLE_PROFILER is defined. The caller
 * attributes fill in the member name, file and line automatically, and both bodies are empty.
 */
using _CE = System.Runtime.CompilerServices.CallerMemberNameAttribute;
using _CFP = System.Runtime.CompilerServices.CallerFilePathAttribute;
using _CLN = System.Runtime.CompilerServices.CallerLineNumberAttribute;

namespace Ixtarex.UILib.Tools
{
    static class UIProfiling
    {
        [System.Diagnostics.Conditional("ENABLE_PROFILER")]
        public static void PushEvent(System.Type type, [_CE] string callerName = "", [_CFP] string filePath = "", [_CLN] int lineNumber = 0)
        {
        }

        [System.Diagnostics.Conditional("ENABLE_PROFILER")]
        public static void PopEvent()
        {
        }
    }
}
