/*
 * Declares a callback type taking IndexedComponentListItemArgs for indexed component list items.
 */
namespace Ixtarex.Engine
{
    public delegate void IndexedComponentListItemDelegate(IndexedComponentListItemArgs e);
}
