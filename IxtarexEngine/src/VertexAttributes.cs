/*
 * Vertex attribute slots with fixed indices from 0 to 31.
 */
namespace Ixtarex.Engine
{
    /// <summary>
    /// Available vertexAttributes for renderState
    /// </summary>
    public enum VertexAttributes
    {
        Position      = 0,
        /// <summary>
        /// Texture0 to Texture15 take values 1 to 16, one above their texture number.
        /// </summary>
        Texture0      = 1,
        Texture1      = 2,
        Texture2      = 3,
        Texture3      = 4,
        Texture4      = 5,
        Texture5      = 6,
        Texture6      = 7,
        Texture7      = 8,
        Texture8      = 9,
        Texture9      = 10,
        Texture10     = 11,
        Texture11     = 12,
        Texture12     = 13,
        Texture13     = 14,
        Texture14     = 15,
        Texture15     = 16,
        Normal        = 17,
        Color0        = 18,
        Color1        = 19,
        /// <summary>
        /// Tangents take 20 to 23 and binormals 24 to 27, four sets each.
        /// </summary>
        Tangent0      = 20,
        Tangent1      = 21,
        Tangent2      = 22,
        Tangent3      = 23,
        Binormal0     = 24,
        Binormal1     = 25,
        Binormal2     = 26,
        Binormal3     = 27,
        SkinWeights   = 28,
        SkinIndices   = 29,
		Custom        = 30,
		InstanceId	  = 31,
        /// <summary>
        /// Count follows InstanceId, so it equals 32; Unknown is 255, well past it.
        /// </summary>
        Count,
        Unknown = byte.MaxValue
    };
}
