/*
 * Hosts a Flash-style display stage as a UI root and ties it to the engine's frame, render and
 * input cycle. CreateRoot builds the stage, and Advance steps it once per frame. OnBeforeRender
 * draws it through a native display context on the render context while holding the update mutex,
 * and OnRender and OnEndRenderLayer execute the resulting display lists. Touch input comes in
 * through the input hook unless ManualInput is set. The nested TouchManager hit-tests each touch,
 * tracks it by id and sends touch and focus events to display objects. When the render thread is
 * enabled, those events are queued and dispatched at the start of Advance. Reference resolution,
 * scale mode and view offset all feed UpdateScale, which also runs when the stage is resized.
 */
using Ixtarex.Aspects;
using Ixtarex.Collections.Concurrent;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.NativeMessage;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Sequences.Tasks;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Util.AsyncPatcher;
using HarbourSWF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;


namespace Ixtarex.Engine
{
	[KeepInHeadlessMode(false)]
	[Component("UI/SWF Component", false)]
	public class SWFComponent : UIRootComponent, ILoadingScreenProvider
	{
		public static int GlyphTextureSize { get; set; } = 2048;
		public static int BitmapTextureSize { get; set; } = 2048;

		protected UI.Flash.Display.Stage stage;

		/// <summary>
		/// Chooses how UpdateScale fits the reference resolution to the viewport. NoScale keeps
		/// 1:1. ShowAll uses the smaller axis ratio so the whole reference area is visible.
		/// NoBorder uses the larger ratio so the viewport is filled and the overflow is cropped.
		/// </summary>
		public enum ScaleModes
		{
			NoScale,
			ShowAll,
			NoBorder
		}

		/// <summary>
		/// Tracks each active touch by id, hit-tests it against the stage and dispatches BEGIN,
		/// MOVE, END, TAP, HOLD, OVER and OUT events. It also moves keyboard-style focus to
		/// whatever the primary touch is on.
		/// </summary>
		public class TouchManager
		{
			/// <summary>
			/// Delays are in milliseconds and distances in screen pixels. The squared values are
			/// computed once when the type initializes, so a later assignment to TAP_MAX_DISTANCE
			/// or HOLD_MAX_DISTANCE leaves the squared thresholds unchanged.
			/// </summary>
			public static int TAP_DELAY = 500;
			public static int HOLD_DELAY = 750;
			public static int TAP_MAX_DISTANCE = 20;
			public static int HOLD_MAX_DISTANCE = 20;
			public static int TAP_MAX_DISTANCE_SQ = (TAP_MAX_DISTANCE * TAP_MAX_DISTANCE);
			public static int HOLD_MAX_DISTANCE_SQ = (HOLD_MAX_DISTANCE * HOLD_MAX_DISTANCE);

			/// <summary>
			/// An entry is added on Touchpad_Began and removed when that touch's Touchpad_Ended is
			/// dispatched, so a reused id later gets a fresh Controller.
			/// </summary>
			private Dictionary<ulong, Controller> activeControllers = new Dictionary<ulong, Controller>();

			private class Controller
			{
				public bool consumeInput;
				public bool primary;
				public ulong touchId;
				public DateTime lastEventTime;
				/// <summary>
				/// Restarts only on the first event or once the touch has strayed beyond the hold
				/// radius, so small jitter does not restart the hold timer.
				/// </summary>
				public DateTime lastMoveEventTime;
				public Vector2 beginScreenPos;
				public Vector2 beginStagePos;
				public Vector2 beginLocalPos;
				/// <summary>
				/// Largest squared screen distance from beginScreenPos seen so far for this touch.
				/// It never decreases, and it decides whether a release counts as a tap.
				/// </summary>
				public float maxDistanceSq;
				public InteractiveObject topMost;
			}

			/// <summary>
			/// The primary touch is the first one to begin while no other touch is active. With
			/// MultiTouch off, every other id is ignored while it is held.
			/// </summary>
			private ulong primaryTouchId;
			private bool hasPrimaryTouch;
			/// <summary>
			/// Focus is held weakly, so focusing an object does not keep it alive. Focus returns
			/// null once the target has been collected.
			/// </summary>
			private WeakReference<InteractiveObject> focus =
				new WeakReference<InteractiveObject>(null);

