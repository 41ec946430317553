using System.Collections.Generic;
using Ixtarex.Engine;

#pragma warning disable 0414
namespace Game
{
	/// <summary>
	/// The game's character expressed with AnimationRig / AnimatorComponent.
	/// </summary>
	public class GameplayCharacterAnimatorProxy
	{
		/// <summary>
		/// The cached animator component
		/// </summary>
		public AnimatorComponent animator;

		/// <summary>
		/// Cached indexes for the dance move variables
		/// </summary>
		int danceEDMHandle, danceHipHopHandle, danceRobotHandle;
		/// <summary>
		/// Cached index for the failure variable
		/// </summary>
		int failureHandle;
		/// <summary>
		/// Cached index for the success variable
		/// </summary>
		int successHandle;
		/// <summary>
		/// Cached index for the idle variable
		/// </summary>
		int idleHandle;
		/// <summary>
		/// Cached index for the mirror variable
		/// </summary>
		int mirrorHandle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int moveHandle;
		/// <summary>
		/// Cached index for the move string variable
		/// </summary>
		int moveStringHandle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move1Handle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move2Handle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move3Handle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move4Handle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move5Handle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move6Handle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move7Handle;
		/// <summary>
		/// Cached index for the move variable
		/// </summary>
		int move8Handle;
		/// <summary>
		/// Cached index for the victory variable
		/// </summary>
		int victoryHandle;
		/// <summary>
		/// Cached index for the defeat variable
		/// </summary>
		int defeatHandle;
		/// <summary>
		/// Cached index for the exhausted variable
		/// </summary>
		int exhaustedHandle;

		/// <summary>
		/// Cached index for the intro variable
		/// </summary>
		int introHandle;
		/// <summary>
		/// Cached index for the switch in variable
		/// </summary>
		int switchInHandle;
		/// <summary>
		/// Cached index for the switch out variable
		/// </summary>
		int switchOutHandle;
		/// <summary>
		/// Cached index for the scale variable
		/// </summary>
		int scaleHandle;

		/// <summary>
		/// Continue flow event
		/// </summary>
		public event System.EventHandler ContinueEvent;
		/// <summary>
		/// Failure event
		/// </summary>
		public event System.EventHandler FailureEvent;
		/// <summary>
		/// Success event
		/// </summary>
		public event System.EventHandler SuccessEvent;
		/// <summary>
		/// Idle event
		/// </summary>
		public event System.EventHandler IdleEvent;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move1Event;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move2Event;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move3Event;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move4Event;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move5Event;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move6Event;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move7Event;
		/// <summary>
		/// Move event
		/// </summary>
		public event System.EventHandler Move8Event;
		/// <summary>
		/// Victory event
		/// </summary>
		public event System.EventHandler VictoryEvent;
		/// <summary>
		/// Defeat event
		/// </summary>
		public event System.EventHandler DefeatEvent;
		/// <summary>
		/// Exhausted event
		/// </summary>
		public event System.EventHandler ExhaustedEvent;

		/// <summary>
		/// Intro event
		/// </summary>
		public event System.EventHandler IntroEvent;
		/// <summary>
		/// Switch in event
		/// </summary>
		public event System.EventHandler SwitchInEvent;
		/// <summary>
		/// Switch out event
		/// </summary>
		public event System.EventHandler SwitchOutEvent;

		/// <summary>
		/// Victory end event
		/// </summary>
		public event System.EventHandler OnVictoryEndEvent;
		/// <summary>
		/// Defeat end event
		/// </summary>
		public event System.EventHandler OnDefeatEndEvent;
		/// <summary>
		/// Exhausted end event
		/// </summary>
		public event System.EventHandler OnExhaustedEndEvent;

		/// <summary>
		/// SwitchOut end event
		/// </summary>
		public event System.EventHandler OnSwitchOutEndEvent;
		/// <summary>
		/// SwitchIn end event
		/// </summary>
		public event System.EventHandler OnSwitchInEndEvent;
		/// <summary>
		/// Intro end event
		/// </summary>
		public event System.EventHandler OnIntroEndEvent;

		/// <summary>
		/// A boolean to activate the dance EDM procedure on the character
		/// </summary>
		public bool DanceEDM { set { animator.SetBoolValue(danceEDMHandle, value); } }
		/// <summary>
		/// A boolean to activate the dance HipHop procedure on the character
		/// </summary>
		public bool DanceHipHop { set { animator.SetBoolValue(danceHipHopHandle, value); } }
		/// <summary>
		/// A boolean to activate the dance Robot procedure on the character
		/// </summary>
		public bool DanceRobot { set { animator.SetBoolValue(danceRobotHandle, value); } }

