using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A component of a user's profile object (see ProfileManagerComponent). ProfileLoaded is
	/// raised on the world when a user's profile has been loaded.
	/// </summary>
	public class ProfileComponent : Component
	{
		public class ProfileEventArgs : EventArgs
		{
			public ProfileComponent Profile { get; private set; }

			public ProfileEventArgs(ProfileComponent profile)
			{
				Profile = profile;
			}
		}

		public static readonly WorldEvent<ProfileEventArgs> ProfileLoaded = new WorldEvent<ProfileEventArgs>("ProfileComponent.ProfileLoaded");
	}
}
