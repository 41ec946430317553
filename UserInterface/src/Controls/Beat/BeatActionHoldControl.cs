/*
 * Drives the Hold action shape of the beat mini-game. Each clip update computes how far the
 * current hold has progressed and fills the HoldProgress bar with that value. The bar shows only
 * while the action has no result, and the bar and sprite are dimmed to half alpha while the touch
 * is up. Saturation is set once, when the control is added to the stage.
 */
using Game.Gameplay;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using System;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Controls.Beat
{
	/// <summary>
	/// Shape used to represent a Hold action in the Beat Mini-Game.
	/// </summary>
	[UIAsset("./Menus/Templates/Controls/Beat/BeatActionHold.ui")]
	internal class BeatActionHoldControl : BeatActionControl, IFastAccess
	{
		#region FAST ACCESS
		[AOPMethodFastAccess]
		protected new static int ResolveShapeFastToken(FastTokenKey fastTokenKey, int level)
		{
			// Adds HoldProgress as a fast-access token, then defers to the base resolver one level
			// deeper.
			var tokens = new [] { nameof(HoldProgress) };
			FindTokens(fastTokenKey, tokens);
			return BeatActionControl.ResolveBeatActionControlFastToken(fastTokenKey, level + 1);
		}
		#endregion
		
		#region METHODS
		/// <summary>
		/// Constructor
		/// </summary>
		public BeatActionHoldControl() : base()
		{
			
		}
		/// <summary>
		/// <see cref="DisplayObject.OnAddedToStage(object, EventArgs)"/>
		/// </summary>
		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			// A saturation of 0 greys out the bar of a disabled control.
			if (IsDisabled)
				Colorize.SetSaturation(HoldProgress, 0);
			else
				Colorize.SetSaturation(HoldProgress, 1);
			Hint = "HOLD";
		}
		/// <summary>
		/// <see cref="BeatActionControl.GetSWFFxPath"/>
		/// </summary>
		protected override string GetSWFFxPath()
		{
			return "./Menus/Swf/BeatFX/HoldResultFX.swf";
		}
		/// <summary>
		/// <see cref="BeatActionControl.ShowShape"/>
		/// </summary>
		protected override void ShowShape()
		{
			base.ShowShape();
		}
		/// <summary>
		/// <see cref="BeatActionControl.UpdateClips"/>
		/// </summary>
		protected override void UpdateClips()
		{
			base.UpdateClips();
			// The ratio is negative before the hold starts and can exceed 1 after it ends.
			float holdRatio = GetHoldRatio();
			if (HoldProgress != null)
			{
				// A ratio of zero or less leaves the bar's last value in place; above 1 it is
				// clamped, so 1.3 shows as 1.0.
				if(holdRatio > 0)
				{
					if (holdRatio > 1.0f)
						holdRatio = 1.0f;
					HoldProgress.Value = holdRatio;
				}
				HoldProgress.Visible = (holdRatio > 0) && (Result.Type == BeatActionResult.None.Type);
				HoldProgress.Alpha = (IsTouchDown ? 1.0f : 0.5f);
			}
			// The sprite's alpha is only changed mid-hold, with the ratio strictly between 0 and
			// 1.
			if (holdRatio > 0 && holdRatio < 1)
			{ 
				DisplayObject action = (DisplayObject)BeatSprite;
				action.Alpha = (IsTouchDown ? 1.0f : 0.5f);
			}
		}
		/// <summary>
		/// Returns the Hold Progression as a percentage.
		/// </summary>
		/// <returns>Hold Progression</returns>
		protected float GetHoldRatio()
		{
			if (BeatPattern == null || !(BeatPattern.CurrentAction is BeatHold))
				return 0;
			float currentTime	= CurrentTime.Milliseconds;
			float startTime		= ((BeatEvent)BeatPattern.CurrentAction).Time.Milliseconds;
			// A zero duration returns 1, which avoids dividing by zero and counts the hold as
			// complete.
			if (((BeatHold)BeatPattern.CurrentAction).HoldDuration == 0)
				return 1;
			// Example: a start of 1000, a current time of 1500 and a duration of 2000 give 500 /
			// 2000 = 0.25.
			return (currentTime - startTime) / ((BeatHold)BeatPattern.CurrentAction).HoldDuration;
		}
		#endregion

		#region ACCESSORS/MUTATORS
		/// <summary>
		/// Hold progress indicator.
		/// </summary>
		public ProgressBar HoldProgress
		{
			// The child is looked up by name on each access and is null if it is missing or is not
			// a ProgressBar.
			get{ return GetChildByName("HoldProgress") as ProgressBar; }
		}
		#endregion
	}
}
