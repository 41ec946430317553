/*
 * Carries the bone preset set that LoadTemplates reads from a loaded template object.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Gameplay.Beat2Bone
{
    public class BeatToBoneTemplateHolderComponent : Component
    {
        public BeatToBonePresetDicoInfo PresetInfo { get; set; } = null;

    }
}
