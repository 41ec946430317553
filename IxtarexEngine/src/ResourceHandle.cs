/*
 * Tracks live resource allocations for debugging. When LogEnabled is set, Create records a handle
 * with a fresh id, the description and the caller's stack trace in a static set. Release removes
 * it, and AllocatedHandles lists whatever has not been released.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Ixtarex.Engine
{
    [DebuggerDisplay("{Description},{StackTraceString}")]
    public struct ResourceHandle
    {
        public static bool LogEnabled { get; set; } = false;

        private static HashSet<ResourceHandle> handles = new HashSet<ResourceHandle>();
        /// <summary>
        /// Starts at 1 so id 0 stays reserved for the default handle that Create returns while
        /// logging is off, which Release ignores.
        /// </summary>
        private static int handleCount = 1;

        private string description;
        private StackTrace stackTrace;

        private string stackTraceString;

        private int id;
  
        public static ResourceHandle Create(string description = "")
        {
            if (!LogEnabled)
                return default(ResourceHandle);

            // Skipping one frame starts the trace at Create's caller.
            var stackTrace = new StackTrace(1);
            var handle = new ResourceHandle { id = handleCount++, Description = description, StackTrace = stackTrace, StackTraceString = stackTrace.ToString() };
            handles.Add(handle);
            return handle;
        }

        /// <summary>
        /// Works on any copy of the struct, since equality and hashing use only id. A handle
        /// created while logging was on is still removed after LogEnabled is turned off.
        /// </summary>
        public void Release()
        {
            if (id == 0)
                return;
            handles.Remove(this);
        }

        public static IEnumerable<ResourceHandle> AllocatedHandles { get { return handles; } }

        public override bool Equals(object obj)
        {
            return obj is ResourceHandle && Equals((ResourceHandle)obj);
        }

        public bool Equals(ResourceHandle other)
        {
            return id == other.id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public string Description
        {
            get
            {
                return description;
            }

            private set
            {
                description = value;
            }
        }

        public StackTrace StackTrace
        {
            get
            {
                return stackTrace;
            }

            private set
            {
                stackTrace = value;
            }
        }

        public string StackTraceString
        {
            get
            {
                return stackTraceString;
            }

            private set
            {
                stackTraceString = value;
            }
        }
    }
}
