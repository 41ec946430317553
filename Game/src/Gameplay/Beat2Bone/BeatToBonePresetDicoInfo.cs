/*
 * Holds the presets captured for one dictionary, keyed by preset id, and event arguments that pass
 * such a set to handlers.
 */
using System;
using System.Collections.Generic;

namespace Game.Gameplay.Beat2Bone
{
    public class BeatToBonePresetDicoInfo
    {
        public Dictionary<string, BaseAnimationPreset> Presets = new Dictionary<string, BaseAnimationPreset>();
    }

    public class B2BLoadedEventArgs : EventArgs
    {
        public BeatToBonePresetDicoInfo PresetInfo { get; set; } = null;

        public B2BLoadedEventArgs( BeatToBonePresetDicoInfo presetInfo)
        {
            PresetInfo = presetInfo;
        }
    }

}
