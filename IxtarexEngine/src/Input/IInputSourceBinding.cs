/*
 * Binds input devices to float-valued actions and clears those bindings through UnbindAll.
 */
using System;

namespace Ixtarex.Engine.Input
{
    public interface IInputSourceBinding
    {
        void Bind(IInputDevice device, Action<float> action);
        void UnbindAll();
    }
}
