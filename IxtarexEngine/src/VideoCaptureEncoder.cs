/*
 * Encoder choices; the values are explicit, so Jpeg is 1 even though it is declared last.
 */
namespace Ixtarex.Engine
{
    public enum VideoCaptureEncoder
    {
        H264 = 0,
        ProRes442Proxy = 2,
        ProRes442 = 3,
        ProRes442LT = 4,
        ProRes442HQ = 5,
        Jpeg = 1
    }
}
