// Stand-in for Xamarin's Android.Views.View: a rectangle of the window. There is no on-screen keyboard here,
// so the visible part of the window is always the whole of it.

using Android.Graphics;

namespace Android.Views
{
	public class View
	{
		private int left;
		private int top;
		private int right;
		private int bottom;

		public int Width => right - left;

		public int Height => bottom - top;

		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

		/// <summary>
		/// Places the view, then ends the layout pass by telling the global layout listeners.
		/// </summary>
		public void Layout(int l, int t, int r, int b)
		{
			left = l;
			top = t;
			right = r;
			bottom = b;
			ViewTreeObserver.DispatchOnGlobalLayout();
		}

		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			outRect.Left = left;
			outRect.Top = top;
			outRect.Right = right;
			outRect.Bottom = bottom;
		}
	}
}
