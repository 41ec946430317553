/*
 * Lifecycle callbacks for a system: creation, update with a double delta, and destruction.
 */
namespace Ixtarex.Engine
{
    public interface ISystem
    {
        void OnCreate();
        void OnUpdate(double dt);
        void OnDestroy();
    }
}
