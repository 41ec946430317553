/*
 * Shows one pooled control for each started beat action and keeps a dictionary of those controls,
 * keyed by action id, in step with gameplay events. Adding it to the stage subscribes it to the
 * gameplay manager, beat feedback, stage touch and ticker events; removing it unsubscribes and
 * resets the pattern and beat state. A control is created when an action starts and goes back to
 * the pool once its action has finished and it leaves the stage. Each tick runs Update, which
 * under a debug switch pulses a background and tweens the stage depth on every beat.
 */
using System.Collections.Generic;
using System.Linq;
using UserInterface.Controls.Menus.Debug;
using Game.Gameplay;
using Game.Gameplay.Components.BeatFeedback;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Extensions;
using Ixtarex.Engine.Math;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Utils;
using UserInterface.GameExtensions;

namespace UserInterface.Controls.Beat
{
	/// <summary>
	/// This is a UI component that displays event controls and manages their sequence.
	/// </summary>
	internal class BeatSequenceControl : DisplayObjectContainer, IFastAccess
	{
		//PUBLIC
		public DisplayObjectContainer BeatActionControlsContainer { get; set; }

		/// <summary>
		/// Falls back to the default time when no sequencer component is found.
		/// </summary>
		public Time CurrentTime => Sequencer?.CurrentTime ?? default;

		/// <summary>
		/// Comes from the most recently started action and stays 0 until an action starts.
		/// </summary>
		public float BeatInterval => LastAction?.BeatLengthTimeMs ?? 0f;

		/// <summary>
		/// Time of the pattern's first action, or the default time when there is no pattern or
		/// action list.
		/// </summary>
		public Time StartTime => (Time?)BeatPattern?.Actions?.ElementAt(0)?.Time ?? default;

		public Sprite Background = new Sprite();
		public ImageSprite BorderImage = new ImageSprite();

		public BeatAction LastAction;
		public BeatPattern BeatPattern;

		/// <summary>
		/// Each lookup passes its backing field by ref to GetComponent.
		/// </summary>
		private GameplayManagerComponent GameplayManager => this.GetComponent(ref gameplayManager);

		private SequencerComponent Sequencer => this.GetComponent(ref sequencer);

		private BeatFeedbackComponent BeatFeedbackComponent => this.GetComponent(ref beatFeedbackComponent);

		private GameplaySettingsComponent GameplaySettings => this.GetComponent(ref gameplaySettings);

		//PRIVATE
		Dictionary<string, BeatActionControl> actionsControls = new Dictionary<string, BeatActionControl>();

		/// <summary>
		/// Holds recycled controls of the three beat control types, handed out by type.
		/// </summary>
		DisplayObjectsPool<BeatActionControl> beatPool = new DisplayObjectsPool<BeatActionControl>();

		/// <summary>
		/// Last frame's fraction through the current beat; Update compares against it to detect a
		/// new beat.
		/// </summary>
		float previousBeatProgress = 0;

		/// <summary>
		/// Incremented on each detected beat and reset to 0 when the control leaves the stage.
		/// </summary>
		int beatCount = 0;

		/// <summary>
		/// Backing field for GameplayManager; CreateBeatActionControl reads it directly, so the
		/// property must have been read first, as AddListeners does.
		/// </summary>
		GameplayManagerComponent gameplayManager;

		SequencerComponent sequencer;

		BeatFeedbackComponent beatFeedbackComponent;

		GameplaySettingsComponent gameplaySettings;

		public BeatSequenceControl()
		{
			AutoAlphaPlugin.Activate();

			// Creates one object of each beat control type in the pool.
			InitPool();

			// Drawn in a 100 by 100 space; OnAddedToStage scales it to cover the viewport.
			Background.Graphics.BeginFill(Color32.White);
			Background.Graphics.DrawRect(0, 0, 100, 100);
			Background.Graphics.DrawRect(2, 2, 100 - 4, 100 - 4);

			// Input is disabled so that touches pass to the stage and the beat controls.
			Background.MouseChildren =
			Background.MouseEnabled = false;
			Background.Visible = false;

			AddChild(Background);

			BorderImage.Visible = false;
			BorderImage.ImageBounds = new Rectangle(0, 0, 1024, 1024);

			BorderImage.MouseChildren =
			BorderImage.MouseEnabled = false;

			AddChild(BorderImage);

			BeatActionControlsContainer = new Sprite();
			BeatActionControlsContainer.Name = "BeatActionControlsContainer";
			AddChild(BeatActionControlsContainer);

			// Listeners are attached only while on stage and detached on removal.
			RemovedFromStage += OnRemovedFromStage;
			AddedToStage += OnAddedToStage;
		}

