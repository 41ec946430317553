using System.Linq;
using Game.Gameplay;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.GameExtensions
{
    static public class UserInterfaceToWorldExtensions
    {
        /// <summary>
        /// Returns the given component, looking it up in the object's world when it is not set yet.
        /// </summary>
        public static T GetComponent<T>(this Ixtarex.Engine.UI.Flash.Display.DisplayObject obj, ref T component) where T : Ixtarex.Engine.Component
        {
            // Caches the lookup through the ref argument, so later calls skip the world search; a
            // null result is not cached and is searched again next time.
            if (component == null)
            {
                component=GetComponent<T>(obj);
                
            }
            return component;
        }
        /// <summary>
        /// Returns the first component of that type found in the object's world.
        /// </summary>
        public static T GetComponent<T>(this Ixtarex.Engine.UI.Flash.Display.DisplayObject obj) where T : Ixtarex.Engine.Component
        {
            var world = obj.GetWorld();
            return GetComponent<T>(world);
        }
        /// <summary>
        /// Returns the first component of that type found in the application's world.
        /// </summary>
        public static T GetComponent<T>(this object obj) where T : Ixtarex.Engine.Component
        {
            return GetComponent<T>();
        }
        /// <summary>
        /// Returns the first component of that type found in the application's world.
        /// </summary>
        public static T GetComponent<T>() where T : Ixtarex.Engine.Component
        {
            return GetComponent<T>(Ixtarex.Engine.GameApplication.Instance.World);
        }
        private static T GetComponent<T>(World world) where T : Ixtarex.Engine.Component
        {
            if (world == null)
                return null;

            // Lookup order is level, then scene, then global, then any active component; the first
            // non-null wins, so a level component hides a scene or global one of the same type.
            var component = world?.LevelComponents?.GetComponent<T>();
            if (component == null)
            {
                component = world?.SceneComponents?.GetComponent<T>();

                if (component == null)
                {
                    component = world.GetGlobalComponent<T>();
                    if (component == null)
                        component = world.EnumerateActiveComponents<T>()?.FirstOrDefault();
                }
            }
            return component;
        }

        public static Ixtarex.Engine.World GetWorld(this Ixtarex.Engine.UI.Flash.Display.DisplayObject obj)
        {
            // Falls back to the application's world when the object is null or not on a stage, so
            // the lookup still works for detached display objects.
            return obj?.Stage?.World ?? Ixtarex.Engine.GameApplication.Instance.World;
        }

        public static string GetCurrentLevelPath(this Ixtarex.Engine.UI.Flash.Display.DisplayObject obj)
        {
            // Returns an empty string rather than null when there is no world or level path.
            return obj.GetWorld()?.CurrentLevelPath ?? "";
        }

        public static bool IsInEditor(this Ixtarex.Engine.UI.Flash.Display.DisplayObject obj)
        {
            //Game level visible + world in editor mode
            return (obj.Stage?.Component?.VisibleInAllViews ?? false) && Ixtarex.Engine.MainLoop.IsEditor;
        }
    }

}
