/*
 * Applies a named performance setting with an untyped value and reports the outcome as a bool.
 */
namespace Ixtarex.Engine
{
    public interface IPerformanceOptionApplier
    {
        bool ApplyPerformanceOption(string setting, object value);
    }
}
