// Stand-in for the maker's Android base activity Com.Ixtarex.Android.MainActivity (Java, bound to C#). On a
// device its OnCreate puts the engine's drawing surface in the window and starts the render thread, whose
// frames call into the native engine. Here the surface is a view laid over the window, and the frame loop is
// run by the OS stand-in (stubs/AndroidHost) once OnCreate has returned, as the render thread would.

using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace Com.Ixtarex.Android
{
	public class MainActivity : Activity
	{
		public virtual void OnCreate(Bundle savedInstanceState)
		{
			FrameLayout surface = new FrameLayout();
			Window.SetContentView(surface);
			Console.WriteLine(string.Format("MainActivity: {0} surface {1}x{2} set up, the render loop runs the native frames", PackageName, surface.Width, surface.Height));
		}
	}
}
