// Stand-in for the AppsFlyer SDK's Com.Appsflyer.IAppsFlyerConversionListener (Xamarin binding): the
// attribution and conversion callbacks. Nothing is sent here, so the stand-in never calls them.

using System.Collections.Generic;

namespace Com.Appsflyer
{
	public interface IAppsFlyerConversionListener : Android.Runtime.IJavaObject
	{
		void OnAppOpenAttribution(IDictionary<string, string> data);

		void OnAttributionFailure(string data);

		void OnInstallConversionDataLoaded(IDictionary<string, string> data);

		void OnInstallConversionFailure(string data);
	}
}
