// Stand-in for Xamarin's Android.App.AlertDialog and its Builder. There is no screen, so Show writes the
// dialog to the console.

using System;
using Android.Content;

namespace Android.App
{
	public class AlertDialog
	{
		public class Builder
		{
			private string title;
			private string message;

			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				this.title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				this.message = message;
				return this;
			}

			public AlertDialog Create()
			{
				return new AlertDialog(title, message);
			}
		}

		private readonly string title;
		private readonly string message;

		private AlertDialog(string title, string message)
		{
			this.title = title;
			this.message = message;
		}

		public void Show()
		{
			Console.WriteLine("[AlertDialog] " + title + ": " + message);
		}
	}
}
