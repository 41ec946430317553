/*
 * Marks an object that actors can follow, and finds a role no actor uses.
 */
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System.Linq;

namespace Ixtarex.Engine
{
    [Component("Animation/Cutscene/Role")]
    [Scriptable]
    public class RoleComponent : Component
    {
        /// <summary>
        /// Returns the first active role that no active actor holds, or null when every role is
        /// taken or none exist.
        /// </summary>
        public static RoleComponent FindAvailableRole(World world)
        {
            var allActors = world.EnumerateActiveComponents<ActorComponent>();
            return world.EnumerateActiveComponents<RoleComponent>().FirstOrDefault(role => allActors.None(actor => actor.Role == role));
        }
    }
}
