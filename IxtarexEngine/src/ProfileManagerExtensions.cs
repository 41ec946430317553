/*
 * Gives a world's global ProfileManagerComponent; a null world gives null.
 */
using Ixtarex.Identity;

namespace Ixtarex.Engine
{
	public static class ProfileManagerExtensions
	{
		public static ProfileManagerComponent GetProfileManager(this World world)
		{
			return world?.GetGlobalComponent<ProfileManagerComponent>();
		}
	}
}
