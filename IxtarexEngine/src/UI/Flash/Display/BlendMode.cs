namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Defines available blend modes for a display object.
    /// </summary>
    public enum BlendMode
    {
        /// <summary>
        /// Blend modes for display objects.
        /// </summary>
        Normal,
        Normal11,
        Layer,
        Multiply,
        Screen,
        Lighten,
        Darken,
        Add,
        Subtract,
        Diff,
        Invert,
        Alpha,
        Erase,
        Overlay,
        HardLight,
        /// <summary>
        /// None is the last value and not 0; Normal is 0, the default.
        /// </summary>
        None,
        BrightnessAdd,
    }
}
