/*
 * Target platform identifiers, numbered from 0 in declaration order.
 */
namespace Ixtarex.Engine
{
    public enum PlatformId
    {
        Win32,
        iOS,
        Android,
        WindowsPhone8,
        Windows8,
        Linux,
        Steam
    }
}
