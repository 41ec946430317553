// Stand-in for Xamarin's Android.App.Activity: a screen of the program. The OS (stubs/AndroidHost) attaches
// the base context, the application, the launch intent and the window before it calls OnCreate.

using Android.Content;
using Android.Views;

namespace Android.App
{
	public class Activity : ContextWrapper
	{
		public Application Application { get; private set; }

		public Intent Intent { get; private set; }

		public Window Window { get; private set; }

		public Activity() : base(null)
		{
		}

		/// <summary>
		/// The OS's part before OnCreate.
		/// </summary>
		public void Attach(Context baseContext, Application application, Intent intent, Window window)
		{
			AttachBaseContext(baseContext);
			Application = application;
			Intent = intent;
			Window = window;
		}
	}
}
