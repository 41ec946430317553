namespace Ixtarex.Engine
{
    /// <summary>
    /// Interpolation modes for animation keyframes.
    /// </summary>
    public enum KeyframeInterpolationMode
    {
        /// <summary>
        /// Holds the previous key's value until the next key, with no blending.
        /// </summary>
        Constant,
        Linear,
        /// <summary>
        /// Tangents are computed from the neighbouring keys.
        /// </summary>
        AutomaticTangents,
        FreeTangents,
        /// <summary>
        /// The in and out tangents can be edited separately.
        /// </summary>
        BrokenTangents
    }
}
