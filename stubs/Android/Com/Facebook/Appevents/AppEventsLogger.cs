// Stand-in for the Facebook SDK's Com.Facebook.Appevents.AppEventsLogger (Xamarin binding). Nothing is sent:
// each call is written to the console.

using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.OS;

namespace Com.Facebook.Appevents
{
	public class AppEventsLogger
	{
		private static string userID;

		public static string UserID
		{
			get
			{
				return userID;
			}
			set
			{
				userID = value;
				Console.WriteLine("[Facebook] UserID = " + value);
			}
		}

		public static AppEventsLogger NewLogger(Context context)
		{
			Console.WriteLine("[Facebook] AppEventsLogger created for " + context?.PackageName);
			return new AppEventsLogger();
		}

		public void LogEvent(string eventName, Bundle parameters)
		{
			List<string> items = new List<string>();
			// A null bundle throws here, unlike the Facebook SDK, which accepts null parameters.
			foreach (string key in parameters.KeySet())
			{
				object value = parameters.Get(key);
				items.Add(key + "=" + (value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture)));
			}
			Console.WriteLine("[Facebook] LogEvent " + eventName + " {" + string.Join(", ", items) + "}");
		}
	}
}
