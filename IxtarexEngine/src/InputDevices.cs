using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An input event as the native engine reports it to InputManager's hooks.
	/// </summary>
	public abstract class InputEvent
	{
		public InputManager.InputEventType type;
	}

	public class MouseEvent : InputEvent
	{
		public InputManager.MouseButton button;

		public short pointX;

		public short pointY;

		public float wheel;
	}

	public class KeyboardEvent : InputEvent
	{
		public char character;

		public InputManager.Key key;

		public int modifiers;

		public int rawKeyCode;
	}

	public class GamepadConnectionEvent : InputEvent
	{
		public int idx;

		public bool connected;
	}

	public class GamepadPauseEvent : InputEvent
	{
		public int idx;
	}

	public class GamepadButtonEvent : InputEvent
	{
		public int btnIndex;
	}

	public class GamepadCursorEvent : InputEvent
	{
		public int cursorIndex;

		public short posX;

		public short posY;
	}

	public class GamepadSensorEvent : InputEvent
	{
		public int sensorIndex;

		public float valueX;

		public float valueY;

		public float valueZ;
	}

	public class TouchPadEvent : InputEvent
	{
		public int touchPadIndex;

		public ulong touchId;

		public float touchForce;

		public short pointX;

		public short pointY;
	}

	/// <summary>
	/// Where the on-screen keyboard is, in pixels and as ratios of the screen.
	/// </summary>
	public class KeyboardEventArgs : EventArgs
	{
		public int ScreenWidth { get; set; }

		public int ScreenHeight { get; set; }

		public int KeyboardX { get; set; }

		public int KeyboardY { get; set; }

		public int KeyboardWidth { get; set; }

		public int KeyboardHeight { get; set; }

		public float KeyboardXRatio { get; set; }

		public float KeyboardYRatio { get; set; }
	}

	public class MouseSettings
	{
	}

	public class GamepadSettings
	{
		/// <summary>
		/// Stick values below this are read as zero.
		/// </summary>
		public float DeadZone { get; set; } = 0.2f;
	}

	/// <summary>
	/// A device that InputManager found connected. Dispatch raises InputReceived once per update
	/// in which the device got input.
	/// </summary>
	public abstract class InputDeviceBase : IInputDevice
	{
		private bool received;

		protected InputDeviceBase(InputManager.InputDevice device)
		{
			Device = device;
		}

		public InputManager.InputDevice Device { get; private set; }

		public virtual bool IsConnected => GameApplication.Instance?.GetSystem<InputManager>()?.IsDeviceConnected(Device) ?? false;

		public event EventHandler InputReceived;

		/// <summary>
		/// Notes that the device got input since the last dispatch.
		/// </summary>
		public void MarkInput()
		{
			received = true;
		}

		public void Dispatch(Time dt)
		{
			if (received)
			{
				received = false;
				InputReceived?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	public class Mouse : InputDeviceBase
	{
		public Mouse(MouseSettings settings) : base(InputManager.InputDevice.Mouse)
		{
			Settings = settings;
		}

		public MouseSettings Settings { get; private set; }
	}

	public class Keyboard : InputDeviceBase
	{
		public Keyboard() : base(InputManager.InputDevice.Keyboard)
		{
		}
	}

	public class Gamepad : InputDeviceBase
	{
		/// <summary>
		/// The controls of a gamepad, whatever its make.
		/// </summary>
		public enum InputSource
		{
			None = -1,
			A,
			B,
			X,
			Y,
			LeftShoulder,
			RightShoulder,
			Back,
			Start,
			LeftStickButton,
			RightStickButton,
			DPadUp,
			DPadDown,
			DPadLeft,
			DPadRight,
			LeftStickX,
			LeftStickY,
			RightStickX,
			RightStickY,
			LeftTrigger,
			RightTrigger
		}

		private readonly Dictionary<InputSource, float> values = new Dictionary<InputSource, float>();

		public Gamepad(int index, GamepadSettings settings, IGamepadMapper mapper) : base(InputManager.InputDevice.Gamepad)
		{
			Index = index;
			Settings = settings;
			Mapper = mapper;
		}

		public int Index { get; private set; }

		public GamepadSettings Settings { get; private set; }

		public IGamepadMapper Mapper { get; private set; }

		public override bool IsConnected => GameApplication.Instance?.GetSystem<InputManager>()?.IsGamepadConnected(Index) ?? false;

		/// <summary>
		/// The value of a control: 0 or 1 for buttons, -1 to 1 for sticks (0 inside the dead
		/// zone).
		/// </summary>
		public float GetValue(InputSource source)
		{
			return values.TryGetValue(source, out float value) ? value : 0.0f;
		}

		public void OnButtonChanged(int button, bool pressed)
		{
			Mapper.OnButtonChanged(button, pressed, SetValue);
		}

		public void OnStickChanged(int stick, Vector2 value)
		{
			Mapper.OnStickChanged(stick, value, SetValue);
		}

		private void SetValue(InputSource source, float value)
		{
			values[source] = System.Math.Abs(value) < Settings.DeadZone && source >= InputSource.LeftStickX ? 0.0f : value;
			MarkInput();
		}
	}

	/// <summary>
	/// The button and stick numbering of Xbox pads (and of the other platforms' default).
	/// </summary>
	public class XboxMapper : IGamepadMapper
	{
		protected virtual Gamepad.InputSource[] Buttons { get; } =
		{
			Gamepad.InputSource.A, Gamepad.InputSource.B, Gamepad.InputSource.X, Gamepad.InputSource.Y,
			Gamepad.InputSource.LeftShoulder, Gamepad.InputSource.RightShoulder, Gamepad.InputSource.Back, Gamepad.InputSource.Start,
			Gamepad.InputSource.LeftStickButton, Gamepad.InputSource.RightStickButton,
			Gamepad.InputSource.DPadUp, Gamepad.InputSource.DPadDown, Gamepad.InputSource.DPadLeft, Gamepad.InputSource.DPadRight
		};

		public void OnButtonChanged(int button, bool pressed, Action<Gamepad.InputSource, float> onInputChanged)
		{
			Gamepad.InputSource source = ButtonToInputSource(button);
			if (source != Gamepad.InputSource.None)
			{
				onInputChanged(source, pressed ? 1.0f : 0.0f);
			}
		}

		/// <summary>
		/// Stick 0 is the left stick, 1 the right one, 2 the triggers (left in X, right in Y).
		/// </summary>
		public void OnStickChanged(int stick, Vector2 value, Action<Gamepad.InputSource, float> onInputChanged)
		{
			switch (stick)
			{
			case 0:
				onInputChanged(Gamepad.InputSource.LeftStickX, value.X);
				onInputChanged(Gamepad.InputSource.LeftStickY, value.Y);
				break;
			case 1:
				onInputChanged(Gamepad.InputSource.RightStickX, value.X);
				onInputChanged(Gamepad.InputSource.RightStickY, value.Y);
				break;
			case 2:
				onInputChanged(Gamepad.InputSource.LeftTrigger, value.X);
				onInputChanged(Gamepad.InputSource.RightTrigger, value.Y);
				break;
			}
		}

		public int InputSourceToButton(Gamepad.InputSource inputSource)
		{
			return Array.IndexOf(Buttons, inputSource);
		}

		public Gamepad.InputSource ButtonToInputSource(int buttonIndex)
		{
			return buttonIndex >= 0 && buttonIndex < Buttons.Length ? Buttons[buttonIndex] : Gamepad.InputSource.None;
		}
	}

	/// <summary>
	/// The numbering of iOS game controllers: the menu button where Xbox pads have Start, and
	/// no Back button.
	/// </summary>
	public class iOSGameControllerMapper : XboxMapper
	{
		protected override Gamepad.InputSource[] Buttons { get; } =
		{
			Gamepad.InputSource.A, Gamepad.InputSource.B, Gamepad.InputSource.X, Gamepad.InputSource.Y,
			Gamepad.InputSource.LeftShoulder, Gamepad.InputSource.RightShoulder, Gamepad.InputSource.Start,
			Gamepad.InputSource.LeftStickButton, Gamepad.InputSource.RightStickButton,
			Gamepad.InputSource.DPadUp, Gamepad.InputSource.DPadDown, Gamepad.InputSource.DPadLeft, Gamepad.InputSource.DPadRight
		};
	}
}
