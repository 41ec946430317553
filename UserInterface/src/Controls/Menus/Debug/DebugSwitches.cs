namespace UserInterface.Controls.Menus.Debug
{
	/// <summary>
	/// Switches of the debug build, read by the screens each time they are used. Only the log of the
	/// UI tracking events (menus pushed and popped, touches on named objects) is on.
	/// </summary>
	public static class DebugSwitches
	{
		public static bool Always_Show_Disclaimer = false;
		public static bool Always_Show_Killswitch = false;
		public static bool Always_Show_RateGame = false;

		public static bool BeatTheBeat = false;
		public static bool BeatUiDebug = false;
		public static bool DisplayViewportGrid = false;
		public static bool ShowWellerexGameplayVideo = false;

		public static bool ListAllLevelsInStageSelection = false;
		public static bool UnlockAllStages = false;

		public static bool LogUITrackingEvents = true;
		public static bool ShowFileBrowserButton = false;
	}
}
