/*
 * Wraps a single info string marshaled as a null-terminated ANSI pointer.
 */
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VideoEventData
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string info;
    }
}