		/// <summary>
		/// This is called every frame
		/// </summary>
		public virtual void Update()
		{
			if (DebugSwitches.BeatTheBeat)
			{
				Background.Visible = true;
				// For example, a time of 1250 ms with a 500 ms interval gives 250 / 500 = 0.5, and
				// a quintic ease-in gives an alpha of 0.5^5 = 0.03125.
				var beatProgress = CurrentTime.Milliseconds % BeatInterval / BeatInterval;
				Background.Alpha = (float)Quintic.EaseIn(beatProgress, 0, 1, 1);

				// Progress wraps from near 1 back to near 0 (for example 0.98 to 0.02) when a new
				// beat begins.
				if (previousBeatProgress > beatProgress)
				{
					beatCount++;
					OnBeat();
				}

				previousBeatProgress = beatProgress;
			}
			else
			{
				Background.Visible = false;
			}
		}

		public void ClearAllBeats()
		{
			// Iterates over a copy because RemoveBeatActionControl removes entries from the
			// dictionary, and changing a dictionary while enumerating it throws.
			foreach (var action in actionsControls.Values.ToList())
			{
				if (action != null)
				{
					RemoveBeatActionControl(action);
				}
			}
		}

		#region Listeners
		private void InitPool()
		{
			beatPool.CreateObject(typeof(BeatActionPointControl));
			beatPool.CreateObject(typeof(BeatActionHoldControl));
			beatPool.CreateObject(typeof(BeatActionSwipeControl));
		}

		private void OnAddedToStage(object sender, System.EventArgs e)
		{
			AddListeners();

			// The background is rescaled each time it is added to the stage, so it covers the
			// current viewport.
			Background.ScaleTo(LocalViewport, ScaleMode.Cover);
		}

		private void OnRemovedFromStage(object sender, System.EventArgs e)
		{
			RemoveListeners();

			// Cleared so that the next time it is added to the stage it starts without a stale
			// pattern or beat phase.
			LastAction = null;
			BeatPattern = null;
			previousBeatProgress = 0;
			beatCount = 0;
		}

		private void AddListeners()
		{
			// Unsubscribing first keeps repeated calls from attaching the same handlers twice.
			RemoveListeners();

			if (GameplayManager != null)
			{
				GameplayManager.OnBeatActionUpdated += Gameplay_OnBeatActionUpdated;
				GameplayManager.OnGameplayEnded += GameplayManager_OnEndGame;
				GameplayManager.OnClearAllDisplayedBeat += Gameplay_OnClearAllDisplayedBeat;
			}

			if (BeatFeedbackComponent != null)
			{
				BeatFeedbackComponent.ShowHUDBorders += OnShowBorders;
			}

			Stage.TouchBegin += OnStageTouchBegin;

			Ticker.Instance.Tick += OnUpdate;
		}

		private void RemoveListeners()
		{
			Stage.TouchBegin -= OnStageTouchBegin;

			if (GameplayManager != null)
			{
				GameplayManager.OnBeatActionUpdated -= Gameplay_OnBeatActionUpdated;
				GameplayManager.OnClearAllDisplayedBeat -= Gameplay_OnClearAllDisplayedBeat;
				GameplayManager.OnGameplayEnded -= GameplayManager_OnEndGame;
			}

			if (BeatFeedbackComponent != null)
			{
				BeatFeedbackComponent.ShowHUDBorders -= OnShowBorders;
			}

			Ticker.Instance.Tick -= OnUpdate;
		}

		private void OnUpdate(object sender, System.EventArgs e)
		{
			Update();
		}

		private void OnBeat()
		{
			// Pushes the stage back to Z -50 and eases it back to 0 over one beat interval.
			Stage.Z = -50;
			Tween.To(Stage, BeatInterval, new TweenProperties() { Ease = Quintic.EaseOut }, new { Z = 0 });
		}

		private void OnShowBorders(object sender, HUDBordersEventArgs e)
		{
			// A blank image path leaves the border as it was.
			if (string.IsNullOrWhiteSpace(e.ImagePath))
			{
				return;
			}

			BorderImage.Visible = true;
			BorderImage.Alpha = 1.0f;
			BorderImage.ScaleTo(LocalViewport, ScaleMode.Cover);
			BorderImage.Path = e.ImagePath;

			// The border shows at full alpha and fades out over 500 ms.
			Tween.To(BorderImage, 500, new TweenProperties() { Ease = Quintic.EaseOut }, new { Alpha = 0.0f });
		}

		private void OnStageTouchBegin(object sender, TouchEventArgs touchEvent)
		{
			// Touches on a beat control are handled by that control; only touches elsewhere reach
			// the sequencer, sent with no control and a NaN local position.
			if (touchEvent.Target is BeatActionControl)
			{
				return;
			}

			if (Sequencer.SequencerStarted)
			{
				Sequencer?.OnTouchBegin(null, new BeatActionControlEventArgs(null, Vector2.NaN, touchEvent.GlobalPos, false));
			}
		}

