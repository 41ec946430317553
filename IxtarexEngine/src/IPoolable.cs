/*
 * Lifecycle hooks for pooled objects: init, take, free, recycle check, recycle, destroy.
 */
namespace Ixtarex.Engine
{
    public interface IPoolable
    {
        void Init();
        void Take();
        void Free();
        bool CanRecycle { get; }
        void Recycle();
        void Destroy();
    }
}
