using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Ixtarex.Engine.UI.Flash.Events
{
    /// <summary>
    /// Base of the display list objects: calls the handler that a FunctionDelegate picks out of a
    /// target, with the target as the event's current target.
    /// </summary>
    public abstract class EventDispatcher : IDisposable
    {
        internal virtual void DispatchEvent(FunctionDelegate func, object sender, Event e)
        {
            MulticastDelegate handler = func(this);
            if (handler == null)
                return;

            e.CurrentTarget = this;
            try
            {
                handler.DynamicInvoke(sender, e);
            }
            catch (TargetInvocationException ex)
            {
                // The handler's own exception goes on, not the reflection wrapper.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        public bool HasListener(FunctionDelegate func)
        {
            return func(this) != null;
        }

        public virtual void Dispose()
        {
        }
    }
}
