namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Drag and drop callbacks. Enter, then Over, then Drop or Cancel, or Leave.
    /// </summary>
    public interface IDroppable
    {
        /// <summary>
        /// Function called when a DragEnter event ocurs
        /// </summary>
        /// <param name="e">The event args</param>
        void OnDragEnter(DragEventArgs e);

        /// <summary>
        /// Function called when a DragLeave event ocurs
        /// </summary>
        /// <param name="e">The event args</param>
        void OnDragLeave(DragEventArgs e);

        /// <summary>
        /// Function called when a DragOver event ocurs
        /// </summary>
        /// <param name="e">The event args</param>
        void OnDragOver(DragEventArgs e);

        /// <summary>
        /// Function called when a DragDrop event ocurs
        /// </summary>
        /// <param name="e">The event args</param>
        void OnDragDrop(DragEventArgs e);

        /// <summary>
        /// Function called when a DragCancel event ocurs
        /// </summary>
        /// <param name="e">The event args</param>
        void OnDragCancel(DragEventArgs e);
    }
}
