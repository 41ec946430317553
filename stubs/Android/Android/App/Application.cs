// Stand-in for Xamarin's Android.App.Application: the program's one application object. Application.Context
// is the application that the OS (stubs/AndroidHost) created last.

using Android.Content;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		public static Context Context { get; private set; }

		public Application(Context baseContext) : base(baseContext)
		{
			Context = this;
		}

		public override Context ApplicationContext => this;
	}
}
