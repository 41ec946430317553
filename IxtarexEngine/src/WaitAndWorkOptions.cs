/*
 * Flags for wait-and-work behaviour; Default sets both bits, giving the value 3.
 */
using System;

namespace Ixtarex.Engine
{
    [Flags]
    public enum WaitAndWorkOptions
    {
        None                = 0,
        ExecuteContexts     = 1 << 0,
        ExecuteNativeTasks  = 1 << 1,
        Default             = ExecuteContexts | ExecuteNativeTasks
    }
}
