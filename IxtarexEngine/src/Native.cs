/*
 * Holds the native library name as a constant, so interop import attributes can name it in one
 * place.
 */
namespace Ixtarex.Engine
{
    internal static class Native
    {
        public const string DllName = "nativeengine";
    }
}