			public InteractiveObject Focus
			{
				get
				{
					InteractiveObject ret = null;
					focus.TryGetTarget(out ret);
					return ret;
				}
				private set
				{
					focus.SetTarget(value);
				}
			}

			public event EventHandler FocusChanged;

			private SWFComponent component;

			/// <summary>
			/// Filled by ProcessInput in Deferred mode and drained by ProcessDeferredInputs, which
			/// Advance calls first.
			/// </summary>
			private List<DeferredInput> deferredInputs = new List<DeferredInput>();

			private class DeferredInput
			{
				public TouchPadEvent touchEvent;
				public Controller activeController;
				public InteractiveObject topMost;
				public InteractiveObject oldTopMost;
			}
			private InputMode inputMode { get; set; }
			enum InputMode : int
			{
				Immediate = 0,
				Deferred
			};
			public TouchManager(SWFComponent parent)
			{
				component = parent;

				// With a separate render thread, dispatch is postponed to the update thread's
				// Advance instead of running inside the input callback.
				inputMode = GameApplication.RenderThreadEnabled ? InputMode.Deferred : InputMode.Immediate;
			}

			/// <summary>
			/// Only touchpad began, moved and ended events are handled. Any other input returns
			/// false, so it is not consumed.
			/// </summary>
			public bool ProcessInput(InputEvent inputEvent)
			{
				if (inputEvent.type == InputManager.InputEventType.Touchpad_Began ||
					inputEvent.type == InputManager.InputEventType.Touchpad_Moved ||
					inputEvent.type == InputManager.InputEventType.Touchpad_Ended)
				{
					TouchPadEvent touchEvent = (TouchPadEvent)inputEvent;
					return ProcessInput(touchEvent);
				}
				return false;
			}

