using System.Collections.Generic;

namespace Ixtarex.Templates
{
    /// <summary>
    /// An object that is built from a template and knows it: it keeps the template it was built
    /// from, the names it overrides, and the named children that are templates of their own.
    /// <see cref="TemplateActivator"/> walks these children when it builds or writes such objects.
    /// </summary>
    public interface ITemplatable
    {
        /// <summary>
        /// The template of a fresh instance of this object's type.
        /// </summary>
        TObject DefaultTemplate { get; }

        /// <summary>
        /// The template this object was built from or applied with; null when unbound.
        /// </summary>
        TObject Template { get; set; }

        /// <summary>
        /// A converter used in place of the reflection rules when this object is written.
        /// </summary>
        ITemplateConverter TemplateConverter { get; set; }

        /// <summary>
        /// The layer of the template this object was read from.
        /// </summary>
        string TemplateLayer { get; set; }

        IEnumerable<string> GetTemplateChildren();

        ITemplatable GetTemplateChild(string name);

        ITemplatable GetTemplateParent();

        void SetTemplateChild(string name, ITemplatable child);

        /// <summary>
        /// Marks a name as overridden: it is written even when the value equals the template's.
        /// </summary>
        void SetTemplateOverride(TName name, bool value);

        bool GetTemplateOverride(TName name);

        IEnumerable<TName> GetTemplateOverrides();
    }
}
