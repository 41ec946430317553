using Ixtarex.Engine;

namespace Game.Components.Debug
{
	/// <summary>
	/// The build's facts that the debug display shows on every screen (version, revision, client
	/// id, data center); AddBuildInfoToCrashlytics gives them to the crash reports too.
	/// </summary>
	[Component("Debug/GlobalOnScreenDisplay")]
	public class GlobalOnScreenDisplayComponent : Component
	{
		public static void AddBuildInfoToCrashlytics()
		{
			GameApplication application = GameApplication.Instance;
			Crashlytics.Instance.SetString(application.Version, "version");
			Crashlytics.Instance.SetString(application.Revision, "revision");
			Crashlytics.Instance.SetString(application.ClientId, "clientid");
		}
	}
}