			/// <summary>
			/// Runs ProcessTouch before removing the controller on Touchpad_Ended, so the END and
			/// TAP events still see its state.
			/// </summary>
			void DispatchInput(TouchPadEvent touchEvent, Controller activeController, InteractiveObject topMost, InteractiveObject oldTopMost)
			{
				ProcessTouch(topMost, activeController, touchEvent);

				if (touchEvent.type == InputManager.InputEventType.Touchpad_Moved &&
					topMost != oldTopMost)
				{
					if (oldTopMost != null)
					{
						// The matrix and its inverse cancel, so the OUT event's local position is
						// the old target's own X,Y rather than the touch point.
						Matrix oldGlobalMatrix = oldTopMost.GetAbsoluteMatrix();
						Vector2 pos = new Vector2(oldTopMost.X, oldTopMost.Y);
						Vector2 globalPosition = (oldGlobalMatrix * pos);
						Vector2 localPosition = oldGlobalMatrix.Inverse() * globalPosition;
						Vector2 stagePos = component.Stage.GlobalToLocal(globalPosition);

						TouchEventArgs e = new TouchEventArgs(TouchEventArgs.TouchType.OUT, true, true, (int)touchEvent.touchId, activeController.primary, localPosition, stagePos);
						oldTopMost.DispatchTouchOut(e);
					}

					if (topMost != null)
					{
						Vector2 globalPosition = new Vector2(touchEvent.pointX, touchEvent.pointY);
						Matrix newGlobalMatrix = topMost.GetAbsoluteMatrix();
						Vector2 localPosition = newGlobalMatrix.Inverse() * globalPosition;
						Vector2 stagePos = component.Stage.GlobalToLocal(globalPosition);

						TouchEventArgs e = new TouchEventArgs(TouchEventArgs.TouchType.OVER, true, true, (int)touchEvent.touchId, activeController.primary, localPosition, stagePos);
						topMost.DispatchTouchOver(e);
					}
				}

				if (touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
				{
					activeControllers.Remove(touchEvent.touchId);

					if (hasPrimaryTouch && touchEvent.touchId == primaryTouchId)
					{
						hasPrimaryTouch = false;
					}
				}

			}

			/// <summary>
			/// Replays queued touches in arrival order, then clears the queue.
			/// </summary>
			public void ProcessDeferredInputs()
			{
				foreach (DeferredInput deferredInput in deferredInputs)
				{
					DispatchInput(deferredInput.touchEvent, deferredInput.activeController, deferredInput.topMost, deferredInput.oldTopMost);
				}
				deferredInputs.Clear();
			}
			/// <summary>
			/// Returns whether the touch is consumed. That decision is fixed when the touch begins,
			/// and it is returned even before a deferred dispatch has happened.
			/// </summary>
			public bool ProcessInput(TouchPadEvent touchEvent)
			{
				InteractiveObject finalTarget = null;

				if (component.Stage == null)
				{
					return false;
				}

				if (!component.MultiTouch && hasPrimaryTouch && touchEvent.touchId != primaryTouchId)
				{
					return false;
				}

				Line3 ray = new Line3();
				// The ray runs from the viewport centre at depth -CameraDistance to the touch
				// point on the z=0 plane. For example, an 800x600 viewport with camera distance
				// 500 starts the ray at (400, 300, -500).
				ray.Start = new Vector3(component.Stage.GlobalViewport.Width / 2, component.Stage.GlobalViewport.Height / 2, -component.CameraDistance);
				ray.End = new Vector3(touchEvent.pointX, touchEvent.pointY, 0);

				DisplayObject clickObject = component.Stage.GetTopMost(UI.Flash.Geom.Matrix.Identity, ray, SelectionFlags.None);
				finalTarget = clickObject as InteractiveObject;

				// A non-interactive hit falls back to its parent container.
				if (finalTarget == null && clickObject != null && clickObject.Parent != null)
				{
					finalTarget = clickObject.Parent;
				}

				Controller activeController = null;
				activeControllers.TryGetValue(touchEvent.touchId, out activeController);

				InteractiveObject oldTopMost = null;
				if (activeController != null)
				{
					oldTopMost = activeController.topMost;
				}

				// Controllers are created only on Began, so a Moved or Ended event for an unknown
				// id returns false and is not dispatched. A touch counts as primary only if no
				// other touch was active when it began.
				if (activeController == null && touchEvent.type == InputManager.InputEventType.Touchpad_Began)
				{
					activeController = new Controller();
					activeController.consumeInput = finalTarget != null && finalTarget.CanHandleTouchEvents();
					activeController.primary = activeControllers.Count == 0;
					activeController.touchId = touchEvent.touchId;

					activeControllers.Add(touchEvent.touchId, activeController);

					if (activeController.primary && !hasPrimaryTouch)
					{
						hasPrimaryTouch = true;
						primaryTouchId = touchEvent.touchId;
					}
				}

				// Empty hits go to the stage. This happens after consumeInput was computed, so
				// such touches are dispatched but not consumed.
				if (finalTarget == null)
				{
					finalTarget = component.Stage;
				}

				if (activeController == null)
				{
					return false;
				}
				else
				{
					if(inputMode == InputMode.Immediate)
					{
						DispatchInput(touchEvent, activeController, finalTarget, oldTopMost);
					}
					else
					{
						DeferredInput deferredInput = new DeferredInput();
						deferredInput.touchEvent = touchEvent;
						deferredInput.activeController = activeController;
						deferredInput.topMost = finalTarget;
						deferredInput.oldTopMost = oldTopMost;
						deferredInputs.Add(deferredInput);
					}
					return activeController.consumeInput;
				}
			}

			/// <summary>
			/// Sends HOLD with the begin positions for each touch that has a target and whose hold
			/// timer is at least HOLD_DELAY old. A touch with no dispatched event yet still has a
			/// null target, so it is skipped.
			/// </summary>
			public void ProcessUpdates()
			{
				foreach (var controller in activeControllers.Values)
				{
					TimeSpan holdSpan = DateTime.Now.Subtract(controller.lastMoveEventTime);
					if (holdSpan.TotalMilliseconds >= HOLD_DELAY && controller.topMost != null)
					{
						TouchEventArgs e = new TouchEventArgs(TouchEventArgs.TouchType.HOLD, true, true, (int)controller.touchId, controller.primary, controller.beginLocalPos, controller.beginStagePos);
						controller.topMost.DispatchTouchHold(e);

						// With the defaults this is 100 * 400 = 40000. That exceeds the tap
						// threshold, so the release will not tap. It also exceeds the hold radius,
						// so the next touch event restarts the hold timer. Until that event
						// arrives, HOLD repeats on every call.
						controller.maxDistanceSq = 100 * HOLD_MAX_DISTANCE_SQ;
					}
				}
			}

			/// <summary>
			/// Drops all tracked touches without sending END events, clears the primary touch and
			/// focus. It is called when the application regains focus.
			/// </summary>
			public void Reset()
			{
				activeControllers.Clear();

				primaryTouchId = 0;
				hasPrimaryTouch = false;

				SetFocus(null);
			}

			/// <summary>
			/// Converts the screen point to stage coordinates and to the target's local coordinates
			/// through the inverse of its absolute matrix.
			/// </summary>
			void ProcessTouch(InteractiveObject topMost, Controller controller, TouchPadEvent touchEvent)
			{
				Vector2 globalPosition = new Vector2(touchEvent.pointX, touchEvent.pointY);
				Vector2 stagePos = component.Stage.GlobalToLocal(globalPosition);

				Matrix m = topMost.GetAbsoluteMatrix();
				Vector2 localPosition = m.Inverse() * globalPosition;

				if (touchEvent.type == InputManager.InputEventType.Touchpad_Began)
				{
					TouchEventArgs e = new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, (int)touchEvent.touchId, controller.primary, localPosition, stagePos);
					topMost.DispatchBeginTouch(e);

					controller.beginScreenPos = globalPosition;
					controller.beginStagePos = stagePos;
					controller.beginLocalPos = localPosition;
				}
				else if (touchEvent.type == InputManager.InputEventType.Touchpad_Moved)
				{
					TouchEventArgs e = new TouchEventArgs(TouchEventArgs.TouchType.MOVE, true, true, (int)touchEvent.touchId, controller.primary, localPosition, stagePos);
					topMost.DispatchTouchMove(e);

					// For example, beginning at (100,100) and moving to (110,115) gives 100 + 225
					// = 325. That is under the default 400, so the touch is still tap-eligible.
					controller.maxDistanceSq = System.Math.Max(globalPosition.DistanceSq(controller.beginScreenPos), controller.maxDistanceSq);
				}
				else if (touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
				{
					// Measured from this touch's previous event, not from its beginning. A tap
					// therefore needs the release within TAP_DELAY of the last event, with the
					// touch never having strayed past TAP_MAX_DISTANCE.
					TimeSpan tapSpan = DateTime.Now.Subtract(controller.lastEventTime);

					if (tapSpan.TotalMilliseconds < TAP_DELAY && controller.maxDistanceSq < TAP_MAX_DISTANCE_SQ)
					{
						TouchEventArgs e = new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, (int)touchEvent.touchId, controller.primary, localPosition, stagePos);
						topMost.DispatchTouchTap(e);
					}

					TouchEventArgs endEvent = new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, (int)touchEvent.touchId, controller.primary, localPosition, stagePos);
					topMost.DispatchTouchEnd(endEvent);
				}

