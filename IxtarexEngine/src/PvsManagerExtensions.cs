/*
 * Gives World a shortcut to its global PvsManager component.
 */
namespace Ixtarex.Engine
{
    public static class PvsManagerExtensions
    {
        public static PvsManager GetVisibilityManager(this World world)
        {
            return world.GetGlobalComponent<PvsManager>();
        }
    }
}
