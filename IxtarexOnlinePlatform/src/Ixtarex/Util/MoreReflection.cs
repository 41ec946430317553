using System.Runtime.CompilerServices;

namespace Ixtarex.Util
{
    public static class MoreReflection
    {
        /// <summary>
        /// The name of the member that calls this, filled in by the compiler.
        /// </summary>
        public static string GetCaller([CallerMemberName] string memberName = "")
        {
            return memberName;
        }

        /// <summary>
        /// The process-wide single instance of this string text, so equal names share one object.
        /// </summary>
        public static string Intern(string value)
        {
            return value == null ? null : string.Intern(value);
        }
    }
}
