// Stand-in for Xamarin's Android.Widget.FrameLayout: the view that holds the engine's drawing surface.

using Android.Views;

namespace Android.Widget
{
	public class FrameLayout : View
	{
	}
}
