/*
 * Plays short additive offsets on the camera's GameObject, stacking several at once.
 * PerformFeedback snaps the camera back to its stored pose, builds stopped tweens over the X/Y/Z
 * and quaternion-component properties, and hooks Update onto the global Ticker. On each tick
 * Update runs every active tween from the stored pose, measures how far it moved each channel,
 * sums those changes and applies the total on top of the stored pose, so overlapping tweens add up
 * instead of overwriting one another. Kill stops all tweens and detaches from the camera and the
 * ticker.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.Collections.Generic;

namespace Game.Gameplay.Components.BeatFeedback
{
  public class CameraTween
  {
    #region Public Properties

    /// <summary>
    /// Getters return 0 and setters do nothing once Kill has nulled target; each setter rebuilds
    /// the whole vector with one component changed.
    /// </summary>
    protected CameraComponent Camera { get; set; }

    public float X
    {
      get { return target?.LocalPosition.X ?? 0f; }
      set
      {
        if (target != null)
        {
          target.LocalPosition = new Vector3(value, target.LocalPosition.Y, target.LocalPosition.Z);
        }
      }
    }

    public float Y
    {
      get { return target?.LocalPosition.Y ?? 0f; }
      set
      {
        if (target != null)
        {
            target.LocalPosition = new Vector3(target.LocalPosition.X, value, target.LocalPosition.Z);
        }
      }
    }

    public float Z
    {
      get { return target?.LocalPosition.Z ?? 0f; }
      set
      {
        if (target != null)
        {
            target.LocalPosition = new Vector3(target.LocalPosition.X, target.LocalPosition.Y, value);
        }
      }
    }

    /// <summary>
    /// Edits the raw quaternion component, not an angle, and does not renormalize the result.
    /// </summary>
    public float RotationX
    {
      get { return target?.LocalRotation.X ?? 0f; }
      set
      {
        if (target != null)
        {
          target.LocalRotation = new Quaternion
          {
            X = value,
            Y = target.LocalRotation.Y,
            Z = target.LocalRotation.Z,
            W = target.LocalRotation.W,
          };
        }
      }
    }

    public float RotationY
    {
      get { return target?.LocalRotation.Y ?? 0f; }
      set
      {
        if (target != null)
        {
          target.LocalRotation = new Quaternion
          {
            X = target.LocalRotation.X,
            Y = value,
            Z = target.LocalRotation.Z,
            W = target.LocalRotation.W,
          };
        }
      }
    }

    public float RotationZ
    {
      get { return target?.LocalRotation.Z ?? 0f; }
      set
      {
        if (target != null)
        {
          target.LocalRotation = new Quaternion
          {
            X = target.LocalRotation.X,
            Y = target.LocalRotation.Y,
            Z = value,
            W = target.LocalRotation.W,
          };
        }
      }
    }

    public float RotationW
    {
      get { return target?.LocalRotation.W ?? 0f; }
      set
      {
        if (target != null)
        {
          target.LocalRotation = new Quaternion
          {
            X = target.LocalRotation.X,
            Y = target.LocalRotation.Y,
            Z = target.LocalRotation.Z,
            W = value
          };
        }
      }
    }

    #endregion // Public Properties

    #region Private Variables

    /// <summary>
    /// Tweens still playing; finished ones are killed and removed in Update.
    /// </summary>
    private List<Tween> tweens = new List<Tween>();
    private GameObject target;
    /// <summary>
    /// Base pose that every tween offset is measured from and that RestoreProperties writes back.
    /// </summary>
    private Vector3 storedPosition;
    private Quaternion storedRotation;

    #endregion // Private Variables

    #region Methods

    public CameraTween(CameraComponent camera)
    {
      Camera = camera;
      target = camera.GameObject;

      StoreProperties();
    }

    public void StoreProperties()
    {
      storedPosition = target.LocalPosition;
      storedRotation = target.LocalRotation;
    }

    public void RestoreProperties()
    {
      if (target != null)
      {
        target.LocalPosition = storedPosition;
        target.LocalRotation = storedRotation;
      }
    }

    /// <summary>
    /// Offsets are computed from the stored pose: with stored X 1 and intensity 0.5, an X feedback
    /// targets 1.5. With durationTo 0 a single From tween runs; otherwise a To tween over
    /// durationTo is added plus a From tween delayed by durationTo.
    /// </summary>
    public void PerformFeedback(CameraFeedbackType feedbackType, int duration, float intensity, Tween.EaseDelegate ease = null, int durationTo = 0,
      Tween.EaseDelegate easeTo = null)
    {
      RestoreProperties();

      object values = null;

      // Removing before adding keeps exactly one subscription however often this is called.
      Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick -= Update;
      Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick += Update;

      switch (feedbackType)
      {
        case CameraFeedbackType.X:
          values = new { X = X + intensity };
          break;
        case CameraFeedbackType.Y:
          values = new { Y = Y + intensity };
          break;
        case CameraFeedbackType.Z:
          values = new { Z = Z + intensity };
          break;
        case CameraFeedbackType.RotationX:
          values = new { RotationX = RotationX + intensity };
          break;
        case CameraFeedbackType.RotationY:
          values = new { RotationY = RotationY + intensity };
          break;
        case CameraFeedbackType.RotationZ:
          values = new { RotationZ = RotationZ + intensity };
          break;
        case CameraFeedbackType.RotationW:
          values = new { RotationW = RotationW + intensity };
          break;
      }

      // An unlisted type adds no tween; Update then finds the list empty and unsubscribes itself.
      if (values == null)
      {
        return;
      }

      Tween tween;

      if (durationTo == 0)
      {
        tween = Tween.From(this, duration, new TweenProperties { Ease = ease }, values, null);
      }
      else
      {
        Tween back = Tween.To(this, durationTo, new TweenProperties { Ease = easeTo ?? ease }, values, null);
        back.KeepAlive = true;
        back.Stop();
        tweens.Add(back);
        tween = Tween.From(this, duration, new TweenProperties { Ease = ease, Delay = durationTo }, values, null);
      }
      // Tweens are stopped here and advanced only through tween.Update() in this class's Update.
      tween.KeepAlive = true;
      tween.Stop();

      tweens.Add(tween);

      // Applies the first step at once rather than waiting for the next tick.
      Update();
    }

    private void Update(object sender = null, EventArgs e = null)
    {
      if (tweens.Count == 0)
      {
        Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick -= Update;
        return;
      }

      float xDiff = 0;
      float yDiff = 0;
      float zDiff = 0;
      float rotXDiff = 0;
      float rotYDiff = 0;
      float rotZDiff = 0;
      float rotWDiff = 0;

      foreach (Tween tween in tweens)
      {
        // A negative ratio (still in its delay) is skipped; a finished tween is killed and left
        // for removal below.
        if (tween.ProgressRatio < 0 || tween.ProgressRatio >= 1)
        {
          if (tween.ProgressRatio >= 1f)
          {
            tween.Kill();
          }
          continue;
        }

        // Each tween runs from the stored pose so its change is measured alone: if one moves X
        // from 0 to 0.3 and another to -0.1, the summed offset is 0.2.
        RestoreProperties();

        float startPosX = X;
        float startPosY = Y;
        float startPosZ = Z;

        float startRotX = RotationX;
        float startRotY = RotationY;
        float startRotZ = RotationZ;
        float startRotW = RotationW;

        tween.Update();

        xDiff += X - startPosX;
        yDiff += Y - startPosY;
        zDiff += Z - startPosZ;

        rotXDiff += RotationX - startRotX;
        rotYDiff += RotationY - startRotY;
        rotZDiff += RotationZ - startRotZ;
        rotWDiff += RotationW - startRotW;

      }

      RestoreProperties();

      X = X + xDiff;
      Y = Y + yDiff;
      Z = Z + zDiff;

      RotationX = RotationX + rotXDiff;
      RotationY = RotationY + rotYDiff;
      RotationZ = RotationZ + rotZDiff;
      RotationW = RotationW + rotWDiff;

      // Removal happens after the loop because the list cannot change while it is being
      // enumerated.
      tweens.RemoveAll((Tween t) => t.ProgressRatio >= 1.0f);
    }

    public void Kill()
    {
      foreach (var t in tweens)
      {
        t.Kill();
      }
      tweens.Clear();

      Camera = null;

      // With target null, RestoreProperties and the setters do nothing.
      target = null;

      Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick -= Update;
    }


    #endregion // Methods
  }
}
