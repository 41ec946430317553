/*
 * Marshals a single string to native code as a null-terminated UTF-16 pointer.
 */
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TextConversionData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string text;
    }
}
