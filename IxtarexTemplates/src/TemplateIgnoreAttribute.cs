using System;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Keeps a property out of templates (when <see cref="Ignore"/> is true): it is neither written
    /// by <see cref="TemplateActivator.CreateTemplate"/> nor set from a template. TemplateIgnore(false)
    /// states that a member is kept, which is the default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public class TemplateIgnoreAttribute : Attribute
    {
        public TemplateIgnoreAttribute() : this(true) { }

        public TemplateIgnoreAttribute(bool ignore)
        {
            Ignore = ignore;
        }

        public bool Ignore { get; private set; }
    }
}
