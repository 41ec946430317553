/*
 * Adds a World shortcut that returns the world's global TrackingComponent.
 */
namespace Ixtarex.Engine
{
	public static class TrackingExtensions
	{
		public static TrackingComponent GetTracking(this World world)
		{
			return world.GetGlobalComponent<TrackingComponent>();
		}
	}
}
