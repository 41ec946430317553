/*
 * Sampler filter modes whose values encode the min, mag and mip choices as bits.
 */
namespace Ixtarex.Engine
{
    /// <summary>
    /// Available SamplerFilter for renderState
    /// </summary>
	public enum TextureFilter
	{
		/// <summary>
		/// Bit 0 means linear minification, bit 1 linear magnification, bit 2 linear mip and bit 3
		/// no mips, so 0x05 is 1|4; Anisotropic stands apart at 0x10.
		/// </summary>
		Point                     = 0x00,
        MinLinearMagPointMipPoint = 0x01,
        MinPointMagLinearMipPoint = 0x02,
        LinearMipPoint            = 0x03,
        PointMipLinear            = 0x04,
        MinLinearMagPointMipLinear= 0x05,
        MinPointMagLinearMipLinear= 0x06,
        Linear                    = 0x07,
        PointMipNone              = 0x08,
        MinLinearMagPointMipNone  = 0x09,
        MinPointMagLinearMipNone  = 0x0A,
        LinearMipNone             = 0x0B,
        Anisotropic               = 0x10       
	}
}
