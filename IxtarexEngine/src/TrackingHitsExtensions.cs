/*
 * Adds a World shortcut that returns the world's global TrackingHitsComponent.
 */
namespace Ixtarex.Engine
{
	public static class TrackingHitsExtensions
	{
		public static TrackingHitsComponent GetTrackingHits(this World world)
		{
			return world.GetGlobalComponent<TrackingHitsComponent>();
		}
	}
}
