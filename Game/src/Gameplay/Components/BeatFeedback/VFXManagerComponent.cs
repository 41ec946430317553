/*
 * Attaches named visual effects to bones of the current player's character and starts or ends them
 * on request. OnStart caches the gameplay manager and launches a background task that polls until
 * the player's character component exists. That task then registers every VfxAnimatorComponent on
 * this GameObject under its GameObject name. Registering an effect loads its remap table, chosen
 * by the effect's SelectedRemapType, and reloads it when that selection changes. Play reparents an
 * effect to a bone, swapped through the remap table when a mapping exists, and triggers it; Stop
 * triggers its end.
 */
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Util;
using System.Threading.Tasks;

namespace Game.Gameplay.Components.BeatFeedback
{
    [Component("Game/BeatFeedback", false)]
    public class VFXManagerComponent : TableComponent
    {
        #region Fields

        /// <summary>
        /// Cached gameplay manager, fetched at start
        /// </summary>
        GameplayManagerComponent gmpManager = null;
        private GameplayCharacterComponent charComp = null;
        private Dictionary<string, VfxAnimatorComponent> visualFeedbacks = new Dictionary<string, VfxAnimatorComponent>();
        Dictionary<string, VFXRemapDataCollection> vfxRemapDataCollection = new Dictionary<string, VFXRemapDataCollection>();
        /// <summary>
        /// Remap table names, selected by index through each effect's SelectedRemapType.
        /// </summary>
        public string[] VFXRemapTableNames = new string[] { "None", "FingerHandToeFootRemapList" };
        
        #endregion

        #region Properties

        public bool IsInitialized { get; private set; } = false;

        public IEnumerable<VfxAnimatorComponent> VisualFeedbacks
        {
            get { return this.visualFeedbacks.Values; }
        }

        #endregion

        #region Methods

        protected override void OnCreate()
        {
            base.OnCreate();
            this.UpdateOnPause = true;
        }

        public override void OnStart()
        {
            base.OnStart();

            gmpManager = base.World.LevelComponents.GetComponent<GameplayManagerComponent>();

            // The task is not awaited, so OnStart returns at once, and Play does nothing until the
            // character component is found.
            Ixtarex.Util.MoreAsync.FireAndForgetTask(initChCmp());
        }

        private async Task initChCmp()
        {
            charComp = null;
            // Polls every 100 milliseconds. The delay also runs once after the component is found,
            // so registration happens at least 100 ms after start.
            while (charComp == null)
            {
                charComp = gmpManager?.CurrentPlayer?.CharacterComponent;
                await Task.Delay(100);
            }

            RegisterThemAll();
        }

        public void LoadRemapTable(string vfxName,int remapType)
        {
            VFXRemapDataCollection vfxRemapData = null;
            // remapType must be a valid index into VFXRemapTableNames; this read sits outside the
            // try, so an out-of-range value throws.
            string remapType_ = this.VFXRemapTableNames[remapType];
            try
			{
                // A failing lookup is swallowed and a null table is ignored, so the effect keeps
                // whatever table it had before, or none.
                vfxRemapData = GetTable<VFXRemapDataCollection>(remapType_);
                if (vfxRemapData != null)
                {
                    this.vfxRemapDataCollection[vfxName] = vfxRemapData;
                }
            }
			catch (System.Exception)
			{
			}
            
        }

        /// <summary>
        /// Register scene visual feedbacks components
        /// </summary>
        private void RegisterThemAll()
        {
            foreach (VfxAnimatorComponent beatFeedback in GameObject.AllComponents.OfType<VfxAnimatorComponent>())
            {
                Register(beatFeedback);
            }
        }

        private void Register(VfxAnimatorComponent vfx)
        {
            // Effects are keyed by GameObject name, and a later effect with an already registered
            // name is ignored.
            if (vfx != null && !this.visualFeedbacks.ContainsKey(vfx.GameObject.Name))
            {
                this.visualFeedbacks.Add(vfx.GameObject.Name, vfx);
                // The handler reloads the remap table when the effect's selected remap type
                // changes; OnDestroy detaches it.
                vfx.VfxAnimatorComponent_ChangedRemapType += Vfx_VfxAnimatorComponent_ChangedRemapType;
                LoadRemapTable(vfx.GameObject.Name, vfx.SelectedRemapType);
            }
        }

        private void Vfx_VfxAnimatorComponent_ChangedRemapType(VfxAnimatorComponent sender)
        {
            LoadRemapTable(sender.GameObject.Name, sender.SelectedRemapType);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            //remove registered components
            foreach (VfxAnimatorComponent vfx in visualFeedbacks.Values)
            {
                vfx.VfxAnimatorComponent_ChangedRemapType -= Vfx_VfxAnimatorComponent_ChangedRemapType;
            }
            visualFeedbacks.Clear();

        }

        public bool RemapBone(string vfxName, string boneName, out GameObject remappedBone)
        {
            string remapToBone = "";
            VFXRemapDataCollection dataCollection = null;
            // Returns true only when this effect has a table, the table maps boneName, and the
            // character's BoneMap holds the target bone. For example, a row mapping "Finger" to
            // "Hand" yields the "Hand" node.
            if (vfxRemapDataCollection.TryGetValue(vfxName, out dataCollection))
            {
                remapToBone = dataCollection.GetVFXRemapData(boneName);
                GameObject outputNode = null;
                if (remapToBone != null)
                {
                    if (charComp?.BoneMap.TryGetValue(remapToBone, out outputNode) == true)
                    {
                        remappedBone = outputNode;
                        return true;
                    }
                    else
                    {
                        remappedBone = null;
                        return false;
                    }

                }
                else
                {
                    remappedBone = null;
                    return false;
                }
            }
            else
            {
                remappedBone = null;
                return false;
            }

        }

        public void Play(string name, string boneName)
        {
            GameObject boneNode = null;
            GameObject remappedBone = null;
            // The requested bone must exist in BoneMap even when a remap will replace it; unknown
            // effect names are ignored.
            if (charComp?.BoneMap.TryGetValue(boneName, out boneNode) == true)
            {
                VfxAnimatorComponent vfx;
                if (this.visualFeedbacks.TryGetValue(name, out vfx))
                {
                    if (RemapBone(name, boneName, out remappedBone))
                    {
                        // If the remap fails, the effect stays on the originally requested bone.
                        boneNode = remappedBone;
                    }
                    vfx.GameObject.Parent = boneNode;
                    vfx.TriggerStart();
                }
            }

        }

        public void Stop(string name)
        {
            VfxAnimatorComponent vfx;
            // Names that were never registered are ignored.
            if (this.visualFeedbacks.TryGetValue(name, out vfx))
            {
                vfx.TriggerEnd();
            }
        }

        #endregion
    }

}
