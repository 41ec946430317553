/*
 * Turns raw gamepad button indices and stick values into Gamepad.InputSource changes reported
 * through a callback, and converts between buttons and input sources.
 */
namespace Ixtarex.Engine
{
    public interface IGamepadMapper
    {
        void OnButtonChanged(int button, bool pressed, System.Action<Gamepad.InputSource, float> onInputChanged);

        void OnStickChanged(int stick, Vector2 value, System.Action<Gamepad.InputSource, float> onInputChanged);

        int InputSourceToButton(Gamepad.InputSource inputSource);

        Gamepad.InputSource ButtonToInputSource(int buttonIndex);
    }
}