				// Focus follows the primary touch's target on every event, moves included.
				if (controller.primary)
				{
					SetFocus(topMost);
				}

				if (controller.maxDistanceSq > HOLD_MAX_DISTANCE_SQ || controller.lastMoveEventTime == DateTime.MinValue)
				{
					controller.lastMoveEventTime = DateTime.Now;
				}
				controller.lastEventTime = DateTime.Now;

				// Remembered so the next event can compare targets and send OUT and OVER.
				controller.topMost = topMost;
			}

			public void ResetFocus()
			{
				SetFocus(null);
			}

			/// <summary>
			/// Does nothing when the target is unchanged. Otherwise it sends focus-out to the old
			/// object, then focus-in to the new one, stores it, and raises FocusChanged.
			/// </summary>
			void SetFocus(InteractiveObject next)
			{
				if (next != Focus)
				{
					if (Focus != null)
					{
						Focus.DispatchFocusOut(new FocusEventArgs(true, false));
					}

					if (next != null)
					{
						next.DispatchFocusIn(new FocusEventArgs(true, false));
					}

					Focus = next;

					FocusChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		public bool MultiTouch { get; set; } = true;

		[Obsolete]
		public bool MultiThreadedRender { get; set; } = true;

		/// <summary>
		/// Looked up through the world on each access, not cached.
		/// </summary>
		private MenuManager MenuManager
		{
			get
			{
				return World.GetApplicationSystem<MenuManager>();
			}
		}

		public TouchManager Input
		{
			get
			{
				return touchManager;
			}
		}

		/// <summary>
		/// Defaults to an 800x600 reference resolution with NoScale.
		/// </summary>
		Vector2 referenceResolution = new Vector2(800, 600);
		ScaleModes scaleMode = ScaleModes.NoScale;

		/// <summary>
		/// Filled by stage.Display with the objects that need a render callback, then replayed
		/// after SWFFile.PreRender.
		/// </summary>
		private List<UI.Flash.Display.DisplayCallback> displayCallbackList = new List<UI.Flash.Display.DisplayCallback>();

		private InputManager.InputHook inputHook = null;
		private TouchManager touchManager;
		/// <summary>
		/// Native display context created in the constructor and released in OnDestroy.
		/// </summary>
		private IntPtr displayContext = IntPtr.Zero;

		/// <summary>
		/// Gets the <see cref="Component"/> camera distance.
		/// </summary>
		public float CameraDistance { get { return SWFFile.GetCameraDistance(); } }
		public UI.Flash.Display.Stage Stage
		{
			get
			{
				return stage;
			}
		}

		[Browsable(false), TemplateIgnore]
		public bool VisibleInAllViews { get; set; }
		public bool ManualInput { get; set; }

		/// <summary>
		/// The AppFocusGained subscription and the display context are both undone in OnDestroy.
		/// </summary>
		public SWFComponent()
		{
			touchManager = new TouchManager(this);

			UpdateOnPause = true;

			GameApplication.Instance.AppFocusGained += AppFocusGainedHandler;

			displayContext = FlashEngine.Instance.CreateDisplayContext();
		}

		/// <summary>
		/// Without ManualInput, touches are pulled from the input manager. With ManualInput, the
		/// owner must feed Input.ProcessInput.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			if(!ManualInput)
			{
				inputHook = new InputManager.InputHook(touchManager.ProcessInput, 50, World);
			}

			var localization = World.GetLocalization();
			if(localization != null)
			{
				localization.LanguageChanged += Localization_LanguageChanged;

				localization.PostLanguageChanged += Localization_PostLanguageChanged;
			}
		}

		/// <summary>
		/// Disposes the input hook and removes the localization handlers added in OnStart.
		/// </summary>
		public override void OnStop()
		{
			base.OnStop();

			inputHook?.Dispose();
			inputHook = null;

			var localization = World.GetLocalization();
			if(localization != null)
			{
				localization.LanguageChanged -= Localization_LanguageChanged;

				localization.PostLanguageChanged -= Localization_PostLanguageChanged;
			}
		}

		protected override void OnDestroy()
		{
			FlashEngine.Instance.ReleaseDisplayContext(displayContext);
			base.OnDestroy();

			GameApplication.Instance.AppFocusGained -= AppFocusGainedHandler;
		}

		/// <summary>
		/// Subscribes to StageResized before sizing the stage to the screen render target, so
		/// resizes reach UpdateScale.
		/// </summary>
		protected internal override void CreateRoot()
		{
			stage = new UI.Flash.Display.Stage(this);
			stage.StageResized += Stage_StageResized;

			Stage.Resize(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);

			base.CreateRoot();
		}

		private void Stage_StageResized(object sender, EventArgs e)
		{
			UpdateScale();
		}

		internal override void DestroyRoot()
		{
			base.DestroyRoot();

			if (stage != null)
			{
				stage.StageResized -= Stage_StageResized;

				stage.Dispose();
				stage = null;
			}
		}

		/// <summary>
		/// Order matters: queued touches dispatch first, then the stage advances, then holds are
		/// checked against the updated stage.
		/// </summary>
		protected override void Advance()
		{
			// this should be first, to avoid situations where this function is called after 
			// the rendering process of the current frame has started
			touchManager.ProcessDeferredInputs();

			base.Advance();

			// The stage advances while the world runs or UpdateOnLoad is set, but never while play
			// mode is PlayingPaused.
			bool update = (World.IsRunning || UpdateOnLoad) && World.PlayMode != PlayMode.PlayingPaused;

			Time deltaTime = World.DeltaTime;

			// The frame's delta in milliseconds is passed by reference to the stage's advance.
			TimeSpan spanDt = TimeSpan.FromMilliseconds(deltaTime.Milliseconds);
			if (stage != null)
			{
				if (update)
				{
					stage.DoAdvance(ref spanDt);
				}
			}

			// Process touch/input after a Advance, so that all objects under the touch position
			// are going to be hold/update in the stage.
			touchManager.ProcessUpdates();
		}

		/// <summary>
		/// The stage is resized on the calling thread. Drawing then runs synchronously (Send) on
		/// the render context under UpdateMutex, which is released in the finally block even if
		/// drawing throws.
		/// </summary>
		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			if (VisibleInAllViews || renderInfo.MenuVisible)
			{
				stage?.Resize(renderInfo.Width, renderInfo.Height);
			}
			
			GameApplication.Instance.RenderContext.Run(delegate
			{
				SemaphoreSlim mutex = GameApplication.Instance.UpdateMutex;
				mutex?.WaitAndWork(WaitAndWorkOptions.ExecuteNativeTasks);
				
				try
				{
					if (VisibleInAllViews || renderInfo.MenuVisible)
					{
						if (stage != null)
						{
							FlashEngine.Instance.SetDisplayContext(displayContext);

							// Cleared each frame so only this frame's Display pass adds callbacks.
							displayCallbackList.Clear();

							if (stage != null)
							{
								DisplayParams displayParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, UI.Flash.Display.BlendMode.Normal, false, displayCallbackList, DisplayMode.Normal);
								stage.Display(displayParams);
							}

							FlashEngine.Instance.ProcessDirtyBitmapData();
							SWFFile.BeginRender();
							SWFFile.PreRender(stage);

							for (int i = 0; i < displayCallbackList.Count; ++i)
							{
								DisplayCallback displayCallback = displayCallbackList[i];
								displayCallback.displayParams.displayCallbackList = null;
								displayCallback.displayObject.DisplayRender(displayCallback.displayParams);
							}

							SWFFile.EndRender();

							// Unbinds the context after the frame is recorded.
							FlashEngine.Instance.SetDisplayContext(IntPtr.Zero);
						}
					}
				}
				finally
				{
					mutex?.Release();
				}
				
			}, SynchronizationContextRunOption.Send);
		}

