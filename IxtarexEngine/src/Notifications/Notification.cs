using Ixtarex.OnlinePlatform;

namespace Ixtarex.Engine.Notifications
{
	/// <summary>
	/// A notification received: its kind, its parameters, and how the app was when it came.
	/// </summary>
	public class Notification
	{
		public NotificationType Type { get; set; }

		public CustomProperties Params { get; set; } = new CustomProperties();

		/// <summary>
		/// The user opened the app from it.
		/// </summary>
		public bool WasAppLaunchedFromNotification { get; set; }

		/// <summary>
		/// It came while the app was in the background (it resumed the app).
		/// </summary>
		public bool WasInBackground { get; set; }
	}
}
