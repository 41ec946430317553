/*
 * Declares a callback receiving IndexedGameObjectListItemArgs for indexed game object list items.
 */
namespace Ixtarex.Engine
{
    public delegate void IndexedGameObjectListItemDelegate(IndexedGameObjectListItemArgs e);
}