		/// <summary>
		/// Executes the target display lists recorded for this component's context in
		/// OnBeforeRender.
		/// </summary>
		public override void OnRender(RenderInfo renderInfo)
		{
			FlashEngine.Instance.ExecuteTargetDisplayLists(displayContext);
		}

		/// <summary>
		/// Executes the remaining display lists for the same context when the render layer ends.
		/// </summary>
		internal override void OnEndRenderLayer(RenderInfo renderInfo)
		{
			FlashEngine.Instance.ExecuteDisplayLists(displayContext);
		}

		private void AppFocusGainedHandler()
		{
			touchManager.Reset();
		}

		/// <summary>
		/// Skipped when the stage is missing or either reference axis is not positive. For example,
		/// a 1600x900 viewport with an 800x600 reference gives xScale 2 and yScale 1.5. ShowAll
		/// uses scale 1.5 and translation (200, 0). NoBorder uses scale 2 and translation (0,
		/// -150). NoScale keeps scale 1 and zero translation. ViewOffset is added in every mode.
		/// </summary>
		private void UpdateScale()
		{
			if (referenceResolution.X > 0 && referenceResolution.Y > 0)
			{
				if (stage != null)
				{
					float xScale = stage.GlobalViewport.Width / referenceResolution.X;
					float yScale = stage.GlobalViewport.Height / referenceResolution.Y;
					float scale = 1;
					Vector3 translation = new Vector3();

					switch (scaleMode)
					{
						case ScaleModes.NoScale:
							stage.Scale = new Vector3(1, 1, 1);
							break;
						case ScaleModes.ShowAll:
							scale = System.Math.Min(xScale, yScale);
							translation = new Vector3(
								stage.GlobalViewport.Width / 2 - referenceResolution.X * scale / 2,
								stage.GlobalViewport.Height / 2 - referenceResolution.Y * scale / 2,
								0);
							break;
						case ScaleModes.NoBorder:
							scale = System.Math.Max(xScale, yScale);
							translation = new Vector3(
								stage.GlobalViewport.Width / 2 - referenceResolution.X * scale / 2,
								stage.GlobalViewport.Height / 2 - referenceResolution.Y * scale / 2,
								0);
							break;
					}

					stage.Scale = new Vector3(scale, scale, 1.0f);
					stage.Translation = translation + viewOffset;
				}
			}
		}

#region Font
		public static float GlobalFontScale { get; set; } = 1.0f;
		/// <summary>
		/// Backed by the static GlobalFontScale, so setting it on one component changes the value
		/// every component reports.
		/// </summary>
		public float FontScale
		{
			get
			{
				return GlobalFontScale;
			}
			set
			{
				FlashEngine.Instance.SetFontScale(value);
				GlobalFontScale = value;
			}
		}
		public float FontMaxScale
		{
			get
			{
				return FlashEngine.Instance.GetFontMaxScale();
			}
			set
			{
				FlashEngine.Instance.SetFontMaxScale(value);
			}
		}
		public Vector2 GlyphTextureCacheSize
		{
			get
			{
				return FlashEngine.Instance.GetGlyphTextureCacheSize();
			}
			set
			{
				FlashEngine.Instance.SetGlyphTextureCacheSize(value);
			}
		}
		public Vector2 BitmapTextureCacheSize
		{
			get
			{
				return FlashEngine.Instance.GetBitmapTextureCacheSize();
			}
			set
			{
				FlashEngine.Instance.SetBitmapTextureCacheSize(value);
			}
		}

