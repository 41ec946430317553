namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Marks an object that can be the source of a drag (see InteractiveObject.BeginDragDrop).
    /// </summary>
    public interface IDraggable
    {
    }
}
