using System.Collections.Generic;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A scene node as seen by the editor and the template system. Lock and editor-only state are
    /// inherited from ancestors, so both checks walk the parents.
    /// </summary>
    public interface IGameNode : ITemplatable
    {
        string Name { get; set; }
        bool Enabled { get; set; }
        /// <summary>
        /// Null for a root node.
        /// </summary>
        GameObject ParentNode { get; }
        /// <summary>
        /// Derived from the chain of parents. It changes whenever the node or any ancestor is
        /// renamed or moved.
        /// </summary>
        string Path { get; }
        /// <summary>
        /// Returns true if this node or any of its parents is currently locked.
        /// </summary>
        /// <returns></returns>
        bool IsLocked();
        /// <summary>
        /// Returns true is this node or any of its parents is editor only
        /// </summary>
        /// <returns></returns>
        bool IsEditorOnly();
        /// <summary>
        /// Every ancestor of this node, not only the direct parent.
        /// </summary>
        IEnumerable<GameObject> Parents { get; }
    }
}
