// Stand-in for Xamarin's Android.Views.ViewTreeObserver: tells its listeners when a layout pass of the view
// tree has ended.

using System.Collections.Generic;

namespace Android.Views
{
	public class ViewTreeObserver
	{
		public interface IOnGlobalLayoutListener
		{
			void OnGlobalLayout();
		}

		private readonly List<IOnGlobalLayoutListener> globalLayoutListeners = new List<IOnGlobalLayoutListener>();

		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
		{
			globalLayoutListeners.Add(listener);
		}

		public void DispatchOnGlobalLayout()
		{
			foreach (IOnGlobalLayoutListener listener in globalLayoutListeners.ToArray())
			{
				listener.OnGlobalLayout();
			}
		}
	}
}
