using System;
using Ixtarex.VSS;
using Ixtarex.Engine;
using System.Linq;

namespace Game.Gameplay
{
	[Aspects.FastAccess]
	public class GameplayVssManagerComponent : GameVssManagerComponent
	{
		// Started gameplay progress (VSS starts)
		bool started = false;
		DateTime startTime;
		
		bool debugOn = false;

		MusicData currentMusicData = null;
		ulong vssParameterIds;

		/// <summary>
		/// Mark true to mute only beat SFXs and nothing else.
		/// </summary>
		[Aspects.FastAccessitem]
		public bool MuteBeat { get; set; } = false;

		/// <summary>
		/// Returns true if the gameplay has been started.
		/// </summary>
		[Aspects.FastAccessitem]
		public bool HasStarted { get { return started; } }

		public override void OnStart()
		{

			base.OnStart();

			// Combines the parameter flags to register and read; they are converted to the ulong
			// mask that the sound framework calls take.
			var e = ContainerParameters.None | ContainerParameters.Progress;
			vssParameterIds = (ulong)System.Convert.ChangeType(e, typeof(ulong));
		}

		public override void OnStop()
		{
			base.OnStop();
			// Stopping the component also ends the battle music, then clears the started flag.
			PlayEndBattleMusic();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
		}
		
		// Starts the game audio.
		public void StartMusic(string musicId = null)
		{
			// Only start sound if enabled
			if (!Enabled)
				return;
			// Marked started even when no music plays, so Time falls back to the system clock from
			// this moment.
			started = true;
			startTime = DateTime.Now;

			// With no music id or muted music, debug timing is used and no audio action starts.
			if (String.IsNullOrEmpty(musicId) || MuteMusic)
			{
				debugOn = true;
				return;
			}

			currentMusicData = World.SceneComponents.GetComponent<StageListComponent>().GetMusicData(musicId);
			if (currentMusicData != null && globalAudioActor != null)
			{
				globalAudioActor.StartAction(currentMusicData.StartActionName);

				// Register the progress indicator to the container
				bool registered = VoxSoundSystemFramework.AddVssExposedInternalParameters(globalAudioActor.Id, currentMusicData.Container, vssParameterIds);
				// If registering the progress parameter fails, Time reads the system clock instead
				// of the audio position.
				debugOn = !registered;
			}
			else
			{
				debugOn = true;
				return;

			}
		}

		public void PlayEndBattleMusic()
		{

			// Only stop if the gameplay was started, otherwise there are VSS bugs
			// Like when player does nothing and loses (didn't need to start gameplay for it)
			if (!MuteMusic && currentMusicData != null && started && globalAudioActor != null)
			{
				// Clients play the win or lose action for the local player; the server only sends
				// the music stop action.
				if (!World.IsServer())
				{
					var isLocalWinner = World.LevelComponents.GetComponent<GameplayManagerComponent>().IsLocalPlayerWinner();
					var audioSettings = World.EnumerateActiveComponents<GameplayAudioSettingsComponent>().FirstOrDefault();
					var action = isLocalWinner ? audioSettings.WinBattleAction : audioSettings.LoseBattleAction;
					globalAudioActor.StartAction(action);
				}
				else
				{
					globalAudioActor.StartAction(currentMusicData.StopActionName);
				}

				// Unregister the progress indicator to the container
				VoxSoundSystemFramework.RemoveVssExposedInternalParameters(globalAudioActor.Id, currentMusicData.Container, vssParameterIds);
			}
			// Cleared even when no audio action ran, so Time returns the default value afterwards.
			started = false;
		}

		// Returns the game time (elapsed VSS audio Time)
		[Aspects.FastAccessitem]
		public new Time Time
		{
			get
			{
				// Before start or after end, the default time is returned.
				if (!started)
					return default;

				float vssTime = 0f;
				if (!MuteMusic && !debugOn && currentMusicData != null)
				{
					// Current Audio position reading for VSS response
					bool positionRead = VoxSoundSystemFramework.GetVssInternalParameterValue(globalAudioActor.Id, currentMusicData.Container, vssParameterIds, out vssTime);
					// When reading the audio position fails, falls through to the system clock
					// measured from StartMusic.
					if (positionRead)
						return Time.FromSeconds(vssTime);
				}

				// Current System time for debug
				vssTime = (float)(DateTime.Now - startTime).TotalSeconds;
				return Time.FromSeconds(vssTime);
			}
		}
	}
}
