/*
 * Video container format choices with explicit values, Mov 1 and Avi 2.
 */
namespace Ixtarex.Engine
{
    public enum VideoCaptureFormat
    {
        Avi = 2,
        Mov = 1
    }
}
