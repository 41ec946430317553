using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Animation
{
    /// <summary>
    /// Reads members of loosely typed values, such as the anonymous objects that tweens are given.
    /// </summary>
    public static class NorvavanReflection
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static;

        /// <summary>
        /// The value of the field or property of that name (case ignored); null when there is none.
        /// </summary>
        public static object Get(object target, string name)
        {
            return target?.GetType().GetFieldOrProperty(name, Flags)?.GetValue(target);
        }

        public static bool HasOwnProperty(object target, string name)
        {
            return target != null && target.GetType().GetFieldOrProperty(name, Flags) != null;
        }
    }
}
