/*
 * Turns rhythm events into sound, camera, haptic and HUD feedback. OnStart subscribes to the
 * sequencer's OnBeat, which replays the Beat feedback on every beat, and to the gameplay manager's
 * OnBeatActionUpdated, which picks a BeatFeedback from Hit, Swipe or Hold by the finished action's
 * type and its result grade. PerformFeedback fans one BeatFeedback out to every channel it
 * enables: VSS for sound, a lazily built CameraTween, the haptic generator, a lazily built
 * HUDTween, and the ShowHUDBorders event. OnDestroy removes both handlers and kills the two
 * tweens.
 */
using System;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace Game.Gameplay.Components.BeatFeedback
{
  [Component("Game/BeatFeedback")]
  public class BeatFeedbackComponent : Component
  {
    #region Public Properties

    public BeatFeedback Beat { get; set; }
    public BeatButtonFeedback Hit { get; set; }
    public BeatButtonFeedback Swipe { get; set; }
    public BeatButtonFeedback Hold { get; set; }

    /// <summary>
    /// Called only while hudTween is still null; a null result skips HUD feedback and the request
    /// is repeated on the next HUD feedback.
    /// </summary>
    public Func<DisplayObject> HUDRequest;

    /// <summary>
    /// Looked up on every access rather than cached, so OnDestroy unsubscribes from whichever
    /// sequencer is active at that moment.
    /// </summary>
    protected SequencerComponent SequencerComponent
    {
      get
      {
        return World?.EnumerateActiveComponents<SequencerComponent>()?.FirstOrDefault();
      }
    }

    protected GameVssManagerComponent VSS
    {
      get
      {
        return World?.EnumerateActiveComponents<GameVssManagerComponent>()?.FirstOrDefault();
      }
    }

    /// <summary>
    /// Cached in OnStart so OnDestroy removes the handler from the same instance it was added to.
    /// </summary>
    protected GameplayManagerComponent GameplayManager { get; set; }

    protected VFXManagerComponent VFXManager { get; set; }

    public BeatPattern BeatPattern { get; private set; }

    #endregion // Public Properties


    #region Public Events

    public event EventHandler<HUDBordersEventArgs> ShowHUDBorders;

    #endregion // Public Events

    #region Private Variables

    /// <summary>
    /// Both tweens are built on first use and reused by every later feedback, so overlapping
    /// feedbacks share one tween list.
    /// </summary>
    CameraTween cameraTween = null;
    HUDTween hudTween = null;

    #endregion // Private Variables



    #region Methods

    #region Implements Component

    protected override void OnCreate()
    {
      base.OnCreate();
    }

    public override void OnStart()
    {
      base.OnStart();

      GameplayManager = World?.LevelComponents.GetComponent<GameplayManagerComponent>();
      if (GameplayManager != null)
        GameplayManager.OnBeatActionUpdated += OnBeatActionUpdated;

      // Takes the first level child named "VFXManager" and its component; any missing link leaves
      // this null.
      VFXManager = World?.LevelComponents.GetChildrenByName("VFXManager")?.FirstOrDefault()?.GetComponent<VFXManagerComponent>();

      SequencerComponent.OnBeat += OnBeat;
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      if (SequencerComponent != null)
      {
        SequencerComponent.OnBeat -= OnBeat;
      }

      if (GameplayManager != null)
        GameplayManager.OnBeatActionUpdated -= OnBeatActionUpdated;

      if (cameraTween != null)
      {
        cameraTween.Kill();
        cameraTween = null;
      }

      if (hudTween != null)
      {
        hudTween.Kill();
        hudTween = null;
      }
    }

    #endregion // Implements Component

    #endregion // Methods

    #region Behaviors

    /// <summary>
    /// Each channel is checked on its own, so one BeatFeedback can fire sound, camera, haptics, HUD
    /// and borders together, and a channel set to None or an empty sound is skipped.
    /// </summary>
    public void PerformFeedback(BeatFeedback feedback)
    {
      if (!string.IsNullOrEmpty(feedback.Sound))
      {
        PlaySound(feedback);
      }

      if (feedback.CameraFeedback != CameraFeedbackType.None)
      {
        FeedbackOnCamera(feedback);
      }

      if (feedback.DeviceFeedback != DeviceFeedbackType.None)
      {
        FeedbackOnDevice(feedback);
      }

      if (feedback.HUDFeedback != HUDFeedbackType.None)
      {
        FeedbackOnHUD(feedback);
      }

      if (feedback.HUDShowBorders)
      {
        ShowHUDBorders?.Invoke(this, new HUDBordersEventArgs(feedback.HUDBordersImage));
      }
    }

    public void PlaySound(BeatFeedback feedback)
    {
      VSS?.StartAction(feedback.Sound);
    }

    public void FeedbackOnCamera(BeatFeedback feedback)
    {
      // If there is no main camera yet, nothing is built and the next camera feedback tries again.
      if (cameraTween == null && World.MainCamera != null)
      {
        cameraTween = new CameraTween(World.MainCamera);
      }

      // Captures the camera's current local pose as the base that CameraTween restores to and
      // offsets from.
      cameraTween?.StoreProperties();
      cameraTween?.PerformFeedback(
        feedback.CameraFeedback,
        feedback.CameraFeedbackDuration,
        feedback.CameraFeedbackIntensity,
        FeedbackEase.GetEase(feedback.CameraFeedbackEase),
        feedback.CameraFeedbackDurationTo,
        FeedbackEase.GetEase(feedback.CameraFeedbackEaseTo)
     );
    }

    /// <summary>
    /// Picks a haptic generator and an index for it; feedbackType stays -1 for None or any unlisted
    /// value, so no haptic fires. Impact values pass through as cast, notification values are
    /// reduced modulo 3, and selection always uses 0.
    /// </summary>
    public void FeedbackOnDevice(BeatFeedback feedback)
    {
      HapticComponent.FeedbackGenerator generator = HapticComponent.FeedbackGenerator.Impact;
      int feedbackType = -1;

      switch (feedback.DeviceFeedback)
      {
        case DeviceFeedbackType.ImpactLight:
        case DeviceFeedbackType.ImpactMedium:
        case DeviceFeedbackType.ImpactHeavy:
          generator = HapticComponent.FeedbackGenerator.Impact;
          feedbackType = (int)feedback.DeviceFeedback;
          break;

        case DeviceFeedbackType.NotificationSuccess:
        case DeviceFeedbackType.NotificationWarning:
        case DeviceFeedbackType.NotificationError:
          generator = HapticComponent.FeedbackGenerator.Notification;
          feedbackType = (int)feedback.DeviceFeedback % 3;
          break;

        case DeviceFeedbackType.SelectionChanged:
          generator = HapticComponent.FeedbackGenerator.Selection;
          feedbackType = 0;
          break;
      }

      if (feedbackType >= 0)
      {
        GameDll.Haptic?.TriggerFeedback(generator, feedbackType);
      }
    }

    public void FeedbackOnHUD(BeatFeedback feedback)
    {
      if (hudTween == null)
      {
        DisplayObject hudTarget = HUDRequest?.Invoke();
        if (hudTarget != null)
        {
          hudTween = new HUDTween(hudTarget);
        }
      }

      hudTween?.PerformFeedback(
        feedback.HUDFeedback,
        feedback.HUDFeedbackDuration,
        feedback.HUDFeedbackIntensity,
        FeedbackEase.GetEase(feedback.HUDFeedbackEase),
        feedback.HUDFeedbackDurationTo,
        FeedbackEase.GetEase(feedback.HUDFeedbackEaseTo)
        );
    }

    #endregion // Behaviors


    #region Event Handlers

    void OnBeat(object sender, EventArgs e)
    {
      if (Beat != null)
      {
        PerformFeedback(Beat);
      }
    }

    /// <summary>
    /// Feedback fires only once the action is finished; the button set comes from the pattern's
    /// current action type (unknown types fall back to Hit) and the grade picks one entry, with
    /// NONE treated as a miss.
    /// </summary>
    private void OnBeatActionUpdated(object sender, BeatActionGameplayEventArgs e)
    {
      BeatPattern beatPattern = e.BeatActionEvent.Pattern;
      BeatButtonFeedback buttonFeedback = Hit;
      BeatFeedback feedback = null;

      if (e.BeatActionEvent.Action.IsFinished)
      {
        switch (beatPattern.CurrentAction.Type)
        {
          case BeatAction.BeatType.HOLD:
            buttonFeedback = Hold;
            break;
          case BeatAction.BeatType.SWIPE:
            buttonFeedback = Swipe;
            break;
          case BeatAction.BeatType.HIT:
          default:
            buttonFeedback = Hit;
            break;
        }

        switch (e.BeatActionEvent.Result.Type)
        {
          case BeatActionResult.ResultType.NONE:
          case BeatActionResult.ResultType.MISS:
            feedback = buttonFeedback.Miss;
            break;

          case BeatActionResult.ResultType.BAD:
            feedback = buttonFeedback.Bad;
            break;

          case BeatActionResult.ResultType.GOOD:
            feedback = buttonFeedback.Good;
            break;

          case BeatActionResult.ResultType.GREAT:
            feedback = buttonFeedback.Great;
            break;

          case BeatActionResult.ResultType.PERFECT:
            feedback = buttonFeedback.Perfect;
            break;

          default:
            feedback = null;
            break;
        }
      }

      // A null grade entry means no feedback is configured for that result.
      if (feedback != null)
      {
        PerformFeedback(feedback);
      }
    }

    #endregion // Event Handlers
  }
}
