/*
 * Native-layout text measurement: the text as a wide string pointer, plus width, height and line
 * count integers.
 */
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TextfieldMetrics
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string text;
        public int width;
        public int height;
        public int lineCount;
    }
}
