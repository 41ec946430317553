/*
 * Drives a character's animator through boolean flags on a GameplayCharacterAnimatorProxy, one
 * flag per move or animation. OnStart finds the AnimatorComponent on a child named by
 * bdaeObjectName and wraps it in the proxy, and OnStop unsubscribes and disposes it. Every verb
 * method writes straight to the proxy, so none can be called before OnStart has found the
 * animator. Most verbs first call PlayMove(-1) to clear the eight move flags, then clear Idle and
 * raise their own flag. Flags such as Success, Victory or Defeat are never cleared here once set.
 */
using System;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Engine.Math;
using Ixtarex.Templates;
using System.ComponentModel;
using Ixtarex.Util;

namespace Game
{
	[Component("Animator/GameplayCharacterAnimator", false)]
	[KeepInHeadlessMode(false)]
	public class GameplayCharacterAnimatorComponent : Component
	{
		#region Inspector Exposed Fields
		/// <summary>
		/// Name of the child object that must carry the AnimatorComponent; the lookup passes true
		/// to GetChildByName.
		/// </summary>
		public string bdaeObjectName { get; set; } = "male_i_type";
		#endregion

		#region Other Fields and Properties
		/// <summary>
		/// Stays null when no matching child or animator exists, and every verb method dereferences
		/// it without a check.
		/// </summary>
		private GameplayCharacterAnimatorProxy animatorProxy = null;
		
		/// <summary>
		/// Read by PlaySelectedMove; only -1 and 1 to 8 change anything in PlayMove.
		/// </summary>
		[TemplateIgnoreAttribute(true)]
		[Category("Moves")]
		public int SelectedMove { get; set; } = 1;
		public GameplayCharacterAnimatorProxy Proxy
		{
			get { return this.animatorProxy; }
		}

		/// <summary>
		/// Read only by the parameterless SetScale verb, not by OnStart.
		/// </summary>
		[TemplateIgnoreAttribute(true)]
		[Category("Scale")]
		public float SelectedScale { get; set; } = 1;
		#endregion

		public override void OnStart ()
		{
			// The ?. keeps a missing child from throwing, leaving animator null and the proxy
			// uncreated.
			AnimatorComponent animator = GameObject.GetChildByName (this.bdaeObjectName, true)?.GetComponent<AnimatorComponent> ();
			if (animator != null)
			{
				this.animatorProxy = new GameplayCharacterAnimatorProxy (animator);
				this.animatorProxy.ContinueEvent += onContinue;
				// Starts at scale 1 regardless of SelectedScale.
				this.SetScale (1.0f);
			}
		}

		public override void OnStop ()
		{
			base.OnStop ();
			// Only tears down when OnStart created a proxy, so stopping a component that never
			// found its animator is harmless.
			if (this.animatorProxy != null)
			{
				this.animatorProxy.ContinueEvent -= onContinue;
				this.animatorProxy.Dispose ();
			}
		}

		private void onContinue (object sender, EventArgs e)
		{
		}


		/// <summary>
		/// Enables the EDM dance loop.
		/// </summary>
		[Verb("Dance EDM")]
		public void SelectDanceEDM ()
		{
			this.animatorProxy.DanceEDM = true;
		}

		/// <summary>
		/// Enables the HipHop dance loop.
		/// </summary>
		[Verb("Dance HipHop")]
		public void SelectDanceHipHop ()
		{
			this.animatorProxy.DanceHipHop = true;
		}
		
		/// <summary>
		/// Enables the Robot dance loop.
		/// </summary>
		[Verb("Dance Robot")]
		public void SelectDanceRobot ()
		{
			this.animatorProxy.DanceRobot = true;
		}

		/// <summary>
		/// Plays the selected move.
		/// </summary>
		[Verb("Play Selected Move")]
		public void PlaySelectedMove ()
		{
			PlayMove(this.SelectedMove);
		}

		/// <summary>
		/// Plays the move for the given number. The numbers go from -1 to 8.
		/// </summary>
		public void PlayMove (int move)
		{
			// Each case from 1 to 8 clears Idle and the other seven move flags before raising its
			// own, so exactly one move flag ends true; for example, PlayMove(3) leaves only Move3
			// set. Case -1 clears all eight but leaves Idle untouched, and 0 or any value outside
			// -1 to 8 matches no case and changes nothing.
			switch (move)
			{
			case (-1):
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = false;
				break;
			case 1:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = false;
				// The chosen flag is raised last, after all competing flags are already false.
				this.animatorProxy.Move1 = true;
				break;
			case 2:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = false;
				this.animatorProxy.Move2 = true;
				break;
			case 3:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = false;
				this.animatorProxy.Move3 = true;
				break;
			case 4:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = false;
				this.animatorProxy.Move4 = true;
				break;
			case 5:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = false;
				this.animatorProxy.Move5 = true;
				break;
			case 6:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = false;
				this.animatorProxy.Move6 = true;
				break;
			case 7:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move8 = false;
				this.animatorProxy.Move7 = true;
				break;
			case 8:
				this.animatorProxy.Idle = false;
				this.animatorProxy.Move1 = false;
				this.animatorProxy.Move2 = false;
				this.animatorProxy.Move3 = false;
				this.animatorProxy.Move4 = false;
				this.animatorProxy.Move5 = false;
				this.animatorProxy.Move6 = false;
				this.animatorProxy.Move7 = false;
				this.animatorProxy.Move8 = true;
				break;
			}
		}