		/// <summary>
		/// A boolean to activate the failure procedure on the character
		/// </summary>
		public bool Failure { set { animator.SetBoolValue(failureHandle, value); } }
		/// <summary>
		/// A boolean to activate the success procedure on the character
		/// </summary>
		public bool Success { set { animator.SetBoolValue(successHandle, value); } }
		/// <summary>
		/// A boolean to activate the idle procedure on the character
		/// </summary>
		public bool Idle { set { animator.SetBoolValue(idleHandle, value); } }
		/// <summary>
		/// A boolean to mirror the character's move
		/// </summary>
		public bool Mirror { set { animator.SetBoolValue(mirrorHandle, value); } }
		/// <summary>
		/// A integer to change the move of the character
		/// </summary>
		public int Move { set { animator.SetIntValue(moveHandle, value); } }
		/// <summary>
		/// A string to change the move of the character, Only available after Beta
		/// </summary>
		public string MoveString { set { animator.SetStringValue(moveStringHandle, value); } }
		/// <summary>
		/// A boolean to to activate the move 1 procedure on the character
		/// </summary>
		public bool Move1 { set { animator.SetBoolValue(move1Handle, value); } }
		/// <summary>
		/// A boolean to to activate the move 2 procedure on the character
		/// </summary>
		public bool Move2 { set { animator.SetBoolValue(move2Handle, value); } }
		/// <summary>
		/// A boolean to to activate the move 3 procedure on the character
		/// </summary>
		public bool Move3 { set { animator.SetBoolValue(move3Handle, value); } }
		/// <summary>
		/// A boolean to to activate the move 4 procedure on the character
		/// </summary>
		public bool Move4 { set { animator.SetBoolValue(move4Handle, value); } }
		/// <summary>
		/// A boolean to to activate the move 5 procedure on the character
		/// </summary>
		public bool Move5 { set { animator.SetBoolValue(move5Handle, value); } }
		/// <summary>
		/// A boolean to to activate the move 6 procedure on the character
		/// </summary>
		public bool Move6 { set { animator.SetBoolValue(move6Handle, value); } }
		/// <summary>
		/// A boolean to to activate the move 7 procedure on the character
		/// </summary>
		public bool Move7 { set { animator.SetBoolValue(move7Handle, value); } }
		/// <summary>
		/// A boolean to to activate the move 8 procedure on the character
		/// </summary>
		public bool Move8 { set { animator.SetBoolValue(move8Handle, value); } }

		/// <summary>
		/// A boolean to activate the victory procedure on the character
		/// </summary>
		public bool Victory { set { animator.SetBoolValue(victoryHandle, value); } }
		/// <summary>
		/// A boolean to activate the defeat procedure on the character
		/// </summary>
		public bool Defeat { set { animator.SetBoolValue(defeatHandle, value); } }
		/// <summary>
		/// A boolean to activate the exhausted procedure on the character
		/// </summary>
		public bool Exhausted { set { animator.SetBoolValue(exhaustedHandle, value); } }

		/// <summary>
		/// A boolean to activate the intro procedure on the character
		/// </summary>
		public bool Intro { set { animator.SetBoolValue(introHandle, value); } }
		/// <summary>
		/// A boolean to activate the switchIn procedure on the character
		/// </summary>
		public bool SwitchIn { set { animator.SetBoolValue(switchInHandle, value); } }
		/// <summary>
		/// A boolean to activate the switch out procedure on the character
		/// </summary>
		public bool SwitchOut { set { animator.SetBoolValue(switchOutHandle, value); } }
		/// <summary>
		/// A float to set the scale of the character
		/// </summary>
		public float Scale { set { animator.SetFloatValue(scaleHandle, value); } }


