/*
 * Kinds of path element: object, component or property.
 */
namespace Ixtarex.Engine
{
    public enum PathObjectType
    {
        Object,
        Component,
        Property
    }
}
