/*
 * Turns event IDs into sounds by looking each one up in its own map and starting the mapped action
 * on the world's GameVssManagerComponent.
 */
using Game;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System.Collections.Generic;
using UserInterface.GameExtensions;
using UserInterface.Gofers.Tracking;

namespace UserInterface.Gofers.Audio
{
    public class SFXTrigger : Gofer
    {
        /// <summary>
        /// Starts empty for each instance. Nothing here fills it from the registry.
        /// </summary>
        public Dictionary<string, string> EventToSoundID { get; set; } = new Dictionary<string, string>();

        public SFXTrigger()
        {

        }

        public void Play(string id)
        {
            // Does nothing when the node or the component is missing.
            this.Node?.GetComponent<GameVssManagerComponent>()?.StartAction(id);
        }

        public bool EventTriggered(string eventID)
        {
            // Returns true for every mapped ID, even when playback found no component.
            if (EventToSoundID.ContainsKey(eventID))
            {
                Play(EventToSoundID[eventID]);
                return true;
            }
            return false;
        }
    }
}
