/*
 * Maps an EventDispatcher to a multicast delegate.
 */
namespace Ixtarex.Engine.UI.Flash.Events
{
    public delegate System.MulticastDelegate FunctionDelegate(EventDispatcher target);
}
