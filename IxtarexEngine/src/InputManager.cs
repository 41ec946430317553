/*
 * Wraps a native input manager object and turns its callbacks into managed input events and device
 * lists. The constructor creates the native object. ISystem.OnCreate initializes it, registers
 * static callback delegates and builds the first device list, and OnDestroy unregisters them and
 * disposes devices. Native mouse, keyboard, gamepad and touchpad callbacks build an event object
 * and pass it through ProcessInput to the InputHook list, which is ordered by priority, until a
 * hook consumes it. Connection changes rerun CheckConnectedDevices, which syncs connectedDevices
 * with native state and raises the connect, disconnect and input events. Every public wrapper
 * reaches native code through the Self handle, which throws once that handle has been cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Ixtarex.Collections;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Implements ISystem, so the application creates and drives it. The static native callbacks
	/// find their target through GameApplication.Instance.GetSystem&lt;InputManager&gt;(), so
	/// events go to the instance registered there.
	/// </summary>
	public class InputManager : ISystem, IDisposable, INativeReference
	{
		/// <summary>
		/// Passed to InputManager_IsDeviceConnected as its underlying int (Mouse 0, Keyboard 1,
		/// Gamepad 2), so reordering members changes what native code receives.
		/// </summary>
		public enum InputDevice
		{
			Mouse,
			Keyboard,
			Gamepad
		}

		/// <summary>
		/// Native mouse callbacks cast the button int straight to this enum: Left is 0, Right 1 and
		/// Middle 2, with None at -1. An int outside the named range becomes an unnamed value
		/// rather than an error.
		/// </summary>
		public enum MouseButton
		{
			None = -1,
			Left,
			Right,
			Middle,
			WheelUp,
			WheelDown,
			Button0,
			Button1,
			Button2,
			Button3
		}

		/// <summary>
		/// Keyboard callbacks cast the native int key straight to this enum, so each member's
		/// position is its code. Number0 to Number9 are 0 to 9, A is 10, Z is 35, Up is 36 and F1
		/// is 40. Inserting or reordering members shifts every later code; NoKey is -1.
		/// </summary>
		public enum Key
		{
			NoKey = -1,

			Number0,
			Number1,
			Number2,
			Number3,
			Number4,
			Number5,
			Number6,
			Number7,
			Number8,
			Number9,

			A,
			B,
			C,
			D,
			E,
			F,
			G,
			H,
			I,
			J,
			K,
			L,
			M,
			N,
			O,
			P,
			Q,
			R,
			S,
			T,
			U,
			V,
			W,
			X,
			Y,
			Z,

			Up,
			Right,
			Down,
			Left,

			F1,
			F2,
			F3,
			F4,
			F5,
			F6,
			F7,
			F8,
			F9,
			F10,
			F11,
			F12,

			Esc,
			Tab,
			Back,
			Return,

			Numpad0,
			Numpad1,
			Numpad2,
			Numpad3,
			Numpad4,
			Numpad5,
			Numpad6,
			Numpad7,
			Numpad8,
			Numpad9,
			NumpadPlus,
			NumpadMinus,
			NumpadDiv,
			NumpadMult,
			NumpadEnter,
			NumpadPeriod,

			Pause,
			Space,

			Plus,
			Minus,
			Period,
			Slash,
			Hash,
			Equal,

			Quote,
			BackQuote,
			Semicolon,
			LeftBracket,
			RightBracket,
			BackSlash,

			Comma,

			Insert,
			Delete,
			Home,
			End,
			PageUp,
			PageDown,

			LeftControl,
			RightControl,
			LeftAlt,
			RightAlt,
			LeftWindows,
			RightWindows,
			LeftShift,
			RightShift,
			CapsLock,
			NumLock
		}

		/// <summary>
		/// Bit flags that combine: Ctrl with Shift is 1 | 4 = 5, and NoKey (0) means no modifier.
		/// The keyboard callback stores the native modifiers int unchanged, so test it with a
		/// bitwise AND against these values.
		/// </summary>
		public enum ModifierCode
		{
			NoKey = 0,
			Ctrl = (1 << 0),
			Alt = (1 << 1),
			Shift = (1 << 2)
		}

		/// <summary>
		/// Native entry points. Each instance function takes the handle from Self as its first
		/// argument, and bools cross the boundary as one byte (I1) wherever they are marked.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr InputManager_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_ShowKeyboard(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool visible);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_KeyboardEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int key);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_ClearKeyboard(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_MouseMoveEvent(IntPtr self, float X, float Y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_MousePressEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int buttonId, int X, int Y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_MouseWheelEvent(IntPtr self, int id, int delta);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_TouchMoveEvent(IntPtr self, int Id, int X, int Y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_TouchPressEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int Id, int X, int Y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_ResetTouches(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_GamepadButtonEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int key);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_GamepadSensorEvent(IntPtr self, int SensorId, float v1, float v2);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_UpdateGamepadState(IntPtr self);

		/// <summary>
		/// The InputDevice argument is marshalled as its underlying int, and the result comes back
		/// as a one-byte bool.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool InputManager_IsDeviceConnected(IntPtr self, InputManager.InputDevice device);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool InputManager_IsGamepadConnected(IntPtr self, int gamepadIndex);

		/// <summary>
		/// Native code calls this shape when a device connects or disconnects; the registered
		/// static handler reruns CheckConnectedDevices.
		/// </summary>
		public delegate void OnDeviceConnectionChangedFunction();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_RegisterDeviceConnectionCallback(IntPtr self, OnDeviceConnectionChangedFunction callback);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_UnregisterDeviceConnectionCallback(IntPtr self);

		/// <summary>
		/// Native code reports on-screen keyboard geometry in this shape for both the show callback
		/// and the hide callback.
		/// </summary>
		public delegate void KeyboardVisibilityCallback(int screenWidth, int screenHeight, int keyboardX, int keyboardY, int keyboardWidth, int keyboardHeight);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_RegisterKeyboardVisibilityCallback(IntPtr self, KeyboardVisibilityCallback showCallback, KeyboardVisibilityCallback hideCallback);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_UnregisterKeyboardVisibilityCallback(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_ShowCursor(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool show);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool InputManager_IsCursorVisible(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool InputManager_HasTouchCapabilities(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_SetInputDeviceInUse(IntPtr self, int device);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int InputManager_InputDeviceInUse(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_Initialize_private(IntPtr self);

		/// <summary>
		/// Shapes of the native event callbacks. Each handler builds an event object and returns
		/// ProcessInput's result, which is true when a hook consumed the event. The uint type
		/// carries an InputEventType number.
		/// </summary>
		public delegate bool OnMouseEvent(uint type, int button, short pointX, short pointY, float wheel);

		public delegate bool OnKeyboardEvent(uint type, ushort character, int key, int modifiers, int rawKeyCode);

		public delegate bool OnGamepadConnectionEvent(uint type, int idx, [MarshalAs(UnmanagedType.I1)] bool connected);

		public delegate bool OnGamepadPauseEvent(uint type, int idx);

		public delegate bool OnGamepadButtonEvent(uint type, int btnIndex);

		public delegate bool OnGamepadCursorEvent(uint type, int cursorIndex, short posX, short posY);

		public delegate bool OnGamepadSensorEvent(uint type, int sensorIndex, float valueX, float valueY, float valueZ);

		public delegate bool OnTouchPadEvent(uint type, int touchPadIndex, ulong touchId, float touchForce, short pointX, short pointY);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_RegisterInputCallbacks(IntPtr self, OnMouseEvent mouseCallback, OnKeyboardEvent keyboardCallback, OnGamepadConnectionEvent gamepadConnectionCallback, OnGamepadPauseEvent gamepadPauseCallback, OnGamepadButtonEvent gamepadButtonCallback, OnGamepadCursorEvent gamepadCursorCallback, OnGamepadSensorEvent gamepadSensorCallback, OnTouchPadEvent touchPadCallback);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InputManager_UnregisterInputCallbacks(IntPtr self);

		/// <summary>
		/// Holds the known devices. CheckConnectedDevices keeps at most one Mouse, one Keyboard and
		/// one Gamepad here, and each of them is mirrored in its own field.
		/// </summary>
		private readonly List<IInputDevice> connectedDevices = new List<IInputDevice>();

		/// <summary>
		/// Returns the list itself, not a snapshot, so callers see later additions and removals.
		/// </summary>
		public IEnumerable<IInputDevice> ConnectedDevices
		{
			get { return connectedDevices; }
		}

		/// <summary>
		/// Both are raised from CheckConnectedDevices. A disconnect is raised before the device is
		/// disposed, so handlers can still read it.
		/// </summary>
		public event Action<IInputDevice> OnDeviceConnect;
		public event Action<IInputDevice> OnDeviceDisconnect;

		/// <summary>
		/// Raised by the per-device handlers below with the device that reported input, for as long
		/// as that device stays subscribed.
		/// </summary>
		public event Action<IInputDevice> OnInputReceived;

		/// <summary>
		/// Same object as the Mouse in connectedDevices, or null when none is connected or after
		/// OnDestroy.
		/// </summary>
		private Mouse mouse;

		public Mouse Mouse { get { return mouse; } }

		private Keyboard keyboard;

		/// <summary>
		/// The same instance is passed to every Mouse created in CheckConnectedDevices.
		/// </summary>
		public readonly MouseSettings MouseSettings = new MouseSettings();

		/// <summary>
		/// The same instance is passed to every Gamepad created in CheckConnectedDevices.
		/// </summary>
		public readonly GamepadSettings GamepadSettings = new GamepadSettings();

		/// <summary>
		/// Same object as the listed Gamepad, or null once it has been removed as disconnected.
		/// </summary>
		private Gamepad gamepad;

		/// <summary>
		/// Keeps a handler in the owner's inputHooks list while its World is out of the Loading
		/// play mode. Dispose detaches it and drops the PlayModeChanged subscription; until then
		/// the world's event keeps referencing the hook.
		/// </summary>
		public class InputHook : IDisposable
		{
			/// <summary>
			/// Stops the hook from being added twice, or removed when it is not in the list.
			/// </summary>
			private bool isAttached = false;
			/// <summary>
			/// Return true to consume the event, which stops lower-priority hooks from seeing it.
			/// </summary>
			public delegate bool OnInputEvent(InputEvent inputEvent);
			public OnInputEvent hook;
			/// <summary>
			/// Higher values run first. The list is only re-sorted when a hook attaches, so
			/// changing this later has no effect until the next attach.
			/// </summary>
			public uint priority;
			private World world;
			private InputManager inputManager;

			public InputHook(OnInputEvent inputHook, uint inputPriority, World componentWorld)
			{
				hook = inputHook;
				priority = inputPriority;
				world = componentWorld;
				// Resolves the running InputManager at construction, so that system must already
				// be registered before any hook is built.
				inputManager = GameApplication.Instance.GetSystem<InputManager>();
				// Attaches at once only when built on the world's executing thread and outside
				// Loading; otherwise it waits for a mode change out of Loading. Example: a hook
				// built during Loading stays detached until the mode switches from Loading to
				// another mode.
				if (world.Context.IsOnExecutingThread && world.PlayMode != PlayMode.Loading)
					HookInput();
				// Subscribed in every case, so later switches into Loading detach the hook and
				// switches out of Loading reattach it.
				world.PlayModeChanged += PlayModeChanged;
			}

			public void Dispose()
			{
				// Detaches first, then unsubscribes, so no later mode change can reattach a
				// disposed hook.
				UnHookInput();
				world.PlayModeChanged -= PlayModeChanged;
			}

			~InputHook()
			{
			}

			private void HookInput()
			{
				if (!isAttached)
				{
					inputManager.inputHooks.Add(this);
					// Re-sorts the whole list in descending priority on each attach. List.Sort is
					// not stable, so hooks with equal priority have no guaranteed order.
					inputManager.inputHooks.Sort((a, b) => b.priority.CompareTo(a.priority));
					isAttached = true;
				}
			}

			private void UnHookInput()
			{
				if (isAttached)
				{
					inputManager.inputHooks.Remove(this);
					isAttached = false;
				}
			}

			private void PlayModeChanged(object sender, PlayModeChangedEventArgs e)
			{
				// Both checks run in turn: a change out of Loading attaches, a change into Loading
				// detaches, and isAttached turns repeats into no-ops.
				if (e.PreviousPlayMode == PlayMode.Loading)
				{
					HookInput();
				}

				if (e.PlayMode == PlayMode.Loading)
				{
					UnHookInput();
				}
			}
		}

		/// <summary>
		/// Set through InitSelf. When false, CloseHandle leaves the native object alone and
		/// finalization is suppressed.
		/// </summary>
		private bool autoDestroy = true;

		[Ixtarex.Util.PreserveAttribute]
		public InputManager()
		{
			// Creates the native object immediately, so Self is valid before ISystem.OnCreate
			// runs.
			ConstructNative();
		}

		#region System

		/// <summary>
		/// Order matters. Native initialization comes first and callback registration next.
		/// CheckConnectedDevices runs last, so the first device list is built once native code can
		/// report devices and connection changes are already routed back here.
		/// </summary>
		void ISystem.OnCreate()
		{
			Initialize_private();
			RegisterDeviceConnectionCallback(OnDeviceConnectionChangedCallbackDelegate);
			RegisterInputCallbacks(OnMouseEventDelegate, OnKeyboardEventDelegate, OnGamepadConnectionEventDelegate, OnGamepadPauseEventDelegate, OnGamepadButtonEventDelegate, OnGamepadCursorEventDelegate, OnGamepadSensorEventDelegate, OnTouchPadEventDelegate);
			RegisterKeyboardVisibilityCallback(OnKeyboardWillShowDelegate, OnKeyboardWillHideDelegate);
			CheckConnectedDevices();
		}

		void ISystem.OnDestroy()
		{
			// Callbacks are unregistered before devices are torn down, so native code stops
			// calling handlers that use connectedDevices and the hooks.
			UnregisterDeviceConnectionCallback();
			UnregisterInputCallbacks();
			UnregisterKeyboardVisibilityCallback();
			// Disposes each device that implements IDisposable, without raising
			// OnDeviceDisconnect.
			foreach (var device in connectedDevices.Where(x => x is IDisposable).Cast<IDisposable>())
				device.Dispose();
			connectedDevices.Clear();
			mouse = null;
			keyboard = null;
		}

		void ISystem.OnUpdate(double dt)
		{

		}

		#endregion

		/// <summary>
		/// Static fields keep these delegates reachable for the program's lifetime. Native code
		/// holds only their function pointers, and a delegate collected by the GC would leave those
		/// pointers dangling.
		/// </summary>
		static OnDeviceConnectionChangedFunction OnDeviceConnectionChangedCallbackDelegate = OnDeviceConnectionChangedCallback;

		static OnMouseEvent OnMouseEventDelegate = OnMouseEventCallback;

		static OnKeyboardEvent OnKeyboardEventDelegate = OnKeyboardEventCallback;

		static OnGamepadConnectionEvent OnGamepadConnectionEventDelegate = OnGamepadConnectionEventCallback;

		static OnGamepadPauseEvent OnGamepadPauseEventDelegate = OnGamepadPauseEventCallback;

		static OnGamepadButtonEvent OnGamepadButtonEventDelegate = OnGamepadButtonEventCallback;

		static OnGamepadCursorEvent OnGamepadCursorEventDelegate = OnGamepadCursorEventCallback;

		static OnGamepadSensorEvent OnGamepadSensorEventDelegate = OnGamepadSensorEventCallback;

		static OnTouchPadEvent OnTouchPadEventDelegate = OnTouchPadEventCallback;

		/// <summary>
		/// Syncs connectedDevices with native state. It first drops devices whose IsConnected is
		/// false, then adds a Mouse, Keyboard or Gamepad when native code reports one and none of
		/// that type is listed. Called from OnCreate and from the native connection callback;
		/// calling it again with no change adds nothing.
		/// </summary>
		public void CheckConnectedDevices()
		{
			// First remove disconnected devices
			for (int i = connectedDevices.Count - 1; i >= 0; i--)
			{
				// The loop runs backwards so RemoveAt(i) doesn't shift entries not yet visited.
				// Example: with three devices and index 1 removed, index 0 is still visited next.
				if (!connectedDevices[i].IsConnected)
				{
					var device = connectedDevices[i];
					connectedDevices.RemoveAt(i);

					// Unsubscribes before clearing the field, so the removed device no longer
					// raises OnInputReceived through this manager.
					if (device == mouse)
					{
						mouse.InputReceived -= Mouse_InputReceived;
						mouse = null;
					}

					if (device == keyboard)
					{
						keyboard.InputReceived -= Keyboard_InputReceived;
						keyboard = null;
					}

					if (device == gamepad)
					{
						gamepad.InputReceived -= Gamepad_InputReceived;
						gamepad = null;
					}

					// Handlers run before Dispose, while the device object is still usable.
					OnDeviceDisconnect?.Invoke(device);

					if (device is IDisposable)
						(device as IDisposable).Dispose();
				}
			}

			// Check if have new devices
			if (IsDeviceConnected(InputDevice.Mouse))
			{
				// Native mouse presence alone does not create a device; a Mouse already in the
				// list is kept rather than replaced.
				if (!connectedDevices.Any(x => x is Mouse))
				{
					mouse = new Mouse(MouseSettings);
					mouse.InputReceived += Mouse_InputReceived;
					connectedDevices.Add(mouse);
					OnDeviceConnect?.Invoke(mouse);
				}
			}

			if (IsDeviceConnected(InputDevice.Keyboard))
			{
				if (!connectedDevices.Any(x => x is Keyboard))
				{
					keyboard = new Keyboard();
					keyboard.InputReceived += Keyboard_InputReceived;
					connectedDevices.Add(keyboard);
					OnDeviceConnect?.Invoke(keyboard);
				}
			}

			// Gamepads are probed without IsDeviceConnected, and only while none is listed, so a
			// scan never replaces a listed gamepad.
			if (!connectedDevices.Any(x => x is Gamepad))
			{
				int startIndex = 0;
				IGamepadMapper mapper = null;
				// The platform chooses both the first index to probe and the IGamepadMapper handed
				// to the Gamepad.
				switch (PlatformInfo.CurrentPlatform)
				{
					case PlatformInfo.PlatformType.iOS:
						{
							startIndex = 1; // iOS keeps index 0 for the touchpad.
							mapper = new iOSGameControllerMapper();
							break;
						}
					default:
						{
							mapper = new XboxMapper();
							break;
						}
				}

				// Probes four indices, 0 to 3 normally or 1 to 4 on iOS, and the first connected
				// index wins. Example: on iOS with pads at 2 and 3, the Gamepad is created for
				// index 2.
				for (int i = startIndex; i < startIndex + 4; i++)
				{
					if (IsGamepadConnected(i))
					{
						gamepad = new Gamepad(i, GamepadSettings, mapper);
						gamepad.InputReceived += Gamepad_InputReceived;
						connectedDevices.Add(gamepad);
						OnDeviceConnect?.Invoke(gamepad);
						break; // For now the engine only supports detection of one gamepad, as further implementation of local multiplayer is needed
					}
				}
			}
		}

		public bool IsKeyboardAZERTY()
		{
			return false;
		}

		/// <summary>
		/// Subscribed only to devices created in CheckConnectedDevices, so sender is that device.
		/// The same holds for the keyboard and gamepad handlers below.
		/// </summary>
		private void Mouse_InputReceived(object sender, EventArgs e)
		{
			OnInputReceived?.Invoke((IInputDevice)sender);
		}

		private void Keyboard_InputReceived(object sender, EventArgs e)
		{
			OnInputReceived?.Invoke((IInputDevice)sender);
		}

		private void Gamepad_InputReceived(object sender, EventArgs e)
		{
			OnInputReceived?.Invoke((IInputDevice)sender);
		}

		/// <summary>
		/// Kept in descending priority order by InputHook.HookInput; InputHook adds and removes
		/// itself here directly.
		/// </summary>
		List<InputHook> inputHooks = new List<InputHook>();

		#region Callbacks

		/// <summary>
		/// Static so it can be handed to native code. MonoPInvokeCallback marks it as a reverse
		/// P/Invoke target, which ahead-of-time compiled runtimes such as iOS require.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(OnDeviceConnectionChangedFunction))]
		private static void OnDeviceConnectionChangedCallback()
		{
			GameApplication.Instance.GetSystem<InputManager>().CheckConnectedDevices();
		}

		/// <summary>
		/// Numbers match the uint type argument of the native callbacks, which is cast straight to
		/// this enum. A number outside 200 to 218 becomes an unnamed value rather than an error.
		/// </summary>
		public enum InputEventType
		{
			Mouse_Button_Down = 200,
			Mouse_Button_Up = 201,
			Mouse_Moved = 202,
			Mouse_Wheel = 203,
			Key_Pressed = 204,
			Key_Released = 205,
			Gamepad_Connection = 206,
			Gamepad_Pause_Pressed = 207,
			Gamepad_Button_Pressed = 208,
			Gamepad_Button_Released = 209,
			Gamepad_Cursor_In = 210,
			Gamepad_Cursor_Moved = 211,
			Gamepad_Cursor_Out = 212,
			Gamepad_Sensor_Stick_Changed = 213,
			Gamepad_Sensor_Accelerometer_Changed = 214,
			Gamepad_Sensor_Gyroscope_Changed = 215,
			Touchpad_Began = 216,
			Touchpad_Moved = 217,
			Touchpad_Ended = 218,
		}

		/// <summary>
		/// Offers the event to hooks from highest to lowest priority and stops at the first that
		/// returns true. With no hooks, or none consuming, it returns false. Hooks must not attach
		/// or detach while it runs, because List enumeration throws InvalidOperationException when
		/// the list changes.
		/// </summary>
		private bool ProcessInput(InputEvent inputEvent)
		{
			foreach (var inputHook in inputHooks)
			{
				if (inputHook.hook(inputEvent))
				{
					return true;
				}
			}
			return false;
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnMouseEvent))]
		private static bool OnMouseEventCallback(uint type, int button, short pointX, short pointY, float wheel)
		{
			// pointX and pointY arrive as short, so coordinates are limited to -32768 to 32767.
			MouseEvent mouseEvent = new MouseEvent();
			mouseEvent.type = (InputEventType)type;
			mouseEvent.button = (MouseButton)button;
			mouseEvent.pointX = pointX;
			mouseEvent.pointY = pointY;
			mouseEvent.wheel = wheel;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(mouseEvent);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnKeyboardEvent))]
		private static bool OnKeyboardEventCallback(uint type, ushort character, int key, int modifiers, int rawKeyCodel)
		{
			KeyboardEvent keyboardEvent = new KeyboardEvent();
			keyboardEvent.type = (InputEventType)type;
			// The UTF-16 code unit arrives as ushort and is cast to char unchanged. key is cast to
			// Key, so it follows that enum's numbering.
			keyboardEvent.character = (char)character;
			keyboardEvent.key = (Key)key;
			keyboardEvent.modifiers = modifiers;
			keyboardEvent.rawKeyCode = rawKeyCodel;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(keyboardEvent);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGamepadConnectionEvent))]
		private static bool OnGamepadConnectionEventCallback(uint type, int idx, bool connected)
		{
			GamepadConnectionEvent gamepadConnectionCallback = new GamepadConnectionEvent();
			gamepadConnectionCallback.type = (InputEventType)type;
			gamepadConnectionCallback.idx = idx;
			gamepadConnectionCallback.connected = connected;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(gamepadConnectionCallback);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGamepadPauseEvent))]
		private static bool OnGamepadPauseEventCallback(uint type, int idx)
		{
			GamepadPauseEvent gamepadPauseEvent = new GamepadPauseEvent();
			gamepadPauseEvent.type = (InputEventType)type;
			gamepadPauseEvent.idx = idx;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(gamepadPauseEvent);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGamepadButtonEvent))]
		private static bool OnGamepadButtonEventCallback(uint type, int btnIndex)
		{
			GamepadButtonEvent gamepadButtonEvent = new GamepadButtonEvent();
			gamepadButtonEvent.type = (InputEventType)type;
			gamepadButtonEvent.btnIndex = btnIndex;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(gamepadButtonEvent);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGamepadCursorEvent))]
		private static bool OnGamepadCursorEventCallback(uint type, int cursorIndex, short posX, short posY)
		{
			GamepadCursorEvent gamepadCursorEvent = new GamepadCursorEvent();
			gamepadCursorEvent.type = (InputEventType)type;
			gamepadCursorEvent.cursorIndex = cursorIndex;
			gamepadCursorEvent.posX = posX;
			gamepadCursorEvent.posY = posY;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(gamepadCursorEvent);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGamepadSensorEvent))]
		private static bool OnGamepadSensorEventCallback(uint type, int sensorIndex, float valueX, float valueY, float valueZ)
		{
			GamepadSensorEvent gamepadSensorEvent = new GamepadSensorEvent();
			gamepadSensorEvent.type = (InputEventType)type;
			gamepadSensorEvent.sensorIndex = sensorIndex;
			gamepadSensorEvent.valueX = valueX;
			gamepadSensorEvent.valueY = valueY;
			gamepadSensorEvent.valueZ = valueZ;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(gamepadSensorEvent);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnTouchPadEvent))]
		private static bool OnTouchPadEventCallback(uint type, int touchPadIndex, ulong touchId, float touchForce, short pointX, short pointY)
		{
			TouchPadEvent touchPadEvent = new TouchPadEvent();
			touchPadEvent.type = (InputEventType)type;
			touchPadEvent.touchPadIndex = touchPadIndex;
			// The 64-bit touch identifier and the float force are copied unchanged.
			touchPadEvent.touchId = touchId;
			touchPadEvent.touchForce = touchForce;
			touchPadEvent.pointX = pointX;
			touchPadEvent.pointY = pointY;

			var inputManager = GameApplication.Instance.GetSystem<InputManager>();
			return inputManager.ProcessInput(touchPadEvent);
		}
		#endregion

		#region Callbacks for the OSK

		public event EventHandler<KeyboardEventArgs> KeyboardWillShow;

		public event EventHandler<KeyboardEventArgs> KeyboardWillHide;

		/// <summary>
		/// Static for the same reason as the input delegates: native code keeps only the function
		/// pointers.
		/// </summary>
		static KeyboardVisibilityCallback OnKeyboardWillShowDelegate = OnKeyboardWillShow;

		static KeyboardVisibilityCallback OnKeyboardWillHideDelegate = OnKeyboardWillHide;

		private void RaiseKeyboardWillShow(KeyboardEventArgs args)
		{
			if (KeyboardWillShow != null)
				KeyboardWillShow(this, args);
		}

		/// <summary>
		/// Copies the geometry and adds the keyboard position as a fraction of the screen. Example:
		/// keyboardY 600 on a screenHeight of 1200 gives a KeyboardYRatio of 0.5. The float cast
		/// keeps the fraction, where integer division would give 0.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(KeyboardVisibilityCallback))]
		public static void OnKeyboardWillShow(int screenWidth, int screenHeight, int keyboardX, int keyboardY, int keyboardWidth, int keyboardHeight)
		{
			var args = new KeyboardEventArgs();
			args.ScreenWidth = screenWidth;
			args.ScreenHeight = screenHeight;
			args.KeyboardX = keyboardX;
			args.KeyboardY = keyboardY;
			args.KeyboardWidth = keyboardWidth;
			args.KeyboardHeight = keyboardHeight;
			args.KeyboardXRatio = (float)keyboardX / screenWidth;
			args.KeyboardYRatio = (float)keyboardY / screenHeight;
			GameApplication.Instance.GetSystem<InputManager>().RaiseKeyboardWillShow(args);
		}

		private void RaiseKeyboardWillHide(KeyboardEventArgs args)
		{
			if (KeyboardWillHide != null)
				KeyboardWillHide(this, args);
		}

		/// <summary>
		/// Only the screen size is copied; the keyboard position, size and ratios are left unset
		/// here.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(KeyboardVisibilityCallback))]
		public static void OnKeyboardWillHide(int screenWidth, int screenHeight, int keyboardX, int keyboardY, int keyboardWidth, int keyboardHeight)
		{
			var args = new KeyboardEventArgs();
			args.ScreenWidth = screenWidth;
			args.ScreenHeight = screenHeight;
			GameApplication.Instance.GetSystem<InputManager>().RaiseKeyboardWillHide(args);
		}
		#endregion

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			// Throws ObjectDisposedException once CloseHandle has zeroed the handle, so a wrapper
			// call after disposal fails before reaching native code.
			get
			{
				if (self == System.IntPtr.Zero)
				{
					throw new System.ObjectDisposedException(String.Format("Object {0} is disposed.", GetType().Name));
				}
				return self;
			}
		}

		[TemplateIgnore(true)]
		private System.IntPtr self;
		private bool disposed;

		protected event System.Action Disposing;

		/// <summary>
		/// autoDestroy false means this object never destroys the native object: CloseHandle skips
		/// it and the finalizer is suppressed.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy) System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destroys the native object only when autoDestroy is set, then zeroes self so Self throws
		/// afterwards. A second call does nothing.
		/// </summary>
		private void CloseHandle()
		{
			if (self != System.IntPtr.Zero && autoDestroy)
			{
				InputManager_Destruct(self);
				self = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// Runs Dispose2 with disposing true, which raises Disposing, then suppresses the finalizer
		/// so its warning is not printed.
		/// </summary>
		void System.IDisposable.Dispose()
		{
			Dispose2(true);
			System.GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			(this as IDisposable).Dispose();
		}

		/// <summary>
		/// disposed makes repeat calls no-ops. Disposing handlers run only when disposing is true,
		/// before the native object is released.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (Disposing != null)
						Disposing();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Runs only when Dispose was never called and autoDestroy was true at InitSelf. It writes
		/// a warning and does not release the native object.
		/// </summary>
		~InputManager()
		{
			Console.WriteLine("WARNING: Object of type InputManager was not disposed");
		}

		/// <summary>
		/// Virtual so a derived type can create its native object another way. The base passes
		/// InputManager_Construct's handle to InitSelf with autoDestroy true.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(InputManager_Construct());
		}

		/// <summary>
		/// This and the wrappers below pass their arguments through unchanged to the matching
		/// native function, along with the handle from Self.
		/// </summary>
		public void ShowKeyboard([MarshalAs(UnmanagedType.I1)]bool visible)
		{
			InputManager_ShowKeyboard(((INativeReference)this).Self, visible);
		}

		public void KeyboardEvent([MarshalAs(UnmanagedType.I1)]bool pressed, int key)
		{
			InputManager_KeyboardEvent(((INativeReference)this).Self, pressed, key);
		}

		public void ClearKeyboard()
		{
			InputManager_ClearKeyboard(((INativeReference)this).Self);
		}

		public void MouseMoveEvent(float X, float Y)
		{
			InputManager_MouseMoveEvent(((INativeReference)this).Self, X, Y);
		}

		public void MousePressEvent([MarshalAs(UnmanagedType.I1)]bool pressed, int buttonId, int X, int Y)
		{
			InputManager_MousePressEvent(((INativeReference)this).Self, pressed, buttonId, X, Y);
		}

		public void MouseWheelEvent(int id, int delta)
		{
			InputManager_MouseWheelEvent(((INativeReference)this).Self, id, delta);
		}

		public void TouchMoveEvent(int Id, int X, int Y)
		{
			InputManager_TouchMoveEvent(((INativeReference)this).Self, Id, X, Y);
		}

		public void TouchPressEvent([MarshalAs(UnmanagedType.I1)]bool pressed, int Id, int X, int Y)
		{
			InputManager_TouchPressEvent(((INativeReference)this).Self, pressed, Id, X, Y);
		}

		public void ResetTouches()
		{
			InputManager_ResetTouches(((INativeReference)this).Self);
		}

		public void GamepadButtonEvent([MarshalAs(UnmanagedType.I1)]bool pressed, int key)
		{
			InputManager_GamepadButtonEvent(((INativeReference)this).Self, pressed, key);
		}

		public void GamepadSensorEvent(int SensorId, float v1, float v2)
		{
			InputManager_GamepadSensorEvent(((INativeReference)this).Self, SensorId, v1, v2);
		}

		public void UpdateGamepadState()
		{
			InputManager_UpdateGamepadState(((INativeReference)this).Self);
		}

		/// <summary>
		/// CheckConnectedDevices uses this for the mouse and keyboard; gamepads are checked per
		/// index with IsGamepadConnected instead.
		/// </summary>
		public bool IsDeviceConnected(InputManager.InputDevice device)
		{
			var __ret = InputManager_IsDeviceConnected(((INativeReference)this).Self, device);
			return __ret;
		}

		public bool IsGamepadConnected(int gamepadIndex)
		{
			var __ret = InputManager_IsGamepadConnected(((INativeReference)this).Self, gamepadIndex);
			return __ret;
		}

		/// <summary>
		/// Native code receives only the delegate's function pointer. Pass a delegate stored
		/// somewhere long-lived, as OnCreate does with the static fields.
		/// </summary>
		public void RegisterDeviceConnectionCallback(InputManager.OnDeviceConnectionChangedFunction callback)
		{
			InputManager_RegisterDeviceConnectionCallback(((INativeReference)this).Self, callback);
		}

		public void UnregisterDeviceConnectionCallback()
		{
			InputManager_UnregisterDeviceConnectionCallback(((INativeReference)this).Self);
		}

		public void RegisterKeyboardVisibilityCallback(InputManager.KeyboardVisibilityCallback showCallback, InputManager.KeyboardVisibilityCallback hideCallback)
		{
			InputManager_RegisterKeyboardVisibilityCallback(((INativeReference)this).Self, showCallback, hideCallback);
		}

		public void UnregisterKeyboardVisibilityCallback()
		{
			InputManager_UnregisterKeyboardVisibilityCallback(((INativeReference)this).Self);
		}

		public void ShowCursor([MarshalAs(UnmanagedType.I1)]bool show)
		{
			InputManager_ShowCursor(((INativeReference)this).Self, show);
		}

		public bool IsCursorVisible()
		{
			var __ret = InputManager_IsCursorVisible(((INativeReference)this).Self);
			return __ret;
		}

		public bool HasTouchCapabilities()
		{
			var __ret = InputManager_HasTouchCapabilities(((INativeReference)this).Self);
			return __ret;
		}

		/// <summary>
		/// Takes and returns a plain int rather than InputDevice, and nothing on this side checks
		/// its range.
		/// </summary>
		public void SetInputDeviceInUse(int device)
		{
			InputManager_SetInputDeviceInUse(((INativeReference)this).Self, device);
		}

		public int InputDeviceInUse()
		{
			var __ret = InputManager_InputDeviceInUse(((INativeReference)this).Self);
			return __ret;
		}

		/// <summary>
		/// Called from OnCreate before any callback is registered.
		/// </summary>
		protected void Initialize_private()
		{
			InputManager_Initialize_private(((INativeReference)this).Self);
		}
		
		/// <summary>
		/// Takes the eight handlers in a fixed order that matches the native signature. OnCreate
		/// passes the static delegate fields.
		/// </summary>
		public void RegisterInputCallbacks(InputManager.OnMouseEvent mouseCallback, InputManager.OnKeyboardEvent keyboardCallback, InputManager.OnGamepadConnectionEvent gamepadConnectionCallback, InputManager.OnGamepadPauseEvent gamepadPauseCallback, InputManager.OnGamepadButtonEvent gamepadButtonCallback, InputManager.OnGamepadCursorEvent gamepadCursorCallback, InputManager.OnGamepadSensorEvent gamepadSensorCallback, InputManager.OnTouchPadEvent touchPadCallback)
		{
			InputManager_RegisterInputCallbacks(((INativeReference)this).Self, mouseCallback, keyboardCallback, gamepadConnectionCallback, gamepadPauseCallback, gamepadButtonCallback, gamepadCursorCallback, gamepadSensorCallback, touchPadCallback);
		}

		public void UnregisterInputCallbacks()
		{
			InputManager_UnregisterInputCallbacks(((INativeReference)this).Self);
		}
		
	}
}
