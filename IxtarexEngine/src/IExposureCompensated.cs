/*
 * Write-only exposure settings: compensation, absolute ISO-100 exposure, and exposure mode.
 */
namespace Ixtarex.Engine
{
    public interface IExposureCompensated
    {
        float ExposureCompensation { set; }
        float AbsoluteExposureIso100 { set; }
        ExposureModes ExposureMode { set; }
    }
}
