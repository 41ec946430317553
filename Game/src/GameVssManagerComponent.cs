/*
 * Wraps the world's global audio actor component: setting MuteAll writes its MasterVolume variable
 * as 0 or 80, and named actions, including a configurable stop-music action, are forwarded to it.
 * The actor is looked up in OnStart, and until then every call does nothing.
 */
using Ixtarex.VSS;
using Ixtarex.Engine.Components;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game
{
    public class GameVssManagerComponent : TableComponent
    {
		[FastAccess] protected AudioGlobalActorComponent globalAudioActor;

        public bool MuteAll
        {
            get
            {
                return muteAll;
            }
            set
            {
                muteAll = value;
                float volValue = muteAll ? 0 : 80;
                globalAudioActor?.SetVariable("MasterVolume", volValue);
            }
        }

        public string StopMusicAction { get; set; } = "stop_ingame_music";
        public bool MuteMusic { get; set; } = false;
        [FastAccess] protected bool muteAll = false;

        public override void OnStart()
        {
            base.OnStart();

            globalAudioActor = World.GetGlobalComponent<AudioGlobalActorComponent>();
            // A mute set before OnStart only stored the flag, so it is applied here. When unmuted,
            // the actor's volume is left as it was.
            if(muteAll)
            {
                globalAudioActor?.SetVariable("MasterVolume", 0f);
            }
        }

        public void StartAction(string actionLabel)
        {
            globalAudioActor?.StartAction(actionLabel);
        }
        

        public void StopMusic()
        {
            globalAudioActor?.StartAction(StopMusicAction);
        }
    }
}
