namespace Ixtarex.Engine.Graphics
{
    /// <summary>
    /// Defines the blend operation used in a sprite or in a 3d context.
    /// </summary>
    public enum Blend
    {
        /// <summary>
        /// Blend factors. One is 0 and is the default value of the enum.
        /// </summary>
        One = 0,
        Zero,
        SourceAlpha,
        InverseSourceAlpha,
        DestinationAlpha,
        InverseDestinationAlpha,
        SourceColor,
        InverseSourceColor,
        DestinationColor,
        InverseDestinationColor,
        /// <summary>
        /// Uses the constant blend factor.
        /// </summary>
        BlendFactor,
        InverseBlendFactor
    }
}
