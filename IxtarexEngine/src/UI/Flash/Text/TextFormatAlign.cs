namespace Ixtarex.Engine.UI.Flash.Text
{
    /// <summary>
    /// Horizontal alignment of a text field; the values are those of the native edit text.
    /// </summary>
    public enum TextFormatAlign
    {
        Left,
        Right,
        Center,
        Justify
    }

    /// <summary>
    /// Vertical alignment of a text field.
    /// </summary>
    public enum TextFormatVAlign
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// How glyphs are snapped to the pixel grid.
    /// </summary>
    public enum GridFitType
    {
        None,
        Pixel,
        Subpixel
    }

    /// <summary>
    /// A text whose content can be given as a localization string id.
    /// </summary>
    public interface ILocalized
    {
        string Text { get; set; }

        string StringID { get; set; }
    }
}
