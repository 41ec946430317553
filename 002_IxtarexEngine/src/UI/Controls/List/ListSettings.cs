using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Controls.List
{
    /// <summary>
    /// What an IListStrategy lays items out by: the item view area, the space between items and
    /// how far the content may be pulled past its ends.
    /// </summary>
    public class ListSettings
    {
        public Rectangle Bounds { get; set; } = Rectangle.Invalid;

        public Vector2 Spacing { get; set; }

        public float ElasticDistance { get; set; }
    }
}
