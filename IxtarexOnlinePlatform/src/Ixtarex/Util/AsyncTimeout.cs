using System;
using System.Threading;

namespace Ixtarex.Util
{
    /// <summary>
    /// A timeout in milliseconds. While TimeoutEnabled is false (debugging), every timeout turns
    /// into an infinite one when it is used.
    /// </summary>
    public struct AsyncTimeout
    {
        public static bool TimeoutEnabled { get; set; } = true;

        public static readonly AsyncTimeout Infinite = new AsyncTimeout(Timeout.Infinite);

        readonly int milliseconds;

        public AsyncTimeout(int milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        public bool IsInfinite => !TimeoutEnabled || milliseconds < 0;

        public int Milliseconds => IsInfinite ? Timeout.Infinite : milliseconds;

        public static implicit operator AsyncTimeout(int milliseconds) => new AsyncTimeout(milliseconds);

        public static implicit operator TimeSpan(AsyncTimeout timeout)
            => timeout.IsInfinite ? Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(timeout.milliseconds);

        public override string ToString() => IsInfinite ? "infinite" : $"{milliseconds}ms";
    }
}
