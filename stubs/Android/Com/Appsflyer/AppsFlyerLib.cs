// Stand-in for the AppsFlyer SDK's Com.Appsflyer.AppsFlyerLib (Xamarin binding). Nothing is sent: each call
// is written to the console. Told to wait for a customer user id, tracking starts only once both
// StartTracking and SetCustomerIdAndTrack have been called.

using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Com.Appsflyer
{
	public class AppsFlyerLib
	{
		public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

		private bool waitForCustomerUserId;
		private string customerUserId;
		private bool startRequested;
		private bool tracking;
		private IAppsFlyerConversionListener conversionListener;

		public void WaitForCustomerUserId(bool wait)
		{
			waitForCustomerUserId = wait;
			Console.WriteLine("[AppsFlyer] WaitForCustomerUserId " + wait);
		}

		public AppsFlyerLib Init(string devKey, IAppsFlyerConversionListener listener)
		{
			// This stub keeps the listener but never calls it, unlike the SDK, which reports
			// conversion data to it.
			conversionListener = listener;
			Console.WriteLine("[AppsFlyer] Init with dev key " + devKey);
			return this;
		}

		public void StartTracking(Application application)
		{
			startRequested = true;
			Console.WriteLine("[AppsFlyer] StartTracking for " + application?.PackageName);
			TryStart();
		}

		public void SetCustomerIdAndTrack(string customerId, Context context)
		{
			customerUserId = customerId;
			Console.WriteLine("[AppsFlyer] customer user id = " + customerId);
			TryStart();
		}

		public void TrackEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues)
		{
			List<string> items = new List<string>();
			foreach (KeyValuePair<string, Java.Lang.Object> item in eventValues)
			{
				items.Add(item.Key + "=" + (item.Value == null ? "null" : item.Value.ToString()));
			}
			Console.WriteLine("[AppsFlyer] TrackEvent " + eventName + " {" + string.Join(", ", items) + "}");
		}

		private void TryStart()
		{
			if (tracking || !startRequested)
			{
				return;
			}
			if (waitForCustomerUserId && customerUserId == null)
			{
				Console.WriteLine("[AppsFlyer] tracking waits for the customer user id");
				return;
			}
			tracking = true;
			Console.WriteLine("[AppsFlyer] tracking started");
		}
	}
}