		/// <summary>
		/// Initializes a new instance of the class with the given definition
		/// </summary>
		/// <param name="animator">The animator to use as proxy</param>
		public GameplayCharacterAnimatorProxy(AnimatorComponent animator)
		{
			// Every variable index is looked up by name once here, so the setters below only pass
			// a cached index to the animator.
			this.animator = animator;

			danceEDMHandle = animator.GetVariableIndex("Dance_EDM");
			danceHipHopHandle = animator.GetVariableIndex("Dance_HipHop");
			danceRobotHandle = animator.GetVariableIndex("Dance_Robot");
			failureHandle = animator.GetVariableIndex("Failure");
			successHandle = animator.GetVariableIndex("Success");
			idleHandle = animator.GetVariableIndex("Idle");
			mirrorHandle = animator.GetVariableIndex("Mirror");
			moveHandle = animator.GetVariableIndex("Move");
			moveStringHandle = animator.GetVariableIndex("MoveString");
			move1Handle = animator.GetVariableIndex("Move_1");
			move2Handle = animator.GetVariableIndex("Move_2");
			move3Handle = animator.GetVariableIndex("Move_3");
			move4Handle = animator.GetVariableIndex("Move_4");
			move5Handle = animator.GetVariableIndex("Move_5");
			move6Handle = animator.GetVariableIndex("Move_6");
			move7Handle = animator.GetVariableIndex("Move_7");
			move8Handle = animator.GetVariableIndex("Move_8");
			victoryHandle = animator.GetVariableIndex("Victory");
			defeatHandle = animator.GetVariableIndex("Defeat");
			exhaustedHandle = animator.GetVariableIndex("Exhausted");
			introHandle = animator.GetVariableIndex("Intro");
			// The switch-in and switch-out properties map to the animator variables named SwitchOn
			// and SwitchOff.
			switchInHandle = animator.GetVariableIndex("SwitchOn");
			switchOutHandle = animator.GetVariableIndex("SwitchOff");
			scaleHandle = animator.GetVariableIndex("Scale");

			// The subscription keeps this proxy reachable from the animator until Dispose removes
			// it.
			animator.EventHandlers += OnEvent;
		}

		/// <summary>
		/// Detaches from the animator's events and releases the animator reference.
		/// </summary>
		public void Dispose()
		{
			// A second Dispose call does nothing because animator is already null. After Dispose,
			// every setter and SetDictionaries dereferences a null animator.
			if (animator != null)
			{
				animator.EventHandlers -= OnEvent;
				// Clearing the reference drops this proxy's link to the animator once the handler
				// is removed.
				animator = null;
			}
		}

		private void OnEvent(object sender, AnimatorEventArgs animatorEvent)
		{
			// Any name ending in "End" goes only to OnEndEvent, so such a name can never reach the
			// cases below.
			if (animatorEvent.Name.EndsWith("End"))
			{
				OnEndEvent(animatorEvent.Name);
				return;
			}
			// Event names with no matching case are ignored. Intro, SwitchOn and SwitchOff names
			// raise the Intro, SwitchIn and SwitchOut events.
			switch (animatorEvent.Name)
			{
				case "Continue":
					// Every event is raised with this proxy as sender and null event args.
					ContinueEvent?.Invoke(this, null);
					break;
				case "Failure":
					FailureEvent?.Invoke(this, null);
					break;
				case "Success":
					SuccessEvent?.Invoke(this, null);
					break;
				case "Idle":
					IdleEvent?.Invoke(this, null);
					break;
				case "Move_1":
					Move1Event?.Invoke(this, null);
					break;
				case "Move_2":
					Move2Event?.Invoke(this, null);
					break;
				case "Move_3":
					Move3Event?.Invoke(this, null);
					break;
				case "Move_4":
					Move4Event?.Invoke(this, null);
					break;
				case "Move_5":
					Move5Event?.Invoke(this, null);
					break;
				case "Move_6":
					Move6Event?.Invoke(this, null);
					break;
				case "Move_7":
					Move7Event?.Invoke(this, null);
					break;
				case "Move_8":
					Move8Event?.Invoke(this, null);
					break;
				case "Victory":
					VictoryEvent?.Invoke(this, null);
					break;
				case "Defeat":
					DefeatEvent?.Invoke(this, null);
					break;
				case "Exhausted":
					ExhaustedEvent?.Invoke(this, null);
					break;
				case "Intro":
					IntroEvent?.Invoke(this, null);
					break;
				case "SwitchOn":
					SwitchInEvent?.Invoke(this, null);
					break;
				case "SwitchOff":
					SwitchOutEvent?.Invoke(this, null);
					break;
			}
		}

		private void OnEndEvent(string eventName)
		{
			// End names carry an "On" prefix. The switch names use the SwitchOff and SwitchOn
			// spelling but raise the SwitchOut and SwitchIn end events.
			switch (eventName)
			{
				case "OnVictoryEnd":
					OnVictoryEndEvent?.Invoke(this, null);
					break;
				case "OnDefeatEnd":
					OnDefeatEndEvent?.Invoke(this, null);
					break;
				case "OnExhaustedEnd":
					OnExhaustedEndEvent?.Invoke(this, null);
					break;
				case "OnSwitchOffEnd":
					OnSwitchOutEndEvent?.Invoke(this, null);
					break;
				case "OnSwitchOnEnd":
					OnSwitchInEndEvent?.Invoke(this, null);
					break;
				case "OnIntroEnd":
					OnIntroEndEvent?.Invoke(this, null);
					break;
			}
		}

		/// <summary>
		/// Passes the list straight to the animator.
		/// </summary>
		public void SetDictionaries(List<string> dictionaries)
		{
			animator.Dictionaries = dictionaries;
		}

	}
}
#pragma warning restore 0414
