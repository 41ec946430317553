using System;

namespace Ixtarex.Templates
{
    /// <summary>
    /// The kind of a <see cref="TName"/>. The values are flags so that a mask such as
    /// <see cref="All"/> can select several kinds at once (see TNode.ExtendedNodes).
    /// </summary>
    [Flags]
    public enum TNameType
    {
        None = 0,
        /// <summary>
        /// A named template that is not a sub node of an object, such as the "default" root of a
        /// file or a shared base material. Written "#name".
        /// </summary>
        Node = 1,
        /// <summary>
        /// A property of the object built from the template. Written "name".
        /// </summary>
        Property = 2,
        /// <summary>
        /// Template meta data such as type, sealed or layer. Written "@name".
        /// </summary>
        Attribute = 4,
        /// <summary>
        /// A child object. Written "/name".
        /// </summary>
        Child = 8,
        /// <summary>
        /// A child object whose name is written in quotes, because it may hold any character
        /// (scene node names from Collada files). It carries the Child flag, so masks that select
        /// children select these too. Written "/\"name\"".
        /// </summary>
        Quoted = Child | 16,
        All = Node | Property | Attribute | Child | Quoted,
    }
}
