namespace Ixtarex.Engine
{
    /// <summary>
    /// Provides the visibility mode for a component.
    /// </summary>
    public enum VisibilityMode
    {
        /// <summary>
        /// How a component's visibility is controlled.
        /// </summary>
        Disabled,
        Hide,
        RenderLayer
    }
}