		private void Gameplay_OnBeatActionUpdated(object sender, BeatActionGameplayEventArgs e)
		{
			BeatPattern = e.BeatActionEvent.Pattern;

			// When an action finishes, its control is returned to the pool once it leaves the
			// stage. Removing the handler before adding it keeps exactly one subscription.
			if (e.BeatActionEvent.Action.IsFinished)
			{
				var beatControl = GetBeatActionControl(BeatPattern);

				if (beatControl != null)
				{
					beatControl.RemovedFromStage -= OnBeatRemovedFromStage;
					beatControl.RemovedFromStage += OnBeatRemovedFromStage;
				}
			}

			// Records the starting action so that BeatInterval follows it.
			if (e.BeatActionEvent.IsStarting)
			{
				LastAction = BeatPattern.CurrentAction;

				var beatActionControl = CreateBeatActionControl(BeatPattern, e.BeatActionEvent.Action);
			}
		}

		/// <summary>
		/// Returns the control to the pool and removes its entry from the dictionary.
		/// </summary>
		private void OnBeatRemovedFromStage(object sender, System.EventArgs e)
		{
			var target = sender as BeatActionControl;
			target.RemovedFromStage -= OnBeatRemovedFromStage;
			beatPool.FreeObject(target);
			actionsControls.Remove(target.ActionId);
		}

		private void GameplayManager_OnEndGame(object sender, GameplayEndedEventArgs e)
		{
			ClearAllBeats();
		}

		private void Gameplay_OnClearAllDisplayedBeat(object sender, System.EventArgs e)
		{
			ClearAllBeats();
		}

		private BeatActionControl CreateBeatActionControl(BeatPattern beatPattern, BeatAction beatAction)
		{
			var id = beatAction.Id;

			BeatActionControl control = null;

			// The control type follows the pattern's current action rather than the beatAction
			// argument; swipe controls also take the target angle.
			switch (beatPattern.CurrentAction.Type)
			{
				case BeatAction.BeatType.HOLD:
					control = beatPool.GetObject(typeof(BeatActionHoldControl));
					break;

				case BeatAction.BeatType.SWIPE:
					control = beatPool.GetObject(typeof(BeatActionSwipeControl));
					(control as BeatActionSwipeControl).Angle = (beatPattern.CurrentAction as BeatSwipe).TargetAngle;
					break;

				default:
					control = beatPool.GetObject(typeof(BeatActionPointControl));
					break;
			}

			control.BeatPattern = beatPattern;
			control.Sequencer = Sequencer;
			control.ActionId = id;
			control.AnimationBoneNoteId = beatAction.AnimationBone.Id;

			// Index 0 places the new control behind the controls already shown.
			BeatActionControlsContainer.AddChildAt(control, 0);

			SetBeatControlPosition(control, beatAction);

			if (gameplayManager.ShouldShowHint(beatAction))
			{
				control.ShowHint();
			}
			else
			{
				control.HideHint();
			}

			// If a control already exists for this id, it is taken out of the container and
			// replaced in the dictionary.
			if (actionsControls.ContainsKey(control.ActionId))
			{
				BeatActionControlsContainer.RemoveChild(actionsControls[beatAction.Id]);
				actionsControls.Remove(beatAction.Id);
			}

			actionsControls[beatAction.Id] = control;

			return control;
		}

		private BeatActionControl GetBeatActionControl(BeatPattern beatPattern)
		{
			// Looks up the control for the pattern's current action, or returns null if none is
			// recorded.
			string id = beatPattern.CurrentAction.Id;

			if (actionsControls.ContainsKey(id))
			{
				return actionsControls[id];
			}

			return null;
		}

		private void RemoveBeatActionControl(BeatPattern beatPattern)
		{
			string id = beatPattern.CurrentAction.Id;

			if (actionsControls.ContainsKey(id))
			{
				var control = actionsControls[id];
				if (control != null)
				{
					RemoveBeatActionControl(control);
				}
			}
		}

		private void RemoveBeatActionControl(BeatActionControl beatActionControl)
		{
			// Destroys the control and removes its dictionary entry, so it no longer takes part in
			// ClearAllBeats.
			beatActionControl.Destroy();
			actionsControls.Remove(beatActionControl.ActionId);
		}

		private void SetBeatControlPosition(BeatActionControl control, BeatAction action)
		{
			// Positions the control only when the action names a bone and an animator exists;
			// otherwise it keeps its previous position. The bone offset is added to the animator
			// object's world position, then converted to a screen ratio.
			if (!string.IsNullOrEmpty(action.AnimationBone.Id) && Sequencer.CurrentGameplayAnimator != null)
			{
				var worldPosition = Sequencer.CurrentGameplayAnimator.GameObject.WorldPosition + action.AnimationBone.Position;
				var screenPosition = Sequencer.World.MainCamera.WorldToScreenRatio(worldPosition);
				control.SetRelativePosition(screenPosition.X, screenPosition.Y);
			}
		}
		#endregion
	}
}
