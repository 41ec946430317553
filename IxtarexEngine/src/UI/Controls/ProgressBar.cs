using System;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>
	/// A configurable progress bar that displays progress using 3 sprites:
	/// 1) One for when the bar is at 0% progress
	/// 2) One for when the bar renders progress as it's moving from one progress to another
	/// 3) One for when the bar is filled at 100%
	/// </summary>
	public class ProgressBar : Control, IValueProvider<float>, IFastAccess
	{
		/// <summary>
		/// The Orientation of the progress bar meter being filled.
		/// </summary>
		public enum Orientation
		{
			/// <summary>
			/// Horizontal orientation: different directions of filling can be handled via ScaleX.
			/// </summary>
			Horizontal,

			/// <summary>
			/// Vertical orientation: different directions of filling can be handled via ScaleY.
			/// </summary>
			Vertical
		}

		public static Func<DisplayObject> EditorBackgroundSprite { get; set; } = DefaultEditorBackgroundSprite;
		public static Func<DisplayObject> EditorBarSprite { get; set; } = DefaultEditorBarSprite;

		private static DisplayObject DefaultEditorBackgroundSprite()
		{
			var r = new RectangleSprite()
			{
				RoundedCornersEllipseWidth = 20,
				RoundedCornersEllipseHeight = 20,
				Width = 260,
				Height = 50,
				FillColor = Color32.DarkGray
			};
			r.SetTemplateOverride("RoundedCornersEllipseWidth");
			r.SetTemplateOverride("RoundedCornersEllipseHeight");
			r.SetTemplateOverride("Size");
			r.SetTemplateOverride("FillColor");
			return r;
		}

		private static DisplayObject DefaultEditorBarSprite()
		{
			var r = new RectangleSprite()
			{
				RoundedCornersEllipseWidth = 20,
				RoundedCornersEllipseHeight = 20,
				Width = 260,
				Height = 50,
				FillColor = Color32.Green
			};
			r.SetTemplateOverride("RoundedCornersEllipseWidth");
			r.SetTemplateOverride("RoundedCornersEllipseHeight");
			r.SetTemplateOverride("Size");
			r.SetTemplateOverride("FillColor");
			return r;
		}

		protected override object ControlValue
		{
			get
			{
				return Value;
			}

			set
			{
				Value = (float)value;
			}
		}

		private Orientation orientation = Orientation.Horizontal;

		/// <summary>
		/// Gets or sets the Orientation of the progress bar meter being filled.
		/// </summary>
		/// <value>The Orientation of the progress bar meter being filled.</value>
		[Category("Configuration")]
		public Orientation FillOrientation
		{
			get
			{
				return orientation;
			}
			set
			{
				orientation = value;
			}
		}

		private DisplayObject barSprite;
		private DisplayObject barDeltaSprite;

		/// <summary>
		/// Creates a new ProgressBar with sprites already.
		/// </summary>
		/// <param name="backgroundSprite">The sprite for the background.</param>
		/// <param name="barSprite">The sprite for the fill bar.</param>
		/// <param name="barDeltaSprite">The sprite for the animation of the fill bar.</param>
		public ProgressBar(DisplayObject backgroundSprite = null, DisplayObject barSprite = null, DisplayObject barDeltaSprite = null) : this()
		{
			SetSprites(backgroundSprite, barSprite, barDeltaSprite);
			Update();
		}

		/// <summary>
		/// NaN means no full bar length has been measured yet; Update does nothing until
		/// EvaluateOrientation sets it.
		/// </summary>
		private float barFullSize = float.NaN;

		public ProgressBar()
		{
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		/// <summary>
		/// Evaluates the Orientation of the bar sprite.
		/// </summary>
		public void EvaluateOrientation()
		{
			if (barSprite == null)
			{
				return;
			}
			// Calculate orientation and full size based on manually placed fill bar sprite.
			if (barSprite.LocalBounds.IsValid)
			{
				// The longer side of the fill sprite, as placed, decides the direction. A square
				// sprite counts as vertical.
				orientation = barSprite.Width > barSprite.Height ? Orientation.Horizontal : Orientation.Vertical;
				barFullSize = System.Math.Max(barSprite.Width, barSprite.Height);
			}
		}

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// The handler detaches itself and is reattached on removal, so re-adding to the stage
			// re-measures only if the size is still unknown.
			AddedToStage -= OnAddedToStage;

			if (float.IsNaN(barFullSize))
			{
				EvaluateOrientation();
			}

			// Resumes a fill animation that was interrupted by removal from the stage.
			if (displayedProgress != progress)
			{
				Ticker.Instance.Tick -= OnUpdateDisplayedValue;
				Ticker.Instance.Tick += OnUpdateDisplayedValue;
			}
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			AddedToStage += OnAddedToStage;

			// Stops any running fill animation so the ticker does not keep driving a bar that is
			// off stage.
			Ticker.Instance.Tick -= OnUpdateDisplayedValue;
		}

		/// <summary>
		/// Sizes and places the bar and delta sprites according to the displayed progress.
		/// </summary>
		/// <param name="endAnim">If set to <c>true</c> end animating.</param>
		private void Update(bool endAnim = false)
		{
			if (float.IsNaN(barFullSize))
			{
				return;
			}

			// Only the drawn size is clamped to 0..1; progress itself can lie outside that range.
			float displayPercent = System.Math.Min(System.Math.Max(displayedProgress, 0f), 1f);
			float barSpriteSize = barFullSize * displayPercent;

			DisplayObject bar = barSprite;
			DisplayObject delta = barDeltaSprite;
			if (bar != null)
			{
				bar.Visible = displayPercent > 0;
				if (bar.Visible)
				{
					if (orientation == Orientation.Horizontal)
					{
						bar.Width = barSpriteSize;
					}
					else
					{
						// A vertical bar grows upwards: its bottom edge stays fixed while the
						// height changes.
						float y = bar.Y + bar.Height;
						bar.Height = barSpriteSize;
						bar.Y = y - barSpriteSize;
					}
				}
			}
			if (delta != null)
			{
				// The delta sprite covers the gap between the animation start and the current
				// displayed value. For a rise from 0.2 to 0.5 halfway through, it spans 0.15 of
				// the full size and ends at the bar's tip.
				float deltaPercent = displayedProgress - previousDisplayedProgress;
				delta.Visible = deltaPercent != 0 && !endAnim && bar != null;
				if (delta.Visible)
				{
					if (orientation == Orientation.Horizontal)
					{
						delta.Width = barFullSize * System.Math.Abs(deltaPercent);
						if (deltaPercent > 0)
						{
							delta.X = bar.X + bar.Width - delta.Width;
						}
						else if (deltaPercent < 0)
						{
							delta.X = bar.X + bar.Width;
						}
					}
					else
					{
						delta.Height = barFullSize * System.Math.Abs(deltaPercent);
						if (deltaPercent > 0)
						{
							delta.Y = bar.Y;
						}
						else if (deltaPercent < 0)
						{
							delta.Y = bar.Y - delta.Height;
						}
					}
				}
			}
		}

		private float progress;
		private float previousDisplayedProgress;
		private float displayedProgress;
		private float startFillTime;

		private void OnValueSet(float value)
		{
			float old = progress;

			previousDisplayedProgress = displayedProgress;
			progress = value;
			// The animation clock restarts from the currently displayed value, so a new value set
			// mid-fill continues smoothly from where the bar is.
			startFillTime = Ticker.Instance.GetElapsedTime();

			// Removing before adding keeps the handler from being subscribed twice.
			Ticker.Instance.Tick -= OnUpdateDisplayedValue;

			if (FillDuration > 0)
			{
				Ticker.Instance.Tick += OnUpdateDisplayedValue;
			}
			else
			{
				displayedProgress = progress;
			}
			Update();

			this.TriggerChange(old, value, false);
		}

		private void OnUpdateDisplayedValue(object sender, EventArgs e)
		{
			// Duration scales with distance. With FillDuration 2 and a move of 0.25, the fill
			// takes 0.5 time units.
			float longestFill = FillDuration * System.Math.Abs(progress - previousDisplayedProgress);
			float normalizedProgressiveIndex = (Ticker.Instance.GetElapsedTime() - startFillTime) / longestFill;
			float ease = normalizedProgressiveIndex;

			if (Ease != null)
			{
				// Ease is called as (time, start 0, change 1, duration 1), which gives a 0..1
				// factor.
				ease = (float)Ease(normalizedProgressiveIndex, 0, 1, 1);
			}

			displayedProgress = previousDisplayedProgress + ease * (progress - previousDisplayedProgress);

			// On completion the value snaps to the exact target, and Update hides the delta
			// sprite.
			if (normalizedProgressiveIndex >= 1)
			{
				Ticker.Instance.Tick -= OnUpdateDisplayedValue;
				displayedProgress = progress;
			}

			Update(normalizedProgressiveIndex >= 1);
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public float Value
		{
			get
			{
				return progress;
			}

			set
			{
				OnValueSet(value);
			}
		}

		[Category("Configuration")]
		public float FillDuration { get; set; }

		[Category("Configuration")]
		public EaseDelegate Ease { get; set; }

		[Category("Sprites")]
		[UISprite("EditorBackgroundSprite", typeof(ProgressBar))]
		public DisplayObject BackgroundSprite
		{
			get
			{
				return GetSprite("BackgroundSprite");
			}
			set
			{
				SetSprite(value, "BackgroundSprite");
			}
		}

		[Category("Sprites")]
		[UISprite("EditorBarSprite", typeof(ProgressBar))]
		public DisplayObject BarSprite
		{
			get
			{
				return barSprite;
			}
			set
			{
				SetSprite(value, "BarSprite");
			}
		}

		[Category("Sprites")]
		public DisplayObject BarDeltaSprite
		{
			get
			{
				return barDeltaSprite;
			}
			set
			{
				SetSprite(value, "BarDeltaSprite");
			}
		}

		protected override System.Collections.Generic.IEnumerable<string> GetManagedSpritesNames()
		{
			return base.GetManagedSpritesNames().Concat(new[]
			{
				"BackgroundSprite",
				"BarSprite",
				"BarDeltaSprite"
			});
		}

		protected override void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
		{
			base.OnManagedSpriteAdded(sprite, spriteName);

			if (spriteName == "BarSprite")
			{
				barSprite = sprite;
				EvaluateOrientation();
			}
			if (spriteName == "BarDeltaSprite")
			{
				barDeltaSprite = sprite;
			}
		}

		protected override void OnManagedSpriteRemoved(DisplayObject sprite, string spriteName)
		{
			base.OnManagedSpriteRemoved(sprite, spriteName);

			if (spriteName == "BarSprite")
			{
				barSprite = null;
			}
			if (spriteName == "BarDeltaSprite")
			{
				barDeltaSprite = null;
			}
		}

		private void SetSprites(DisplayObject backgroundSprite = null, DisplayObject barSprite = null, DisplayObject barDeltaSprite = null)
		{
			if (backgroundSprite != null) SetSprite(backgroundSprite, "BackgroundSprite");
			if (barSprite != null) SetSprite(barSprite, "BarSprite");
			if (barDeltaSprite != null) SetSprite(barDeltaSprite, "BarDeltaSprite");
		}

		/// <summary>
		/// Sets the initial value.
		/// </summary>
		/// <param name="value">Initial progress amount, from 0.0 to 1.0.</param>
		public void SetInitValue(float value)
		{
			// Sets all three values together, so there is no animation and no change event.
			progress = displayedProgress = previousDisplayedProgress = value;
			Update();
		}

		/// <summary>
		/// Gets or sets the progress as a percentage.
		/// </summary>
		/// <value>The percent as a value between 0 and 1.</value>
		[Browsable(false)]
		[Obsolete("Use Value property instead of Percent.")]
		public float Percent
		{
			get
			{
				return progress;
			}
			set
			{
				Value = value;
			}
		}

		[Browsable(false)]
		[Obsolete]
		public bool IsFillMoving { get; set; }
	}
}
