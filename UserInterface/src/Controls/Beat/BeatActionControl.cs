namespace UserInterface.Controls.Beat
{
	using System;
	using Ixtarex.Engine;
	using Ixtarex.Engine.Math;
	using Ixtarex.Engine.UI;
	using Ixtarex.Engine.UI.Animation;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Filters;
	using Ixtarex.Engine.UI.Flash.Geom;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Engine.UI.Sprites;
	using Game.Gameplay;
	using UserInterface.Controls.Beat.Parts;
	using UserInterface.Controls.Menus.Debug;
	using UserInterface.GameExtensions;

	/// <summary>
	/// Button control that is used as tap, swipe or charge button
	/// </summary>
	public partial class BeatActionControl : Button
	{
		/// <summary>
		/// Radius used in the FLA (SpriteX, SpriteY)
		/// </summary>
		internal float ReferenceRadius = 512f;

		/// <summary>
		/// The beat pattern represented by this control
		/// </summary>
		protected BeatPattern beatPattern;

		/// <summary>
		/// The current action of the beat pattern
		/// </summary>
		protected BeatAction beatAction;

		/// <summary>
		/// Last known touch position in stage coordinates
		/// </summary>
		private Vector2 touchPosition;

		/// <summary>
		/// The tween that fades out this control after a result
		/// </summary>
		private Tween resultCompleteDelayedCall;

		/// <summary>
		/// Whether the beat progress was in the 'perfect' range on the last update
		/// </summary>
		private bool wasInPerfectRange;

		/// <summary>
		/// Whether the beat progress was in the 'great' range on the last update
		/// </summary>
		private bool wasInGreatRange;

		/// <summary>
		/// Whether the beat progress was in the 'good' range on the last update
		/// </summary>
		private bool wasInGoodRange;

		/// <summary>
		/// Action Id
		/// </summary>
		public string ActionId { get; set; }

		/// <summary>
		/// Id of the bone note that is supposed to play the reaction animation
		/// </summary>
		public string AnimationBoneNoteId { get; set; }

		/// <summary>
		/// The text to be shown as hint, with a non-empty string the hint window gets visible
		/// </summary>
		public string Hint
		{
			get => HintText?.Text ?? "";
			set
			{
				if (HintText != null)
				{
					HintText.Text = value;
				}
			}
		}

		/// <summary>
		/// The beat pattern to be represented by this control
		/// </summary>
		public BeatPattern BeatPattern
		{
			get
			{
				return this.beatPattern;
			}

			set
			{
				// Listeners must come off the old pattern and action before the fields are
				// replaced, otherwise the old pattern would keep calling into this control after
				// it is reassigned.
				this.RemoveBeatListeners();
				this.beatPattern = value;
				// A null pattern leaves beatAction null, so IsDisabled falls back to false and the
				// simulated-input listeners are not attached.
				this.beatAction = this.beatPattern?.CurrentAction;
				// UpdateBeatProperties returns early on a null pattern, so BeatTimeData keeps
				// whatever pattern and action it held before.
				this.UpdateBeatProperties();
				this.AddBeatListeners();
			}
		}

		/// <summary>
		/// Current sequencer (for touch event sending)
		/// </summary>
		public SequencerComponent Sequencer { get; set; }

		/// <summary>
		/// Current time of the sequencer, or 0 in case the sequencer is not set
		/// </summary>
		public Time CurrentTime => this.Sequencer?.CurrentTime ?? default(Time);

		/// <summary>
		/// Determines, whether the underlying action is disabled
		/// </summary>
		public bool IsDisabled => this.beatAction?.IsInputDisabled ?? false;

		/// <summary>
		/// The generic data for updating the beat progress around this beat action 
		/// </summary>
		public BeatTimeData BeatTimeData { get; set; } = new BeatTimeData();

		/// <summary>
		/// Represents the area a player can touch before the beat to get a 'perfect' result
		/// </summary>
		protected IBeatAccuracyRange PerfectRangeSprite => GetChildByName("PerfectRangeSprite") as IBeatAccuracyRange;

		/// <summary>
		/// Represents the area a player can touch before the beat to get a 'great' result
		/// </summary>
		protected IBeatAccuracyRange GreatRangeSprite => GetChildByName("GreatRangeSprite") as IBeatAccuracyRange;

		/// <summary>
		/// Represents the area a player can touch before the beat to get a 'good' result
		/// </summary>
		protected IBeatAccuracyRange GoodRangeSprite => GetChildByName("GoodRangeSprite") as IBeatAccuracyRange;

		/// <summary>
		/// Borders the entire area a player can interact with
		/// </summary>
		protected IBeatAccuracyRange RingSprite => GetChildByName("RingSprite") as IBeatAccuracyRange;

		/// <summary>
		/// The beat reference point sprite
		/// </summary>
		protected IBeatAccuracyRange BeatSprite => GetChildByName("BeatSprite") as IBeatAccuracyRange;

		/// <summary>
		/// Container for everything that's to be displayed in case we got a negative result
		/// </summary>
		public Sprite ResultContainer => GetChildByName("ResultContainer") as Sprite;

		/// <summary>
		/// The stars that are displayed on top of this beat action by X stars as result
		/// </summary>
		public Sprite ResultStars => (ResultContainer as DisplayObjectContainer)?.GetChildByName("Stars") as Sprite;

		/// <summary>
		/// An interactive swf with additional graphical accentuations
		/// </summary>
		public SwfSprite SwfFXLoader => (ResultContainer as DisplayObjectContainer)?.GetChildByName("SwfFX") as SwfSprite;

		/// <summary>
		/// The first MovieClip inside the FX.Swf
		/// </summary>
		public MovieClip FXClip => (((SwfFXLoader?.Swf as DisplayObjectContainer)?.GetChildAt(0)) as MovieClip);

		/// <summary>
		/// The hint window container
		/// </summary>
		public Sprite HintContainer => GetChildByName("HintContainer") as Sprite;

		/// <summary>
		/// The hint window text
		/// </summary>
		public Textended HintText => (HintContainer as DisplayObjectContainer)?.GetChildByName("HintText") as Textended;

		/// <summary>
		/// A debug overlay
		/// </summary>
		public Sprite DebugSprite => GetChildByName("DebugSprite") as Sprite;

		/// <summary>
		/// Progress debug bar
		/// </summary>
		public ProgressBar DebugProgress => (DebugSprite as DisplayObjectContainer)?.GetChildByName("Progress") as ProgressBar;

		/// <summary>
		/// Indicator where the 'perfect' area is (start/end)
		/// </summary>
		public Sprite DebugPerfectRange => (DebugSprite as DisplayObjectContainer)?.GetChildByName("PerfectRange") as Sprite;

		/// <summary>
		/// Indicator where the 'great' area is (start/end)
		/// </summary>
		public Sprite DebugGreatRange => (DebugSprite as DisplayObjectContainer)?.GetChildByName("GreatRange") as Sprite;

		/// <summary>
		/// Indicator where the 'good' area is (start/end)
		/// </summary>
		public Sprite DebugGoodRange => (DebugSprite as DisplayObjectContainer)?.GetChildByName("GoodRange") as Sprite;

		/// <summary>
		/// Indicator where the beat is (hit center)
		/// </summary>
		public Sprite DebugBeat => (DebugSprite as DisplayObjectContainer)?.GetChildByName("Beat") as Sprite;

		/// <summary>
		/// Current touch ID, or -1 if no touch
		/// </summary>
		private int touchID = -1;

		/// <summary>
		/// Whether the hint window is currently visible
		/// </summary>
		private bool isHintShown = false;

		/// <summary>
		/// Relative position within defining parent (depending on control, any window supports this)
		/// </summary>
		protected float relativeX = 0.5f;

		/// <summary>
		/// Relative position within defining parent (depending on control, any window supports this)
		/// </summary>
		protected float relativeY = 0.5f;

		/// <summary>
		/// Flag if touch is down on this button
		/// </summary>
		protected bool isTouchDown = false;

		/// <summary>
		/// Flag if touch is over this button
		/// </summary>
		protected bool isTouchOver = false;

		/// <summary>
		/// After a result, any of the given values except None
		/// </summary>
		protected BeatActionResult result = BeatActionResult.None;

		/// <summary>
		/// Whether clips get a scale bump while in range
		/// </summary>
		private bool bumpRangeNewlyEntered = false;

		/// <summary>
		/// Whether clips out of range get tinted black
		/// </summary>
		private bool outRangesPaintedBlack = false;

		/// <summary>
		/// Constructor
		/// </summary>
		public BeatActionControl()
		{
			this.TouchBegin += this.OnTouchBegin;
			this.TouchOver += this.OnTouchOver;
			this.TouchOut += this.OnTouchOut;

			this.AddedToStage += this.OnAddedToStage;
			this.RemovedFromStage += this.OnRemovedFromStage;
		}

		/// <summary>
		/// Animation phases of a beat action
		/// </summary>
		public enum Animations
		{
			Anticipation,
			PreActivation,
			FollowThrough,
		}

		/// <summary>
		/// Sets the relative position of this element according to its parent
		/// </summary>
		/// <param name="x">The relative x</param>
		/// <param name="y">The relative y</param>
		public void SetRelativePosition(float x, float y)
		{
			this.relativeX = x;
			this.relativeY = y;
			this.UpdateBeatProperties();
		}

		/// <summary>
		/// Destroys this instance, unregisters a possibly related beat action and removes it from it's parent
		/// </summary>
		public void Destroy()
		{
			// The pending fade tween is killed first so its OnComplete cannot call Destroy a
			// second time while this one runs.
			this.resultCompleteDelayedCall?.Kill(false);

			this.RemoveListeners();
			if (this.SwfFXLoader != null)
			{
				this.SwfFXLoader.Visible = false;
			}

			// The control is detached before the pattern is cleared, so the RemovedFromStage
			// handler runs while the beat listeners are still reachable.
			this.Parent?.RemoveChild(this);
			// Going through the property setter rather than the field also unhooks OnActionUpdated
			// and the simulated-input handlers from the old pattern.
			this.BeatPattern = null;
			this.beatAction = null;
			this.isTouchDown = this.isTouchOver = false;
			this.result = BeatActionResult.None;
		}

		/// <summary>
		/// Shows the hint element
		/// </summary>
		public void ShowHint()
		{
			if (this.HintContainer == null || this.isHintShown)
			{
				return;
			}

			this.isHintShown = true;
			this.HintContainer.Visible = true;
			Tween.FromTo(
				this.HintContainer,
				500f,
				new TweenProperties() { Ease = Easing.Sine.EaseOut },
				new { alpha = 0f },
				new { alpha = 1f });
		}

		/// <summary>
		/// Hides the hint element
		/// </summary>
		public void HideHint()
		{
			if (this.HintContainer == null || !this.isHintShown)
			{
				return;
			}

			this.isHintShown = false;
			Tween.To(
				this.HintContainer,
				300f,
				new TweenProperties() { Ease = Easing.Sine.EaseOut },
				new { alpha = 0f });
		}

		/// <summary>
		/// Simulates a touch press on this widget
		/// </summary>
		public void Press(float dx = 0f, float dy = 0f)
		{
			// The offset is in this control's local space; it goes to global space and then to
			// stage space so that touchPosition uses the same stage coordinates as real touches.
			this.touchPosition = this.LocalToGlobal(new Vector2(dx, dy));
			if (this.Stage != null)
			{
				this.touchPosition = this.Stage.GlobalToLocal(this.touchPosition);
			}

			this.isTouchDown = true;
			this.isTouchOver = true;

			// Removing the handler before adding it keeps a single subscription when Press is
			// called twice without a Release in between.
			Ticker.Instance.Tick -= this.OnUpdateTouch;
			Ticker.Instance.Tick += this.OnUpdateTouch;

			// A simulated press never sets touchID, so the event args carry whatever touchID
			// currently holds, which is -1 when no real touch is active.
			this.Sequencer?.OnTouchBegin(this.ActionId, this.GetBeatActionControlEventArgs());
		}

		/// <summary>
		/// Simulates a touch move relative to the last position on this widget
		/// </summary>
		public void OffsetTouch(float dx = 0f, float dy = 0f)
		{
			// Unlike Press, the offset here is added directly to the stored stage position and is
			// not converted from local space.
			this.touchPosition.X += dx;
			this.touchPosition.Y += dy;

			// Called directly so the sequencer sees the new position at once rather than on the
			// next tick.
			this.OnUpdateTouch();
		}

		/// <summary>
		/// Simulates a touch release on this widget
		/// </summary>
		public void Release(float dx = 0f, float dy = 0f)
		{
			this.touchPosition.X += dx;
			this.touchPosition.Y += dy;
			this.isTouchOver = this.isTouchDown = false;

			Ticker.Instance.Tick -= this.OnUpdateTouch;

			this.Sequencer?.OnTouchEnd(this.ActionId, this.GetBeatActionControlEventArgs());
		}

		/// <summary>
		/// Triggered when this element was added to the stage, used to reinit progress
		/// </summary>
		protected virtual void OnAddedToStage(object sender, EventArgs e)
		{
			// In the editor no ticker subscription or visual reset takes place, so the layout
			// stays as authored.
			if (this.IsInEditor())
			{
				return;
			}

			this.Alpha = 1f;

			// The ranges depend on the ratios in BeatTimeData, which hold values only once a beat
			// action has been assigned.
			if (this.BeatTimeData?.BeatAction != null)
			{
				this.InitRanges();
			}

			this.ShowShape();

			if (this.SwfFXLoader != null)
			{
				this.InitFXSwf();
			}

			// Stars left from an earlier result are cleared so a control added to the stage again
			// starts empty; ResultStars is not null-checked here.
			this.ResultStars.RemoveAllChildren();

			this.MouseEnabled = !this.IsDisabled;
			// Saturation 0 greys out the ring and the range sprites of a disabled action, and 1
			// restores full colour.
			float saturation = this.IsDisabled ? 0 : 1;
			Colorize.SetSaturation(this.RingSprite as DisplayObject, saturation);
			Colorize.SetSaturation(this.BeatSprite as DisplayObject, saturation);
			Colorize.SetSaturation(this.GoodRangeSprite as DisplayObject, saturation);
			Colorize.SetSaturation(this.GreatRangeSprite as DisplayObject, saturation);
			Colorize.SetSaturation(this.PerfectRangeSprite as DisplayObject, saturation);
			if (this.IsDisabled)
			{
				// A disabled control gets a dark tint and 0.75 alpha, and UpdateClips multiplies
				// its alpha by the same 0.75 on every update.
				Colorize.Tint(this, new Color32(Color32.Black, 0x2A));
				this.Alpha = 0.75f;
			}
			else
			{
				Colorize.ClearColorTransform(this);
				this.Alpha = 1f;
			}

			if (this.DebugSprite != null)
			{
				this.DebugSprite.Visible = DebugSwitches.BeatUiDebug;
			}

			if (this.HintContainer != null)
			{
				this.HintContainer.Visible = false;
				this.isHintShown = false;
			}

			// Position has to be set before the first Update so the clips are drawn where the
			// control will actually sit.
			this.UpdatePosition();

			if (this.BeatTimeData?.BeatAction != null)
			{
				this.Update();
			}

			// Remove-then-add keeps a single per-frame subscription when the control is added to
			// the stage more than once.
			Ticker.Instance.Tick -= this.OnUpdate;
			Ticker.Instance.Tick += this.OnUpdate;
		}

		/// <summary>
		/// Inits all ranges
		/// </summary>
		protected virtual void InitRanges()
		{
			this.GoodRangeSprite.ReferenceRadius = this.GreatRangeSprite.ReferenceRadius = 
				this.PerfectRangeSprite.ReferenceRadius = this.RingSprite.ReferenceRadius = 
				this.BeatSprite.ReferenceRadius = this.ReferenceRadius;

			// The ratios are fractions of the overall timeline, so 1 - ratio turns progress into
			// ring radius, which shrinks toward the beat; for example GoodBefore 0.6 gives an
			// outer radius of 0.4.
			this.GoodRangeSprite.OuterRatio = 1f - this.BeatTimeData.GoodBeforeOverallRatio;
			// Each band's inner edge matches the next band's outer edge, so good, great and
			// perfect sit as touching rings with no gaps.
			this.GoodRangeSprite.InnerRatio = 1f - this.BeatTimeData.GreatBeforeOverallRatio;
			this.GreatRangeSprite.OuterRatio = 1f - this.BeatTimeData.GreatBeforeOverallRatio;
			this.GreatRangeSprite.InnerRatio = 1f - this.BeatTimeData.PerfectBeforeOverallRatio;
			this.PerfectRangeSprite.OuterRatio = 1f - this.BeatTimeData.PerfectBeforeOverallRatio;
			this.PerfectRangeSprite.InnerRatio = 1f - this.BeatTimeData.BeatOverallRatio;

			(this.BeatSprite as DisplayObject).ScaleX = (this.BeatSprite as DisplayObject).ScaleY = 1f;
			this.BeatSprite.OuterRatio = 1f - this.BeatTimeData.BeatOverallRatio;
			// The beat marker is a thin ring 0.02 of the reference radius wide, lying just inside
			// the beat radius.
			this.BeatSprite.InnerRatio = this.BeatSprite.OuterRatio - 0.02f;
			this.RingSprite.OuterRatio = 1f;
			this.RingSprite.InnerRatio = 0.95f;
			Colorize.ClearColorTransform(this.RingSprite as Sprite);
		}

		/// <summary>
		/// Inits the fx swf file according to the given path
		/// </summary>
		protected virtual void InitFXSwf()
		{
			this.SwfFXLoader.Visible = false;
			this.SwfFXLoader.Path = this.GetSWFFxPath();
			// FXClip is read right after the path is set, so the loaded swf must already have at
			// least one child at this point.
			this.FXClip.Stop();
		}

		/// <summary>
		/// Gets the relative path to the fx swf, relative to the root swf
		/// </summary>
		protected virtual string GetSWFFxPath()
		{
			return "./Menus/Swf/BeatFX/TapResultFX.swf";
		}

		/// <summary>
		/// Updates the different clips to match their beat progress
		/// </summary>
		protected void Update()
		{
			if (this.BeatTimeData?.BeatAction != null)
			{
				// Without a beat action the time is not pushed, and the clips draw from whatever
				// time BeatTimeData already holds.
				this.BeatTimeData.CurrentTime = this.CurrentTime.Milliseconds;
			}

			this.UpdateClips();

			if (this.DebugSprite != null && DebugSwitches.BeatUiDebug)
			{
				this.DebugUpdate();
			}
		}

		/// <summary>
		/// Triggered when this element was removed from the stage, used to remove all handlers
		/// </summary>
		protected virtual void OnRemovedFromStage(object sender, EventArgs e)
		{
			this.RemoveListeners();
		}

		/// <summary>
		/// The stage touch handlers are only removed when the control is still on a stage; handlers
		/// added while it had a stage and left attached after losing it stay subscribed.
		/// </summary>
		private void RemoveListeners()
		{
			if (this.Stage != null)
			{
				this.Stage.TouchEnd -= this.OnTouchEnd;
				this.Stage.TouchMove -= this.OnTouchMove;
			}

			this.RemoveBeatListeners();

			Ticker.Instance.Tick -= this.OnUpdateTouch;
			Ticker.Instance.Tick -= this.OnUpdate;
		}

		private void AddBeatListeners()
		{
			if (this.BeatPattern != null)
			{
				this.BeatPattern.OnActionUpdated -= this.OnBeatActionUpdated;
				this.BeatPattern.OnActionUpdated += this.OnBeatActionUpdated;
			}

			if (this.beatAction != null)
			{
				this.beatAction.OnSimulateInputPress -= this.OnSimulateInputPress;
				this.beatAction.OnSimulateInputPress += this.OnSimulateInputPress;
				this.beatAction.OnSimulateInputMove -= this.OnSimulateInputMove;
				this.beatAction.OnSimulateInputMove += this.OnSimulateInputMove;
				this.beatAction.OnSimulateInputRelease -= this.OnSimulateInputRelease;
				this.beatAction.OnSimulateInputRelease += this.OnSimulateInputRelease;
			}
		}

		private void RemoveBeatListeners()
		{
			if (this.BeatPattern != null)
			{
				this.BeatPattern.OnActionUpdated -= this.OnBeatActionUpdated;
			}

			if (this.beatAction != null)
			{
				this.beatAction.OnSimulateInputPress -= this.OnSimulateInputPress;
				this.beatAction.OnSimulateInputMove -= this.OnSimulateInputMove;
				this.beatAction.OnSimulateInputRelease -= this.OnSimulateInputRelease;
			}
		}

		/// <summary>
		/// Simulated input from the beat action replays the same press, move and release path that
		/// a player's touch would follow.
		/// </summary>
		private void OnSimulateInputPress(object sender, global::Game.Gameplay.BeatAction.BeatSimulateInputEventArgs e)
		{
			this.Press(e.Offset.X, e.Offset.Y);
		}

		private void OnSimulateInputMove(object sender, global::Game.Gameplay.BeatAction.BeatSimulateInputEventArgs e)
		{
			this.OffsetTouch(e.Offset.X, e.Offset.Y);
		}

		private void OnSimulateInputRelease(object sender, global::Game.Gameplay.BeatAction.BeatSimulateInputEventArgs e)
		{
			this.Release(e.Offset.X, e.Offset.Y);
		}

		/// <summary>
		/// Updates the beat event-related generic properties for this element
		/// </summary>
		private void UpdateBeatProperties()
		{
			if (this.BeatPattern == null)
			{
				return;
			}

			this.BeatTimeData.BeatPattern = this.BeatPattern;
			this.BeatTimeData.BeatAction = this.BeatPattern.CurrentAction;
			// CurrentAction is dereferenced without a null check, so a pattern passed in here must
			// have a current action.
			this.MouseEnabled = !this.BeatPattern.CurrentAction.IsInputDisabled;

			this.UpdatePosition();
			this.Update();
		}

		/// <summary>
		/// Triggered on beat event showing off the end of this action (beat passed) to display the result 
		/// (and to destroy this control after a delayed call)
		/// </summary>
		/// <param name="sender">The item raising the event (probably the beat pattern)</param>
		/// <param name="e">The beat event args</param>
		private void OnBeatActionUpdated(object sender, BeatPatternResultArgs e)
		{
			// Every action in the pattern raises this event, so only the end of the action whose
			// id matches this control's ActionId shows a result.
			if (((BeatEvent)e.Action).Id == this.ActionId && e.IsActionEnd)
			{
				this.OnResult(e.Result);
			}
		}

		/// <summary>
		/// Triggered when a beat action ends, displays the result
		/// </summary>
		/// <param name="beatActionResult">The result of the beat action</param>
		protected virtual void OnResult(BeatActionResult beatActionResult)
		{
			this.MouseEnabled = false;
			this.result = beatActionResult;
			this.HideShape();
			this.HideHint();

			// The score is used directly as the number of stars, and a score of 0 or less shows
			// none.
			this.ShowStars(this.result.Score);

			this.SwfFXLoader.Visible = true;
			// None, Miss and Bad all play the miss effect; any type not listed, Perfect
			// included, falls through to the perfect effect.
			switch (this.result.Type)
			{
				case BeatActionResult.ResultType.NONE:
				case BeatActionResult.ResultType.MISS:
				case BeatActionResult.ResultType.BAD:
					this.FXClip.GotoAndPlay("miss");
					break;
				case BeatActionResult.ResultType.GOOD:
					this.FXClip.GotoAndPlay("good");
					break;
				case BeatActionResult.ResultType.GREAT:
					this.FXClip.GotoAndPlay("great");
					break;
				default:
					this.FXClip.GotoAndPlay("perfect");
					break;
			}

			this.resultCompleteDelayedCall?.Kill(false);
			// The fade starts 700 ms after the result and lasts 150 ms, so the control removes
			// itself about 850 ms after OnResult.
			this.resultCompleteDelayedCall = Tween.To(
				this,
				150f,
				new TweenProperties
				{
					Ease = Easing.Quintic.EaseOut,
					OnComplete = this.OnResultDisplayComplete,
					Delay = 700f
				},
				new { alpha = 0 });
		}

		/// <summary>
		/// Shows the given number of stars as result
		/// </summary>
		/// <param name="numStars">The number of stars to show</param>
		protected virtual void ShowStars(int numStars)
		{
			Line2D line;
			line = default(Line2D);
			line.Magnitude = 240f;
			// 0.84823006 rad is about 48.6 degrees between stars.
			float angleOffset = 0.84823006f;
			// The fan is centred on straight up (-PI/2): for 3 stars the angles are -PI/2 - 0.848,
			// -PI/2 and -PI/2 + 0.848.
			float angle = (-(float)Math.PI * 0.5f) - ((angleOffset * (numStars - 1)) / 2f);

			for (int i = 0; i < numStars; i++)
			{
				line.Angle = angle + (i * angleOffset);

				var resultStar = DisplayObject.CreateFromFile("./Menus/Templates/Controls/Beat/ResultStar.ui");
				resultStar.Name = string.Format("Star{0}", i);
				this.ResultStars.AddChild(resultStar);
				resultStar.Translation = new Vector3(0f, 0f, 0f);

				// Second phase: after 300 ms, with even-indexed stars delayed another 30 ms, each
				// star flies from its fan position to a point 150 above the top of ResultStars,
				// centred horizontally.
				Tween.FromTo(
					resultStar,
					400f,
					new TweenProperties { Delay = 300f + (i + 1) % 2 * 30f, Ease = Easing.Quintic.EaseIn },
					new { x = line.End.X, y = line.End.Y },
					new
					{
						x = this.ResultStars.LocalViewport.X + (this.ResultStars.LocalViewport.Width * 0.5f),
						y = this.ResultStars.LocalViewport.Y + 150f
					});

				// First phase: the star pops out from the centre to its fan position over 200 ms,
				// and the 30 ms offset on alternating stars staggers them.
				Tween.FromTo(
					resultStar,
					200f,
					new TweenProperties { Ease = Easing.Back.EaseOut, Delay = (i + 1) % 2 * 30f },
					new { x = 0f, y = 0f },
					new { x = line.End.X, y = line.End.Y });
			}
		}

		/// <summary>
		/// Hides the zones
		/// </summary>
		protected virtual void HideShape()
		{
			// RingSprite is left visible here and fades through the alpha set in UpdateClips.
			this.PerfectRangeSprite.Visible = this.BeatSprite.Visible = this.GreatRangeSprite.Visible = 
				this.GoodRangeSprite.Visible = false;
		}

		/// <summary>
		/// Shows the zones
		/// </summary>
		protected virtual void ShowShape()
		{
			this.PerfectRangeSprite.Visible = this.BeatSprite.Visible = this.GreatRangeSprite.Visible = 
				this.GoodRangeSprite.Visible = true;
		}

		/// <summary>
		/// Triggered on completion of the result tween so the view can be removed/destroyed
		/// </summary>
		private void OnResultDisplayComplete(object param)
		{
			this.Destroy();
		}

		/// <summary>
		/// Updates our position relative to the parent using the 0-1 coordinates
		/// </summary>
		protected virtual void UpdatePosition()
		{
			if (this.Parent != null)
			{
				// relativeX and relativeY are fractions of the parent's viewport: 0.5 and 0.5
				// centre the control, and 0 and 0 put it at the viewport's top-left corner.
				this.X = this.Parent.LocalViewport.X + (this.Parent.LocalViewport.Width * this.relativeX);
				this.Y = this.Parent.LocalViewport.Y + (this.Parent.LocalViewport.Height * this.relativeY);
			}
		}

		#region Touch

		/// <summary>
		/// Creates the event to be used for the stage touch event listeners, ie
		/// </summary>
		/// <param name="touchEvent">The touch event when called on touch. Null means no touch, so on rebuild</param>
		/// <returns>The event arguments to be sent with the touch event</returns>
		private BeatActionControlEventArgs GetBeatActionControlEventArgs(TouchEventArgs touchEvent = null)
		{
			Vector2 globalPos = this.touchPosition;

			if (this.Stage != null)
			{
				// With a real touch event its global position is used; otherwise the stored stage
				// position is converted to global space.
				globalPos = touchEvent?.GlobalPos ?? this.Stage.LocalToGlobal(this.touchPosition);
			}

			var localPos = this.GlobalToLocal(globalPos);
			// isOver is worked out again from the bounds on every call, so simulated and ticker
			// updates still report whether the point is over the control.
			var isOver = this.LocalBounds.ContainsPoint(localPos);
			return new BeatActionControlEventArgs(this.ActionId, localPos, globalPos, isOver)
			{
				TouchID = this.touchID
			};
		}

		/// <summary>
		/// Called when a touch begins over this widget
		/// </summary>
		private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
		{
			// Only one touch is tracked at a time; a second finger is ignored until the first one
			// ends.
			if (this.touchID != -1 && this.touchID != touchEvent.TouchID)
			{
				return;
			}

			this.touchID = touchEvent.TouchID;

			if (this.Stage != null)
			{
				// Move and end are followed on the stage rather than on this control, so a finger
				// that slides off the control is still tracked until it lifts.
				this.Stage.TouchEnd -= this.OnTouchEnd;
				this.Stage.TouchEnd += this.OnTouchEnd;
				this.Stage.TouchMove -= this.OnTouchMove;
				this.Stage.TouchMove += this.OnTouchMove;
			}

			this.touchPosition = touchEvent.StagePos;
			this.isTouchDown = true;
			this.isTouchOver = true;

			Ticker.Instance.Tick -= this.OnUpdateTouch;
			Ticker.Instance.Tick += this.OnUpdateTouch;

			this.Sequencer?.OnTouchBegin(this.ActionId, this.GetBeatActionControlEventArgs(touchEvent));
		}

		/// <summary>
		/// Called when a touch enters the area of this widget without pressing
		/// </summary>
		private void OnTouchOver(object sender, TouchEventArgs touchEvent)
		{
			if (this.touchID != -1)
			{
				return;
			}

			// Hovering claims the touch id just as a press does, so a later press by another
			// finger is ignored until this one ends.
			this.touchID = touchEvent.TouchID;

			if (this.Stage != null)
			{
				this.Stage.TouchEnd += this.OnTouchEnd;
				this.Stage.TouchMove += this.OnTouchMove;
			}

			this.isTouchOver = true;

			Ticker.Instance.Tick -= this.OnUpdateTouch;
			Ticker.Instance.Tick += this.OnUpdateTouch;

			this.Sequencer?.OnTouchOver(this.ActionId, this.GetBeatActionControlEventArgs(touchEvent));
		}

		/// <summary>
		/// Called when a touch leaves the area of this widget
		/// </summary>
		private void OnTouchOut(object sender, TouchEventArgs touchEvent)
		{
			// Leaving the area keeps the touch and its stage listeners; only the over flag
			// changes.
			if (touchEvent.TouchID != this.touchID)
			{
				return;
			}

			this.isTouchOver = false;

			this.Sequencer?.OnTouchOut(this.ActionId, this.GetBeatActionControlEventArgs(touchEvent));
		}

		/// <summary>
		/// Called when a touch is active and the finger moves around the area of this widget
		/// </summary>
		private void OnTouchMove(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != this.touchID)
			{
				return;
			}

			this.touchPosition = touchEvent.StagePos;
		}

		/// <summary>
		/// Triggered while a touch is active, so the sequencer can update
		/// the time based progress even without movement
		/// </summary>
		private void OnUpdateTouch(object sender = null, EventArgs e = null)
		{
			this.Sequencer?.OnTouchUpdate(this.ActionId, this.GetBeatActionControlEventArgs());
		}

		/// <summary>
		/// Triggered on each gameupdate to update the beat progress
		/// </summary>
		private void OnUpdate(object sender = null, EventArgs e = null)
		{
			this.Update();
		}

		/// <summary>
		/// Called when a touch is quited over the area of this widget, or another touch has overwritten
		/// </summary>
		private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != this.touchID)
			{
				return;
			}

			if (this.Stage != null)
			{
				this.Stage.TouchEnd -= this.OnTouchEnd;
				this.Stage.TouchMove -= this.OnTouchMove;
			}

			Ticker.Instance.Tick -= this.OnUpdateTouch;

			this.isTouchOver = this.isTouchDown = false;

			// touchID is reset only after the sequencer has been told, so the end event still
			// carries the id of the finger that lifted.
			this.Sequencer?.OnTouchEnd(this.ActionId, this.GetBeatActionControlEventArgs(touchEvent));

			this.touchID = -1;
		}
		#endregion

		/// <summary>
		/// Updates  the position of the clip
		/// </summary>
		/// <param name="clip">The shape of the clip - circle or image</param>
		/// <param name="ratioInRange">The current beat progress in the range</param>
		/// <param name="baseAlpha">The lowest alpha to be set</param>
		/// <param name="highlightIfInRange">Whether the clip should be highlighted white when in range</param>
		private void UpdateClipInRange(DisplayObject clip, float ratioInRange, float baseAlpha = 1f, bool highlightIfInRange = false)
		{
			const float bumpPercentage = 0.35f;
			const float bumpBounds = 1.06f;
			// bumpRangeNewlyEntered is false from the start and nothing in this class sets it, so
			// the scale bump only runs if it is set from elsewhere.
			if (this.bumpRangeNewlyEntered)
			{
				if (ratioInRange < bumpPercentage)
				{
					// Over the first 35% of the range the scale eases from 1 up to 1.06.
					clip.ScaleY = clip.ScaleX = (float)Easing.Sine.EaseOut(ratioInRange / bumpPercentage, 1, bumpBounds - 1f, 1);
				}
				else
				{
					// Over the remaining 65% it eases back from 1.06 to 1; at ratio 1 the scale is
					// exactly 1 again.
					clip.ScaleY = clip.ScaleX =
						(float)Easing.Sine.EaseOut((ratioInRange - bumpPercentage)
						/ (1 - bumpPercentage), bumpBounds, 1f - bumpBounds, 1);
				}
			}

			if (highlightIfInRange)
			{
				// The white tint fades from an alpha of 64 at the start of the range down to 0 at
				// its end.
				Color32 rangeColor = new Color32(Color32.White, (byte)Math.Floor((1f - ratioInRange) * 64f));
				Colorize.Tint(this.RingSprite as DisplayObject, rangeColor);
				Colorize.Tint(clip, rangeColor);
			}

			// A cubic fade keeps the clip near full alpha for most of the range and drops it
			// sharply at the end, for example ratio 0.5 gives 0.875 of baseAlpha.
			clip.Alpha = ((1f - (ratioInRange * ratioInRange * ratioInRange)) * baseAlpha);
		}

		/// <summary>
		/// Updates the different clips to match their beat progress
		/// </summary>
		protected virtual void UpdateClips()
		{
			if (this.PerfectRangeSprite == null)
			{
				return;
			}

			if (this.IsInEditor())
			{
				return;
			}

			DisplayObject ringClip = this.RingSprite as DisplayObject;
			DisplayObject beatClip = this.BeatSprite as DisplayObject;
			DisplayObject perfectClip = this.PerfectRangeSprite as DisplayObject;
			DisplayObject greatClip = this.GreatRangeSprite as DisplayObject;
			DisplayObject goodClip = this.GoodRangeSprite as DisplayObject;

			const float perfectAlpha = 0.5f;
			const float greatAlpha = 0.5f;
			const float goodAlpha = 0.5f;

			// The ring shrinks with progress; the 0.01 floor keeps the scale above zero once
			// progress reaches 1.
			ringClip.ScaleY = ringClip.ScaleX = Math.Max(1f - this.BeatTimeData.ProgressRatio, 0.01f);

			if (this.BeatTimeData.IsBeforeBeat)
			{
				beatClip.Alpha = ringClip.Alpha = Math.Min(this.BeatTimeData.AnticipationRatio, 1f);
			}
			else
			{
				beatClip.Alpha = ringClip.Alpha = 1f - this.BeatTimeData.FollowThroughRatio;
			}

			// The quintic ease-out brings the whole control to nearly full opacity early in the
			// anticipation phase.
			float whenToFillTheControl = (float)Easing.Quintic.EaseOut(Math.Min(this.BeatTimeData.AnticipationRatio, 1f), 0f, 1f, 1f);
			this.Alpha = whenToFillTheControl;

			if (this.IsDisabled)
			{
				this.Alpha *= 0.75f;
			}

			// Ranges are animated only while no result exists; after a result the range indicators
			// are hidden.
			if (this.result.Type == BeatActionResult.None.Type)
			{
				if (this.BeatTimeData.IsInPerfectRange && this.BeatTimeData.IsBeforeBeat)
				{
					// Colour and alpha are reset only on the frame the range is entered, wiping
					// out any tint left from being out of range.
					if (!this.wasInPerfectRange)
					{
						Colorize.ClearColorTransform(perfectClip);
						perfectClip.Alpha = perfectAlpha;
					}

					// Gives the position within the perfect window as 0 to 1; a window whose start
					// and end are equal would divide by zero.
					float perfectRatioInRange = (this.BeatTimeData.CurrentTime - this.BeatTimeData.PerfectBeforeStart)
						/ (this.BeatTimeData.PerfectBeforeEnd - this.BeatTimeData.PerfectBeforeStart);
					this.UpdateClipInRange(perfectClip, perfectRatioInRange, perfectAlpha, false);
				}
				else
				{
					// Before the window the clip stays at half alpha, and once it has passed it is
					// hidden.
					this.SetOutOfRangeLook(perfectClip, this.BeatTimeData.CurrentTime < this.BeatTimeData.PerfectBeforeStart, perfectAlpha);
				}

				if (this.BeatTimeData.IsInGreatRange && this.BeatTimeData.IsBeforeBeat)
				{
					if (!this.wasInGreatRange)
					{
						Colorize.ClearColorTransform(greatClip);
						greatClip.Alpha = greatAlpha;
					}

					float greatRatioInRange = (this.BeatTimeData.CurrentTime - this.BeatTimeData.GreatBeforeStart)
						/ (this.BeatTimeData.GreatBeforeEnd - this.BeatTimeData.GreatBeforeStart);
					this.UpdateClipInRange(greatClip, greatRatioInRange, greatAlpha, false);
				}
				else
				{
					this.SetOutOfRangeLook(greatClip, this.BeatTimeData.CurrentTime < this.BeatTimeData.GreatBeforeStart, greatAlpha);
				}

				if (this.BeatTimeData.IsInGoodRange && this.BeatTimeData.IsBeforeBeat)
				{
					if (!this.wasInGoodRange)
					{
						Colorize.ClearColorTransform(goodClip);
						goodClip.Alpha = goodAlpha;
					}

					float goodRatioInRange = (this.BeatTimeData.CurrentTime - this.BeatTimeData.GoodBeforeStart)
						/ (this.BeatTimeData.GoodBeforeEnd - this.BeatTimeData.GoodBeforeStart);
					this.UpdateClipInRange(goodClip, goodRatioInRange, goodAlpha, false);
				}
				else
				{
					this.SetOutOfRangeLook(goodClip, this.BeatTimeData.CurrentTime < this.BeatTimeData.GoodBeforeStart, goodAlpha);
				}

				// The in-range flags are stored only after all three bands have been updated, so
				// each band's first-entry reset fires exactly once.
				this.wasInPerfectRange = this.BeatTimeData.IsInPerfectRange && this.BeatTimeData.IsBeforeBeat;
				this.wasInGreatRange = this.BeatTimeData.IsInGreatRange && this.BeatTimeData.IsBeforeBeat;
				this.wasInGoodRange = this.BeatTimeData.IsInGoodRange && this.BeatTimeData.IsBeforeBeat;
			}
			else
			{
				// These three visible flags are the same objects hidden again by the switch below,
				// so the switch only adds the colour and alpha reset.
				this.GoodRangeSprite.Visible = this.GreatRangeSprite.Visible = this.PerfectRangeSprite.Visible = false;
				this.BeatSprite.Visible = true;

				// Update the view of the point represented by this control and removes the indicators for the remaining area markers
				// since the time has passed anyway...
				switch (this.result.Type)
				{
					case BeatActionResult.ResultType.PERFECT:
						perfectClip.Visible = false;
						Colorize.ClearColorTransform(perfectClip);
						perfectClip.Alpha = 1f;
						break;
					case BeatActionResult.ResultType.GREAT:
						greatClip.Visible = false;
						Colorize.ClearColorTransform(greatClip);
						greatClip.Alpha = 1f;
						break;
					case BeatActionResult.ResultType.GOOD:
						goodClip.Visible = false;
						Colorize.ClearColorTransform(goodClip);
						goodClip.Alpha = 1f;
						break;
				}
			}
		}

		/// <summary>
		/// Sets the look of the given clip that is currently not in progress (ie, too early/too late...) 
		/// </summary>
		/// <param name="isBefore">Whether the clip is before the beat reference</param>
		/// <param name="clip">The clip to update</param>
		/// <param name="outAlpha">The out-of-range-alpha</param>
		private void SetOutOfRangeLook(DisplayObject clip, bool isBefore, float outAlpha = 0.5f)
		{
			// outRangesPaintedBlack is false from the start and nothing in this class sets it, so
			// the black tint only applies if it is set from elsewhere.
			if (this.outRangesPaintedBlack)
			{
				Colorize.Tint(clip, new Color32(Color32.Black, 0x40));
			}

			clip.Alpha = isBefore ? outAlpha : 0;
			clip.ScaleX = clip.ScaleY = 1f;
		}

		/// <summary>
		/// Updates the indicators in debug mode
		/// </summary>
		private void DebugUpdate()
		{
			this.DebugProgress.Value = this.BeatTimeData.ProgressRatio;
			this.DebugPerfectRange.X = this.DebugProgress.X + (this.DebugProgress.Width * this.BeatTimeData.PerfectBeforeOverallRatio);
			// Widths are durations as a fraction of the whole timeline; each band runs from its
			// before-start to its after-end, so it covers both sides of the beat.
			this.DebugPerfectRange.Width = this.DebugProgress.Width * (this.BeatTimeData.PerfectAfterEnd - this.BeatTimeData.PerfectBeforeStart) / this.BeatTimeData.Duration;
			this.DebugGreatRange.X = this.DebugProgress.X + (this.DebugProgress.Width * this.BeatTimeData.GreatBeforeOverallRatio);
			this.DebugGreatRange.Width = this.DebugProgress.Width * (this.BeatTimeData.GreatAfterEnd - this.BeatTimeData.GreatBeforeStart) / this.BeatTimeData.Duration;
			this.DebugGoodRange.X = this.DebugProgress.X + (this.DebugProgress.Width * this.BeatTimeData.GoodBeforeOverallRatio);
			this.DebugGoodRange.Width = this.DebugProgress.Width * (this.BeatTimeData.GoodAfterEnd - this.BeatTimeData.GoodBeforeStart) / this.BeatTimeData.Duration;
			this.DebugBeat.X = this.DebugProgress.X + (this.DebugProgress.Width * this.BeatTimeData.BeatOverallRatio);
		}
	}
}