		/// <summary>
		/// Plays the failure animation.
		/// </summary>
		[Verb("Play Failure")]
		public void PlayFailure ()
		{
			// Unlike the other one-shot verbs, this does not clear the move flags, so a running
			// move flag stays set alongside Failure.
			this.animatorProxy.Idle = false;
			this.animatorProxy.Failure = true;
		}

		/// <summary>
		/// Plays the success animation.
		/// </summary>
		[Verb("Play Success")]
		public void PlaySuccess ()
		{
			// Also leaves move flags as they were, and Success is never reset by any method here.
			this.animatorProxy.Idle = false;
			this.animatorProxy.Success = true;
		}

		/// <summary>
		/// Plays the idle animation.
		/// </summary>
		[Verb("Play Idle")]
		public void PlayIdle ()
		{
			// PlayMove(-1) does not touch Idle, so it is set explicitly afterwards; Failure is the
			// only outcome flag this resets.
			this.PlayMove(-1);
			this.animatorProxy.Failure = false;
			this.animatorProxy.Idle = true;
		}

		/// <summary>
		/// Plays the victory animation.
		/// </summary>
		[Verb("Play Victory")]
		public void PlayVictory ()
		{
			// Same pattern as the verbs below: clear moves, drop Idle, raise the single animation
			// flag.
			this.PlayMove(-1);
			this.animatorProxy.Idle = false;
			this.animatorProxy.Victory = true;
		}

		/// <summary>
		/// Plays the defeat animation.
		/// </summary>
		[Verb("Play Defeat")]
		public void PlayDefeat ()
		{
			this.PlayMove(-1);
			this.animatorProxy.Idle = false;
			this.animatorProxy.Defeat = true;
		}

		/// <summary>
		/// Plays the exhausted loop.
		/// </summary>
		[Verb("Play Exhaust")]
		public void PlayExhaust ()
		{
			this.PlayMove(-1);
			this.animatorProxy.Idle = false;
			this.animatorProxy.Exhausted = true;
		}

		/// <summary>
		/// Plays the intro animation.
		/// </summary>
		[Verb("Play Intro")]
		public void PlayIntro ()
		{
			this.PlayMove (-1);
			this.animatorProxy.Idle = false;
			this.animatorProxy.Intro = true;
		}

		/// <summary>
		/// Plays the switch in animation.
		/// </summary>
		[Verb("Play SwitchIn")]
		public void PlaySwitchIn ()
		{
			this.PlayMove (-1);
			this.animatorProxy.Idle = false;
			this.animatorProxy.SwitchIn = true;
		}

		/// <summary>
		/// Plays the switch out animation.
		/// </summary>
		[Verb("Play SwitchOut")]
		public void PlaySwitchOut ()
		{
			this.PlayMove (-1);
			this.animatorProxy.Idle = false;
			this.animatorProxy.SwitchOut = true;
		}

		/// <summary>
		/// Toggles the mirror on.
		/// </summary>
		[Verb("Mirror ON")]
		public void ToggleMirrorOn ()
		{
			this.ToggleMirror(true);
		}

		/// <summary>
		/// Toggles the mirror off.
		/// </summary>
		[Verb("Mirror OFF")]
		public void ToggleMirrorOff ()
		{
			this.ToggleMirror(false);
		}

		/// <summary>
		/// Toggles the mirror.
		/// </summary>
		public void ToggleMirror (bool toggle)
		{
			// Shared by both mirror verbs, which differ only in the value passed.
			this.animatorProxy.Mirror = toggle;
		}

		/// <summary>
		/// Sets the scale for the character.
		/// </summary>
		[Verb("Set Scale")]
		public void SetScale ()
		{
			// Applies the inspector value; OnStart uses the overload directly with 1.
			this.SetScale(this.SelectedScale);
		}

		/// <summary>
		/// Sets the scale for the character.
		/// </summary>
		public void SetScale (float scale)
		{
			this.animatorProxy.Scale = scale;
		}

	}
}
