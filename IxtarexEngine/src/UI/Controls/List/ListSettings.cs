using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Controls.List
{
    /// <summary>
    /// What an IListStrategy lays items out by: the item view area and the space between items.
    /// </summary>
    public class ListSettings
    {
        public Rectangle Bounds { get; set; } = Rectangle.Invalid;

        public Vector2 Spacing { get; set; }
    }
}
