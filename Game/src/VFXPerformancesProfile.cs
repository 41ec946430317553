using System.Linq;
using Ixtarex.Util;
using Ixtarex.Engine;
using Game;
using Ixtarex.Aspects;

namespace Game
{
    /// <summary>
    /// Enables or disables the game object holding the visual effects according to a global flag.
    /// The flag can be changed by the performance profile or from the console.
    /// </summary>
    [KeepInHeadlessMode( false ), Component( "Graphics/VFX Performances Profile" )]
    public sealed class VFXPerformancesProfile : Component
    {
        public bool EditorDebugState {
            get { return GlobalEnabled; }
            set { ChangeStateVFX( value, true ); }
        }

        /// <summary>
        /// At start the game object is disabled only when VFX are globally off, so an enabled
        /// object is never touched here.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            vfxComp = this;

            if( !GlobalEnabled )
                EnableGameObject( GlobalEnabled );

            DebugPrintState();
        }

        /// <summary>
        /// This static flag is shared by every instance and can be set before any component exists,
        /// for example by a profile.
        /// </summary>
        public static bool GlobalEnabled = true;

        private void ChangeStateVFX( bool state, bool callbackGameObject = true )
        {
            GlobalEnabled = state;

            if( callbackGameObject )
                EnableGameObject( GlobalEnabled );

            DebugPrintState();
        }

        private void EnableGameObject( bool state )
        {
            GameObject.Enabled = state;
        }

        private void DebugPrintState()
        {
        }

        #region methods


        static VFXPerformancesProfile vfxComp = null;
        /// <summary>
        /// Call method using console in order to set that flag global.
        /// </summary>
        public static bool Enable_All_VFX
        {
            get {
                return GlobalEnabled;
            }
            set {
                // The component is cached at start, or found once among the active components.
                // Without a component only the global flag is changed.
                if( vfxComp == null )
                    vfxComp = GetVFXComponent();

                if( vfxComp != null )
                    vfxComp.EditorDebugState = value;
                else
                    GlobalEnabled = value;
            }
        }

        private static VFXPerformancesProfile GetVFXComponent()
        {
            GameObject rootScene = GameApplication.Instance.World.Root;
            return rootScene.AllActiveComponents.OfType<VFXPerformancesProfile>().FirstOrDefault();
        }

        #endregion
    }
}
