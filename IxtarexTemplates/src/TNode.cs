using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Every node is its own IEnumerable, and enumerating it yields the direct sub nodes in
    /// insertion order. The sub node list stays null until the first Add, so most readers check for
    /// null before touching it.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Path}")]
    /// <summary>
    /// The base class for all nodes
    /// </summary>
    public abstract class TNode : IEnumerable<TNode>
    {
        /// <summary>
        /// These attribute names are shared keys; type, sealed and layer are read through Node or
        /// ExtendedNode with them, so renaming one changes which attribute those accessors find.
        /// </summary>
        public static readonly TName TypeName = TName.AttributeName("type");
        public static readonly TName SealedName = TName.AttributeName("sealed");
        public static readonly TName LayerName = TName.AttributeName("layer");

        Dictionary<string, object> annotations;
        List<TNode> nodes;
        TNode parent;
        TNode declaredBase;

        /// <summary>
        /// Creates a new node with an empty name and no sub nodes.
        /// </summary>
        public TNode() : this(TName.Empty) { }

        /// <summary>
        /// Creates a new node without any sub nodes
        /// </summary>
        /// <param name="name"></param>
        public TNode(TName name) : this(name, null) { }

        /// <summary>
        /// Creates a new node with an empty name and some sub nodes
        /// </summary>
        /// <param name="nodes"></param>
        public TNode(params TNode[] nodes) : this(TName.Empty, nodes) { }

        /// <summary>
        /// Creates a new node with sub nodes
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nodes"></param>
        public TNode(TName name, params TNode[] nodes)
        {
            // The field is set directly so that no conflict check runs, because a node under
            // construction has no parent yet.
            this.name = name;
            // A null array adds nothing. Each sub node goes through Add with the conflict check,
            // so an empty or duplicate name among the given nodes throws TemplateException.
            if (nodes != null) for (int i = 0; i < nodes.Length; i++)
                {
                    Add(nodes[i]);
                }
        }

        /// <summary>
        /// Creates a copy of the node and all its subnodes
        /// </summary>
        /// <returns></returns>
        public TNode Copy()
        {
            // CopyNode drops the sub node list, so sub nodes are copied one by one here. Each one
            // is deep-copied and reparented to the copy.
            var node = CopyNode();
            if (nodes != null)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    // The source list already holds distinct names, so the conflict check is
                    // skipped.
                    node.Add(nodes[i].Copy(), false);
                }
            }
            return node;
        }

        /// <summary>
        /// This makes a shallow copy with no sub nodes and its own annotation dictionary.
        /// Annotation values are still shared between the two nodes.
        /// </summary>
        TNode CopyNode()
        {
            // MemberwiseClone also copies the parent field, so the copy points at the old parent
            // until Add reparents it. Extract returns such a copy without reparenting it.
            var copy = (TNode)this.MemberwiseClone();
            copy.nodes = null;
            copy.annotations = annotations != null ? new Dictionary<string, object>(annotations) : null;
            // These clear the event handlers copied from the source, so subscribers of the
            // original are not called by the copy.
            copy.ReferenceChanged = null;
            copy.BaseChanged = null;
            // Clearing the field first makes the setter see a change. The setter then subscribes
            // the copy to the base's events when hot reloading is on.
            copy.declaredBase = null;
            copy.DeclaredBase = DeclaredBase;
            return copy;
        }

        TName name = TName.Empty;
        /// <summary>
        /// Gets or set the name of the <see cref="TNode"/>. Follows the name convention if its a reference, a property or an attribute.
        /// When setting a name that conflicts with another sibling node a <see cref="TemplateException"/> will be thrown.
        /// </summary>
        public TName Name
        {
            get { return name; }
            set
            {
                ChangeName(value);
            }
        }

        /// <summary>
        /// Changes the name of the node with optional conflict name checking. Follows the name convention if its a reference, a property or an attribute.
        /// When <paramref name="newName"/> conflicts with another sibling node a <see cref="TemplateException"/> will be thrown if <paramref name="checkForConflict"/> is set to true.
        /// </summary>
        /// <param name="newName">The new name for node.</param>
        /// <param name="checkForConflict">If set to true, this node with be checked for possible name conflicts.</param>
        /// <exception cref="TemplateException">When a name conflict is found.</exception>
        public void ChangeName(TName newName, bool checkForConflict = true)
        {
            // When the name does not change, nothing happens: no conflict check and no OnChanged
            // call.
            if (name != newName)
            {
                if (checkForConflict && Parent != null)
                {
                    // If this node is already a child, a rename to a name held by a sibling throws
                    // before the name is changed.
                    var node = Parent.Node(newName);
                    if (node != null)
                    {
                        throw new TemplateException(string.Format("Conflict with name '{0}'", node.Path));
                    }
                }
                name = newName;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets the full path of the node in the template.
        /// </summary>
        public string Path
        {
            get
            {
                if (parent != null)
                {
                    // Each segment is formatted by TName.ToString, so the path is the formatted
                    // names joined from the root down to this node.
                    return parent.Path + Name.ToString(true, false);
                }
                return Name.ToString(true, false);
            }
        }

        /// <summary>
        /// Gets the base node of this node or null if it's a root node or does not have a base declaration. If the node has an inherited declaration a look up will be performed to find a node with the same name.
        /// </summary>
        public TNode Base
        {
            get
            {
                // An explicit base always wins. Without one, the base is found through the parent
                // chain.
                if (declaredBase != null)
                {
                    return declaredBase;
                }
                if (declaredBase == null && parent == null)
                {
                    return null;
                }

                // The inherited base is the sub node with the same name in the parent's base, or
                // in that base's base, and so on. The first match is used. A parent with no base
                // means this node has none either.
                for (var node = parent.Base; node != null; node = node.Base)
                {
                    var baseNode = node.Node(Name);
                    if (baseNode != null)
                    {
                        return baseNode;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the root node of this node hierarchy.
        /// </summary>
        public TNode Root
        {
            get
            {
                var node = this;
                while (node.Parent != null)
                {
                    node = node.Parent;
                }
                return node;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is the root node.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is the root node; otherwise, <c>false</c>.
        /// </value>
        public bool IsRoot
        {
            // A node that has been removed or never added also counts as a root.
            get { return Parent == null; }
        }

        /// <summary>
        /// Gets or sets the base note.
        /// </summary>
        public TNode DeclaredBase
        {
            get
            {
                return declaredBase;
            }
            set
            {
                // Setting the same base again is a no-op and raises no BaseChanged event.
                if (declaredBase != value)
                {
                    var oldBase = declaredBase;
                    // Handlers are only attached when hot reloading is on. The check is made again
                    // on removal, so switching the flag between set calls can leave a subscription
                    // behind.
                    if (declaredBase != null && TemplateManager.SupportsHotReloading)
                    {
                        declaredBase.ReferenceChanged -= declaredBase_ReferenceChanged;
                        declaredBase.BaseChanged -= declaredBase_BaseChanged;
                    }
                    declaredBase = value;
                    if (declaredBase != null && TemplateManager.SupportsHotReloading)
                    {
                        declaredBase.ReferenceChanged += declaredBase_ReferenceChanged;
                        declaredBase.BaseChanged += declaredBase_BaseChanged;
                    }
                    // This runs after the field is updated, so handlers read the new base through
                    // DeclaredBase.
                    OnBaseChanged(oldBase, declaredBase);
                }
            }
        }

        /// <summary>
        /// When the declared base raises ReferenceChanged with a replacement node, this node
        /// follows it to the new reference.
        /// </summary>
        void declaredBase_ReferenceChanged(TNode oldReference, TNode newReference)
        {
            DeclaredBase = newReference;
        }

        /// <summary>
        /// A base change further up the chain is passed on to this node's own subscribers.
        /// </summary>
        void declaredBase_BaseChanged(TNode oldReference, TNode newReference)
        {
            if (BaseChanged != null)
            {
                BaseChanged(oldReference, newReference);
            }
        }

        /// <summary>
        /// Gets the parent node or null if this node has no parent.
        /// </summary>
        public TNode Parent
        {
            get { return parent; }
            set
            {
                // Reparenting goes through RemoveNode and Add. Add throws if the new parent
                // already has a child with this name, and in that case the node has already been
                // detached from its old parent.
                if (parent != value)
                {
                    if (parent != null)
                    {
                        parent.RemoveNode(this);
                    }
                    if (value != null)
                    {
                        value.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Returns all <see cref="TNode"/> parents. 
        /// </summary>
        public IEnumerable<TNode> Parents()
        {
            var current = Parent;
            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }

        /// <summary>
        /// Returns all <see cref="TNode"/> parents and itself. 
        /// </summary>
        public IEnumerable<TNode> ParentsAndSelf()
        {
            var current = this;
            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }

        /// <summary>
        /// Returns all <see cref="TNode"/> bases and itself. 
        /// </summary>
        public IEnumerable<TNode> BasesAndSelf()
        {
            // This follows Base, so it includes inherited bases as well as declared ones. A base
            // cycle would make this loop never end.
            yield return this;
            var current = Base;
            while (current != null)
            {
                yield return current;
                current = current.Base;
            }
        }

        /// <summary>
        /// Gets the last base instance for this node
        /// </summary>
        /// <returns></returns>
        public TNode LastBase()
        {
            var last = this;
            var next = Base;
            while (next != null)
            {
                last = next;
                next = last.Base;
            }
            return last;
        }

        /// <summary>
        /// Gets the instance that actually declared this base or null if none is defined
        /// </summary>
        /// <returns></returns>
        public TNode DeclaringBase()
        {
            // Returns the nearest node in the base chain, starting with this one, that has an
            // explicit DeclaredBase, or null when none has one.
            var current = this;
            while (current != null && current.DeclaredBase == null)
            {
                current = current.Base;
            }
            return current;
        }

        /// <summary>
        /// This only sets the back reference. The parent's list is maintained by Add, RemoveNode
        /// and Clear.
        /// </summary>
        internal void SetParentInternal(TNode parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Removes this node from its parent.
        /// </summary>
        public void RemoveSelf()
        {
            if (Parent != null)
            {
                Parent.RemoveNode(this);
            }
        }

        #region events

        /// <summary>
        /// Occurs when the value of the <see cref="TNode"/> or any of its childs changes.
        /// </summary>
        public event Action<TNode, TNode> ReferenceChanged;

        /// <summary>
        /// Called when the node changes.
        /// </summary>
        protected virtual void OnChanged()
        {
        }

        /// <summary>
        /// Occurs when the base value <see cref="TNode"/> or any of its childs changes.
        /// </summary>
        public event Action<TNode, TNode> BaseChanged;

        /// <summary>
        /// Raises the <see cref="BaseChanged"/> event.
        /// </summary>
        protected virtual void OnBaseChanged(TNode oldReference, TNode newReference)
        {
            if (BaseChanged != null)
            {
                BaseChanged(oldReference, newReference);
            }
            OnChanged();
        }

        #endregion

        /// <summary>
        /// Gets all sub nodes contained in this node. If no sub nodes are found an empty enumerable is returned.
        /// </summary>
        public IEnumerable<TNode> Nodes()
        {
            var n = nodes;
            return n ?? Enumerable.Empty<TNode>();
        }

        /// <summary>
        /// Gets all sub nodes contained in this node and its base if any. If there are multiple sub nodes with the same same in the hierarchy, only the declared ones will be returned. 
        /// If <paramref name="validNodes"/> is just a <see cref="TNameType"/> variant only sub nodes matching that criteria will be returned. 
        /// If no sub nodes are found an empty enumerable is returned.
        /// </summary>
        public List<TNode> ExtendedNodes(TNameType validNodes = TNameType.All)
        {
            var indexes = new Dictionary<TName, int>();
            var result = new List<TNode>();
            ExtendedNodes(validNodes, this, indexes, result);
            return result;
        }

        /// <summary>
        /// The recursion goes to the deepest base first. Each more derived level then either
        /// replaces an entry with the same name in place or appends new names. So the order follows
        /// first declaration, and the value comes from the most derived node.
        /// </summary>
        static void ExtendedNodes(TNameType validNodes, TNode currBase, Dictionary<TName, int> nameIndexes, List<TNode> extNodes)
        {
            var b = currBase.Base;
            if (b != null)
            {
                ExtendedNodes(validNodes, b, nameIndexes, extNodes);
                if (currBase.nodes != null)
                {
                    for (int i = 0; i < currBase.nodes.Count; i++)
                    {
                        var node = currBase.nodes[i];
                        if ((node.Name.Type & validNodes) != 0)
                        {
                            var index = 0;
                            if (nameIndexes.TryGetValue(node.Name, out index))
                            {
                                extNodes[index] = node;
                            }
                            else
                            {
                                nameIndexes[node.Name] = extNodes.Count;
                                extNodes.Add(node);
                            }
                        }
                    }
                }
            }
            else if (currBase.nodes != null)
            {
                for (int i = 0; i < currBase.nodes.Count; i++)
                {
                    var node = currBase.nodes[i];
                    if ((node.Name.Type & validNodes) != 0)
                    {
                        // At the deepest base, names in the list are unique, so the index is only
                        // recorded.
                        nameIndexes[node.Name] = extNodes.Count;
                        extNodes.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the names of all subnodes contained in this node and its base.
        /// </summary>
        public HashSet<TName> ExtendedNodeNames()
        {
            var result = new HashSet<TName>();
            TNode next = this;
            while (next != null)
            {
                if (next.nodes != null)
                {
                    for (int i = 0; i < next.nodes.Count; i++)
                    {
                        result.Add(next.nodes[i].Name);
                    }
                }
                next = next.Base;
            }
            return result;
        }

        /// <summary>
        /// Gets all sub node value contained in this node that matches the <paramref name="name"/>. 
        /// If the node is not found null is returned.
        /// </summary>
        /// <param name="name">The name.</param>
        public TNode Node(TName name)
        {
            // This is a linear scan over direct sub nodes only; base nodes are not searched.
            if (nodes == null) return null;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Name == name)
                    return nodes[i];
            }
            return null;
        }

        /// <summary>
        /// Gets the extended sub node value contained in this node hierarchy with the specified <paramref name="name"/>. 
        /// If the node is not found null is returned.
        /// </summary>
        /// <param name="name">The name.</param>
        public TNode ExtendedNode(TName name)
        {
            TNode next = this;
            while (next != null)
            {
                var value = next.Node(name);
                if (value != null)
                {
                    return value;
                }
                next = next.Base;
            }
            return null;
        }

        /// <summary>
        /// Adds the specified <paramref name="node"/> to the node. An <see cref="TemplateException"/> will be thrown if a sub node with the same name already exists or if no <paramref name="checkForConflict"/> is set to true.
        /// </summary>
        /// <param name="node">The value.</param>
        /// <param name="checkForConflict">If set to true, this node with be checked for possible name conflicts.</param>
        /// <exception cref="TemplateException">When <paramref name="checkForConflict"/> is set to true and a name conflict is found.</exception>
        public virtual void Add(TNode node, bool checkForConflict = true)
        {
            // An empty name is always rejected, even when checkForConflict is false.
            if (node.Name.IsEmpty)
            {
                throw new TemplateException("Empty name");
            }
            if (checkForConflict)
            {
                var existing = Node(node.Name);
                if (existing != null)
                {
                    throw new TemplateException(String.Format("Conflict with name '{0}'", existing.Path));
                }
            }
            // The list is created lazily, so a node that never had sub nodes keeps a null list.
            if (nodes == null)
            {
                nodes = new List<TNode>();
            }
            nodes.Add(node);
            node.SetParentInternal(this);
        }

        public void ReorderNodes(Func<TNode, int> rule)
        {
            if (nodes != null && nodes.Count > 1)
            {
                // OrderBy is a stable sort, so nodes with an equal rule value keep their relative
                // order.
                nodes = nodes.OrderBy(x => rule(x)).ToList();
            }
        }

        /// <summary>
        /// Gets the number of sub nodes.
        /// </summary>
        public int Count
        {
            get { return nodes != null ? nodes.Count : 0; }
        }

        /// <summary>
        /// Determines whether this instance has a node with the specified <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name.</param>
        public bool HasName(TName name)
        {
            return Node(name) != null;
        }

        /// <summary>
        /// Removes the node.
        /// </summary>
        /// <param name="node">The value.</param>
        internal void RemoveNode(TNode node)
        {
            // Null is ignored, so SetNode can pass in the result of a lookup that found nothing.
            if (node == null) return;
            node.SetParentInternal(null);
            if (nodes != null)
                nodes.Remove(node);
        }

        /// <summary>
        /// Gets all attributes for this node or an empty enumerable if it has none.
        /// </summary>
        public IEnumerable<TNode> Attributes()
        {
            return Nodes().Where(t => t.Name.Type == TNameType.Attribute);
        }

        /// <summary>
        /// Gets all the declared attributes for this node and its base or an empty enumerable if it has none.
        /// </summary>
        public IEnumerable<TNode> ExtendedAttributes()
        {
            return this.ExtendedNodes(TNameType.Attribute);
        }

        /// <summary>
        /// Gets the attribute <see cref="TValue"/> with the specified name or null if attribute isn't found.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        public TNode Attribute(string name)
        {
            return Node(TName.AttributeName(name));
        }

        /// <summary>
        /// Gets the extended attribute value.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        public TNode ExtendedAttribute(string name)
        {
            return ExtendedNode(TName.AttributeName(name));
        }

        /// <summary>
        /// Returns the declared type name for this node.
        /// </summary>
        public string DeclaredType
        {
            get
            {
                // A missing type attribute returns null, because the GetValue extension handles a
                // null node.
                return Node(TypeName).GetValue<string>(null);
            }
            set
            {
                // Assigning null removes the type attribute instead of storing a null value.
                SetNode(TypeName, value == null ? null : new TValue(value));
            }
        }

        /// <summary>
        /// Gets the last non null declared type name for this node hierarchy.
        /// </summary>
        public string ExtendedType
        {
            get
            {
                return ExtendedNode(TypeName).GetValue<string>(null);
            }
        }

        /// <summary>
        /// Sets a value of the <see cref="TNode"/> with the specified <paramref name="name"/>. Any previous values will be removed.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="node">The value.</param>
        public void SetNode(TName name, TNode node)
        {
            // Any existing node with this name is removed first, so the Add without a conflict
            // check cannot create a duplicate.
            RemoveNode(Node(name));
            if (node != null)
            {
                // The node is renamed before it is attached. If it still has another parent, that
                // parent's sibling check applies to the rename.
                node.Name = name;
                Add(node, false);
            }
        }

        /// <summary>
        /// Gets the annotation.
        /// </summary>
        /// <param name="name">The name.</param>
        public object GetAnnotation(string name)
        {
            if (annotations == null) return null;
            object result;
            annotations.TryGetValue(name, out result);
            return result;
        }

        /// <summary>
        /// Sets an annotation.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void SetAnnotation(string name, object value)
        {
            if (annotations == null)
            {
                annotations = new Dictionary<string, object>();
            }
            // A null value removes the entry. This is why HasAnnotation treats a null value the
            // same as no annotation.
            if (value == null)
            {
                annotations.Remove(name);
                return;
            }
            annotations[name] = value;
        }

        /// <summary>
        /// Determines if this template has an annotation with the specified name
        /// </summary>
        /// <param name="name">The name.</param>
        public bool HasAnnotation(string name)
        {
            return GetAnnotation(name) != null;
        }

        /// <summary>
        /// Gets the annotation with the specified name. This is a recursive operation, if the template doesn't have the annotation then a search is done on its declared base etc.
        /// </summary>
        /// <param name="name">The name.</param>
        public object GetExtendedAnnotation(string name)
        {
            // The search walks both declared and inherited bases, and the nearest non-null value
            // wins.
            for (var node = this; node != null; node = node.Base)
            {
                var value = node.GetAnnotation(name);
                if (value != null) return value;
            }
            return null;
        }

        /// <summary>
        /// Determines whether any instance in the hierarchy has an annotation with the specified name
        /// </summary>
        /// <param name="name">The name.</param>
        public bool HasExtendedAnnotation(string name)
        {
            return GetExtendedAnnotation(name) != null;
        }

        /// <summary>
        /// Gets or sets the name of the source.
        /// </summary>
        /// <value>
        /// The name of the source.
        /// </value>
        public string SourceName
        {
            get
            {
                return (string)GetAnnotation("SourceName");
            }
            set
            {
                SetAnnotation("SourceName", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TNode" /> is sealed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if sealed; otherwise, <c>false</c>.
        /// </value>
        public bool Sealed
        {
            get
            {
                // A missing sealed attribute reads as false.
                return Node(SealedName).GetValue<bool>(false);
            }
            set
            {
                // Assigning false still stores an explicit false attribute; it is not removed.
                SetNode(SealedName, new TValue(value));
            }
        }

        /// <summary>
        /// Merges the <paramref name="node"/> into this instance and all its subnodes.
        /// Override this in sub classes to configure how the nodes are merged.
        /// </summary>
        /// <param name="node">The node.</param>
        public virtual void MergeWith(TNode node)
        {
            // The incoming name is written to the field directly, so no sibling conflict check
            // runs.
            name = node.name;
            if (node.annotations != null)
                foreach (var entry in node.annotations)
                {
                    // Annotations from the incoming node overwrite existing ones with the same
                    // key.
                    this.SetAnnotation(entry.Key, entry.Value);
                }
            var nodes = node.nodes;
            if (nodes != null)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    var n = nodes[i];
                    var child = Node(n.Name);
                    if (child == null)
                    {
                        // Sub nodes that are not matched are copied, so the merged tree never
                        // shares nodes with the source.
                        Add(n.Copy(), false);
                    }
                    else
                    {
                        // Sub nodes with the same name are merged recursively, keeping this node's
                        // instances.
                        child.MergeWith(n);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the nodes contained in this instance and all its subnodes, based on the sort rule in <paramref name="other"/>.
        /// </summary>
        /// <param name="other">The other.</param>
        public virtual void SortWith(TNode other)
        {
            // A single counter numbers the other node's names first and then this node's nodes.
            // For example, with 3 nodes in other, this node's entries get 3, 4 and so on. Names
            // that are not in other therefore sort after all the matched ones.
            var index = 0;
            if (nodes == null || other.nodes == null) return;
            // ToDictionary throws if other holds two sub nodes with the same name.
            var otherOrder = other.nodes.ToDictionary(n => n.Name, n => index++);
            var order = nodes.ToDictionary(n => n, n => index++);
            // Only property positions are reordered; attributes and children keep their slots.
            SortSubList(nodes, n => n.Name.Type == TNameType.Property, (a, b) =>
            {
                int aOrder;
                if (!otherOrder.TryGetValue(a.Name, out aOrder))
                {
                    aOrder = order[a];
                }
                int bOrder;
                if (!otherOrder.TryGetValue(b.Name, out bOrder))
                {
                    bOrder = order[b];
                }
                return aOrder - bOrder;
            });
            // This recurses into every sub node that has a same-named counterpart, not only into
            // properties.
            foreach (var node in nodes)
            {
                var otherNode = other.Node(node.Name);
                if (otherNode != null)
                {
                    node.SortWith(otherNode);
                }
            }
        }

        /// <summary>
        /// This sorts only the elements chosen by the selector and writes them back into the same
        /// indexes. For example, with the list [a, P2, b, P1], sorting the P elements gives [a, P1,
        /// b, P2]. List.Sort is not stable.
        /// </summary>
        void SortSubList<T>(List<T> list, Func<T, bool> selector, Comparison<T> comparision)
        {
            var subList = new List<T>();
            var subIndexes = new List<int>();
            for (int i = 0; i < list.Count; i++)
            {
                if (selector(list[i]))
                {
                    subIndexes.Add(i);
                    subList.Add(list[i]);
                }
            }
            subList.Sort(comparision);
            for (int i = 0; i < subList.Count; i++)
            {
                list[subIndexes[i]] = subList[i];
            }
        }

        /// <summary>
        /// Creates a new copy of this instance for a certain <paramref name="layer"/>. Any nodes that don't declare this layer are removed.
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public TNode ExtractLayer(string layer)
        {
            // The "default" layer and the absence of a layer attribute count as the same layer.
            if (layer == "default")
                layer = null;
            return Extract(n =>
            {
                // A node's layer is the first layer attribute found walking up from the node to
                // the root.
                var l = n.ParentsAndSelf().Select(p => p.Node(LayerName).GetValue<string>(null)).FirstOrDefault(x => x != null);
                if (l == "default")
                    l = null;
                return l == layer;
            });
        }

        /// <summary>
        /// Extracts all nodes that matches the specified <paramref name="selector"/> into a new node.
        /// </summary>
        public TNode Extract(Func<TNode, bool> selector)
        {
            TNode cache = null;
            // A matching node is copied without its sub nodes; matching sub nodes are then added
            // back below.
            if (selector(this))
            {
                cache = CopyNode();
            }
            if (nodes != null)
                for (int i = 0; i < nodes.Count; i++)
                {
                    var node = nodes[i].Extract(selector);
                    if (node != null)
                    {
                        if (cache == null)
                        {
                            // When this node does not match but some descendant does, a plain
                            // TObject with the same name is created to keep the path.
                            cache = new TObject(Name);
                        }
                        cache.Add(node);
                    }
                }
            // The result is null when nothing in the subtree matches.
            return cache;
        }

        /// <summary>
        /// Returns a collection of the sub nodes in this node, and all of their sub nodes, in document order.
        /// </summary>
        public IEnumerable<TNode> Descendants()
        {
            if (nodes == null)
            {
                return Enumerable.Empty<TNode>();
            }
            // The order is depth-first pre-order, evaluated lazily, so changes made during
            // enumeration affect it.
            return nodes.SelectMany(n => n.DescendantsAndSelf());
        }

        /// <summary>
        /// Variant of the <see cref="Descendants()"/> method that also includes the current node.
        /// </summary>
        public IEnumerable<TNode> DescendantsAndSelf()
        {
            return new[] { this }.Concat(Descendants());
        }

        /// <summary>
        /// Removes the subnodes in this node.
        /// </summary>
        public void Clear()
        {
            if (nodes != null)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    // The back references are cleared before the list is emptied, so the removed
                    // nodes become roots.
                    nodes[i].SetParentInternal(null);
                }
                nodes.Clear();
                nodes.TrimExcess();
            }
        }

        internal void OnReferenceChanged(TNode oldReference, TNode newReference)
        {
            if (ReferenceChanged != null)
            {
                ReferenceChanged(oldReference, newReference);
            }
        }

        IEnumerator<TNode> IEnumerable<TNode>.GetEnumerator()
        {
            // A node with no sub nodes enumerates as empty instead of throwing.
            if (nodes == null)
                return Enumerable.Empty<TNode>().GetEnumerator();
            return (IEnumerator<TNode>)nodes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (nodes == null)
                return Enumerable.Empty<TNode>().GetEnumerator();
            return (IEnumerator<TNode>)nodes.GetEnumerator();
        }
    }
}
