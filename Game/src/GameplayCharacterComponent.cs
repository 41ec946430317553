/*
 * Keeps a character's bone lookup and bot AI component in one place. BuildBoneMap fills BoneMap
 * from the first active BeatToBoneLoaderComponent's beat-to-bone table, resolving each listed bone
 * name, and its mirror, under Model. Model must therefore be assigned before BuildBoneMap runs.
 * SwitchAI and RemoveAI keep the AIComponent reference in step with the GameplayBotAIComponent
 * attached to the same GameObject.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using Game.Gameplay.Beat2Bone;
using System.Linq;

using Ixtarex.Aspects;namespace Game.Gameplay
{
    public class GameplayCharacterComponent : Component, IFastAccess
    {
        /// <summary>
        /// Keyed by bone name; filled only by BuildBoneMap, which clears it first, so each rebuild
        /// reflects the current table and Model.
        /// </summary>
        public Dictionary<string, GameObject> BoneMap { get; private set; } = new Dictionary<string, GameObject>();

        public string PlayerId { get; set; }

        public GameplayCharacterAnimatorComponent Animator { get; set; }

        public GameplayBotAIComponent AIComponent { get; set; }

        public GameObject Model { get; set; }


        public void BuildBoneMap()
        {
            BoneMap.Clear();

            BeatToBoneLoaderComponent beat2boneLoader = World.EnumerateActiveComponents<BeatToBoneLoaderComponent>().FirstOrDefault();
            // Both the bone and mirror columns feed the map, so a bone used only as a mirror is
            // still resolved.
            BeatToBoneDataCollection beat2boneDatas = beat2boneLoader.GetTable<BeatToBoneDataCollection>(BeatToBoneLoaderComponent.BeatToBoneTableName);
            
            foreach (BeatToBoneData beat2boneData in beat2boneDatas)
            {
                AddBone(beat2boneData.BoneName);
                AddBone(beat2boneData.MirrorBoneName);
            }
        }

        private void AddBone(string boneName)
        {
            // Null names are skipped, and a name seen twice keeps its first lookup, so a table
            // that repeats bones cannot make Add throw.
            if (boneName != null && !BoneMap.ContainsKey(boneName))
            {
                BoneMap.Add(boneName, Model.GetChildByName(boneName, true));
            }
        }

        public void SwitchAI(BOT_AI_TYPE aiType)
        {
            if(AIComponent != null)
            {
                // Asking for the type already running keeps the existing component and its state,
                // rather than recreating it.
                if(AIComponent.BotType == aiType)
                {
                    return;
                }
                // The old component is removed before the new one is added, which leaves at most
                // one bot AI component from this path.
                GameObject.RemoveComponents<GameplayBotAIComponent>();
            }

            switch(aiType)
            {
                case BOT_AI_TYPE.MIRROR: AIComponent = GameObject.AddComponent<GameplayMirrorBotAIComponent>(); break;
                case BOT_AI_TYPE.RANDOM_FULL: AIComponent = GameObject.AddComponent<GameplayRandomBotAIComponent>(); break;
                case BOT_AI_TYPE.RANDOM_PER_TURN: AIComponent = GameObject.AddComponent<GameplayRandomTurnBotAIComponent>(); break;
                case BOT_AI_TYPE.RANDOM_PER_STAGE: AIComponent = GameObject.AddComponent<GameplayRandomStageBotAIComponent>(); break;
                // Unlisted enum values fall back to the base GameplayBotAIComponent.
                default: AIComponent = GameObject.AddComponent<GameplayBotAIComponent>(); break;
            }
        }

        public void RemoveAI()
        {
            GameObject.RemoveComponents<GameplayBotAIComponent>();
            AIComponent = null;
        }

    }
}
