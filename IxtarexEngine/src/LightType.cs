namespace Ixtarex.Engine
{
    /// <summary>
    /// Available LightTypes
    /// </summary>
    public enum LightType
    {
        /// <summary>
        /// A disabled light adds nothing to lighting.
        /// </summary>
        Disabled,
        Point,
        Spot,
        /// <summary>
        /// Has no position, only a direction.
        /// </summary>
        Directional,
        Area
    }
}
