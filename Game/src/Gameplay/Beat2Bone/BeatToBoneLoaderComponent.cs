/*
 * Loads per-music bone presets and applies them to beat actions. LoadTemplates reads a template
 * object for a music id and dico, stores its preset set under the dico name, and raises
 * OnLoadEnded. SetAnimationBone later looks up that dico's presets and builds a preset id from the
 * action's animation timing. It copies the bone position, name and mirror flag from the matching
 * preset onto the action.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;


namespace Game.Gameplay.Beat2Bone
{
    [Component("Game/Beat2Bone")]
    public class BeatToBoneLoaderComponent : TableComponent
    {
        public static string TemplatesFolderPath = "Templates/B2B/BonesPresets/";
        public static string BeatToBoneTableName = "BeatToBoneList";
        /// <summary>
        /// Keyed by dico name; LoadTemplates fills it and GetDicoPreset reads it.
        /// </summary>
        private Dictionary<string, BeatToBonePresetDicoInfo> PresetsByDico = new Dictionary<string, BeatToBonePresetDicoInfo>();

        public event EventHandler<B2BLoadedEventArgs> OnLoadEnded;

        public GameObject CharacterRoot { get; set; }
        BeatToBoneDataCollection beatToBoneDataCollection { get; set; }

        protected override void OnCreate()
        {
            base.OnCreate();
            // The bone table is looked up once at creation, so SetAnimationBone relies on OnCreate
            // having run.
            beatToBoneDataCollection = GetTable<BeatToBoneDataCollection>(BeatToBoneTableName);
        }

        public void LoadTemplates(string musicId, string dico)
        {
            // The path is the folder, then the music id, then the dico name with a .tx extension.
            string loadPath = TemplatesFolderPath + "/" + musicId + "/" + dico + ".tx";
            GameObject templateHolderGo = GameObject.AddGameObjectFromFile(loadPath);
            if (templateHolderGo != null)
            {
                BeatToBoneTemplateHolderComponent b2bTemplateHolder = templateHolderGo.GetComponent<BeatToBoneTemplateHolderComponent>();
                // Loading the same dico again replaces its earlier preset set.
                PresetsByDico[dico] = b2bTemplateHolder.PresetInfo;
            }
            // Raised whether or not the file produced an object, and always with null event data.
            OnLoadEnded?.Invoke(this, null);
        }

        // Sets the loaded animation preset on the action's animation bone component
        public void SetAnimationBone(BeatAction action, string dicoName)
        {
            BeatToBonePresetDicoInfo presetInfo = GetDicoPreset(dicoName);
            string boneName;

            if (presetInfo != null)
            {
                string animPresetId = GetDicoPresetId(action.Animation,action,dicoName);
                // A missing dico, an empty id or an id absent from the presets leaves the action
                // untouched.
                if (string.IsNullOrEmpty(animPresetId) || !presetInfo.Presets.ContainsKey(animPresetId))
                {
                    return;
                }

                BaseAnimationPreset preset = presetInfo.Presets[animPresetId];
                BeatToBoneData actionBoneData = beatToBoneDataCollection[action.AnimationBone.Id];

                if (actionBoneData != null)
                {
                    // A mirrored animation takes the mirror bone name, and that same name then
                    // selects the position from the preset.
                    boneName = action.Animation.IsMirror ? actionBoneData.MirrorBoneName : actionBoneData.BoneName;
                    action.AnimationBone.Position = preset.BonesPositions[boneName];
                    action.AnimationBone.Name = boneName;
                    action.AnimationBone.IsMirror = action.Animation.IsMirror;
                }
            }
        }

        public BeatToBonePresetDicoInfo GetDicoPreset(string dicoName)
        {
            if (PresetsByDico.ContainsKey(dicoName))
            {      
                return PresetsByDico[dicoName];                
            }
            return null;
        }

        private string GetDicoPresetId(BeatAnimation currentAnim, BeatAction action, string dicoName)
        {
            // The offset of the action from its animation start, read through the difference's
            // Milliseconds and rounded to a whole number.
            float animTime = (float)Math.Round((action.Time - currentAnim.Time).Milliseconds,0);

            string animPresetIdentifier = "move_" + currentAnim.AnimationId;

            // Example: dico "easy", animation id 3, offset 250 and mirrored gives
            // "easy_move_3_250mir".
            return dicoName + "_" + animPresetIdentifier + "_" + animTime + (currentAnim.IsMirror? "mir":"");
        }
    }
}
