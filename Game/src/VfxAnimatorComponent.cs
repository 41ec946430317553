/*
 * Plays a three-phase effect on an EmbeddedAnimatorComponent using clips named start, loop and
 * end. OnCreate resolves the animator and the clip indices and subscribes AnimatorEvent. OnStart
 * triggers the start clip, and each clipEnd event advances the state: Start goes to Loop, or
 * straight to End when there is no loop clip. TriggerEnd moves to the end clip at once, or, when
 * WaitForLoopEndToSwitchToEndClip is set during Loop, stops looping and lets the next clipEnd
 * switch to End. A missing clip leaves the state where it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.Math;
using Ixtarex.Templates;
using System.ComponentModel;
using Ixtarex.Util;

namespace Game
{
	[Component("Util/Vfx Animator", false)]
	[KeepInHeadlessMode(false)]
	public class VfxAnimatorComponent : Component
	{
		#region Inspector Exposed Fields
		/// <summary>
		/// When true, TriggerEnd during Loop lets the current loop pass finish before the end clip
		/// plays.
		/// </summary>
		public bool WaitForLoopEndToSwitchToEndClip { get; set; } = false;
		#endregion

		/// <summary>
		/// Can be assigned before OnCreate; otherwise OnCreate guesses it from the object's
		/// components.
		/// </summary>
		public EmbeddedAnimatorComponent Animator {get; set;} = null;
		int selectedRemapType = 0;

		#region Events
		public event Action<VfxAnimatorComponent> AnimationEndedEvent;
		public event VfxAnimatorComponent.ChangedRemapType VfxAnimatorComponent_ChangedRemapType;

		[Browsable(false)]
		public Dictionary<string, int> SelectedRemap_Values
		{
			get
			{
				// A new dictionary is built on each read; it maps the choice labels to the values
				// stored in SelectedRemapType.
				return new Dictionary<string, int> { { "None", 0 }, { "Fingers To Hands, Toes To Feet", 1 } };
			}
		}

		public delegate void ChangedRemapType(VfxAnimatorComponent sender);
		#endregion

		[Choice("SelectedRemap_Values")]
		public int SelectedRemapType { 
			get
			{
				return selectedRemapType;
			}
			set
			{
				// The event fires on every assignment, even when the value is unchanged.
				selectedRemapType = value;
				VfxAnimatorComponent_ChangedRemapType?.Invoke(this);
			}
		}

		public enum State
		{
			Start = 0,
			Loop = 1,
			WaitForLoopEnd = 2,
			End = 3
		}

		readonly string startClipName = "start";
		readonly string loopClipName = "loop";
		readonly string endClipName = "end";
		/// <summary>
		/// The code treats -1 as "no such clip" and checks it before each switch.
		/// </summary>
		int startClipIndex = -1;
		int loopClipIndex = -1;
		int endClipIndex = -1;
		Action _destroyDelegate;

		public Action DestroyDelegate
		{
			get
			{
				return _destroyDelegate;
			}
			set
			{
				// Assigning null installs a default that destroys the owning GameObject.
				_destroyDelegate = value ?? (() => GameObject.Destroy());
			}
		}

		State currentState;
		[TemplateIgnoreAttribute(true)]
		[Browsable(false)]
		public State CurrentState
		{
			get { return this.currentState;}
			private set { this.NotifySet(ref this.currentState, value);}
		}

		protected override void OnCreate ()
		{
			base.OnCreate ();
			
			// Skipped when an animator was assigned beforehand.
			if (Animator == null)
				Animator = GuessCorrectAnimator ();
			// Without an animator, the indices stay -1 and no event handler is attached.
			if (Animator == null)
				return;
			this.startClipIndex = Animator.GetClipIndex (this.startClipName);
			this.loopClipIndex = Animator.GetClipIndex (this.loopClipName);
			this.endClipIndex = Animator.GetClipIndex (this.endClipName);
			this.Animator.EventHandlers += this.AnimatorEvent;
			// autodestruction
			this.DestroyDelegate = () => GameObject.Destroy();
		}

		public override void OnStart ()
		{
			base.OnStart();
			
			// Plays the start clip; its clipEnd then switches to the loop clip.
			if (this.Animator != null)
			{
				TriggerStart();
				this.Animator.FakeUpdate(0);
			}
			// Objects whose name contains "Trail" get remap type 1, which also raises the change
			// event.
			if (base.GameObject.Name.Contains("Trail"))
			{
				SelectedRemapType = 1;
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy ();

			if (this.Animator != null)
				this.Animator.EventHandlers -= this.AnimatorEvent;
		}

		public void TriggerStart ()
		{
			this.Animator.CurrentClip = this.startClipIndex;
			this.Animator.Loop = false;
			this.CurrentState = State.Start;
		}

		public void TriggerEnd ()
		{
			// Repeated calls after the end clip starts do nothing.
			if (this.CurrentState == State.End) return;
			if (this.CurrentState == State.Loop && this.WaitForLoopEndToSwitchToEndClip)
			{
				// The loop clip keeps playing to its end; AnimatorEvent then picks the end clip
				// from WaitForLoopEnd.
				this.Animator.Loop = false;
				this.CurrentState = State.WaitForLoopEnd;
			}
			else
			{
				if (this.endClipIndex != -1)
				{
					this.Animator.CurrentClip = this.endClipIndex;
					this.Animator.Loop = false;
					this.CurrentState = State.End;
				}
				else
				{
					// With no end clip the state is left unchanged, so a Loop keeps looping.
					return;
				}
			}
		}

		EmbeddedAnimatorComponent GuessCorrectAnimator()
		{
			EmbeddedAnimatorComponent result = null;			
			// Returns the single EmbeddedAnimatorComponent, or null when there are none or more
			// than one.
			foreach (var animator in this.GameObject.AllComponents.OfType<EmbeddedAnimatorComponent>())
			{
				if (result != null)
					return null;
				result = animator;
			}
			return result;
		}

		private void AnimatorEvent (object sender, AnimatorEventArgs e)
		{
			// Only clip-end events advance the state; Loop has no case, so clipEnd while looping
			// is ignored.
			if (e.Name != "clipEnd") return;
			switch (this.CurrentState)
			{
			case State.Start:
				if (this.loopClipIndex != -1)
				{
					this.Animator.CurrentClip = this.loopClipIndex;
					this.Animator.Loop = true;
					this.CurrentState = State.Loop;
				}
				else
				{
					// With no loop clip, the effect goes straight from start to end.
					if (this.endClipIndex != -1)
					{
						this.Animator.CurrentClip = this.endClipIndex;
						this.Animator.Loop = false;
						this.CurrentState = State.End;
					}
					else
					{
						return;
					}
				}
				break;

			case State.WaitForLoopEnd: 
				if (this.endClipIndex != -1)
				{
					this.Animator.CurrentClip = this.endClipIndex;
					this.Animator.Loop = false;
					this.CurrentState = State.End;
				}
				else
				{
					return;
				}
				break;

			case State.End:
				break;
			}
		}
		
		void Destroy()
		{
			// Posting to the world context runs the ended event and then the destroy delegate
			// later rather than inside the current call.
			this.World.Context.Post(x => 
			{
				this.AnimationEndedEvent?.Invoke(this);
				this.DestroyDelegate?.Invoke();
			}, null);
		}
	}
}
