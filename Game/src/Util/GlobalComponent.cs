/*
 * Gives each derived component type a static GlobalInstance. It is set to the world's global
 * component of that type when the component starts and cleared when it stops.
 */
using Ixtarex.Engine;

namespace Game.Util
{
    /// <summary>
    /// The self-referencing constraint means each derived type closes the generic, so each gets its
    /// own static field.
    /// </summary>
    public class GlobalComponent<ComponentType> : Component
        where ComponentType : GlobalComponent<ComponentType>
    {
        private static ComponentType globalInstance;
        public static ComponentType GlobalInstance
        {
            get
            {
                return globalInstance;
            }
        }

        public override void OnStart()
        {
            // Calls the base OnStart first.
            base.OnStart();
            // The static is overwritten by whichever instance starts last.
            globalInstance = World.GetGlobalComponent<ComponentType>();
        }

        public override void OnStop()
        {
            base.OnStop();
            // Clearing on stop keeps GlobalInstance from handing out a component that is no longer
            // running.
            globalInstance = null;
        }
    }
}
