using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Marks a member that the engine's own serializer skips (JSON attributes still apply).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SerializeIgnoreAttribute : Attribute
    {
    }
}