		/// <summary>
		/// Fonts are cleared before the language switches, and text is reformatted after it.
		/// </summary>
		private void Localization_LanguageChanged(Culture? from, Culture to)
		{
			MenuManager.ClearFonts();
		}

		private void Localization_PostLanguageChanged(Culture? from, Culture to)
		{
			var textFields = Stage.EnumerateAllChildren<Textfield>();
			foreach (var tf in textFields)
			{
				// We need to call "FormatText" here, otherwise all text in loading screens will be rendered with an empty font
				tf.FormatText();
			}
		}
#endregion

		/// <summary>
		/// Each of these setters reapplies the stage scale and translation at once.
		/// </summary>
		public Vector2 ReferenceResolution
		{
			get
			{
				return referenceResolution;
			}
			set
			{
				referenceResolution = value;
				UpdateScale();
			}
		}
		public ScaleModes ScaleMode
		{
			get
			{
				return scaleMode;
			}
			set
			{
				scaleMode = value;
				UpdateScale();
			}
		}

		Vector3 viewOffset = new Vector3(0, 0, 0);

		[TemplateIgnore]
		public Vector3 ViewOffset
		{
			get
			{
				return viewOffset;
			}
			set
			{
				viewOffset = value;
				UpdateScale();
			}
		}

		/// <summary>
		/// This component is its own SWF component.
		/// </summary>
		protected override SWFComponent FindSWFComponent()
		{
			return this;
		}
	}
}
