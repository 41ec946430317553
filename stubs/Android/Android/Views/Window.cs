// Stand-in for Xamarin's Android.Views.Window: the activity's window, whose decor view covers the display.
// The OS (stubs/AndroidHost) makes it with the display size.

namespace Android.Views
{
	public class Window
	{
		public View DecorView { get; } = new View();

		public Window(int displayWidth, int displayHeight)
		{
			DecorView.Layout(0, 0, displayWidth, displayHeight);
		}

		/// <summary>
		/// The content view fills the decor view.
		/// </summary>
		public void SetContentView(View view)
		{
			view.Layout(0, 0, DecorView.Width, DecorView.Height);
		}
	}
}
