// Stand-in for Xamarin's Android.App.ActivityAttribute: the activity's manifest entry. Nothing reads it here.

using System;
using Android.Content.PM;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Name { get; set; }

		public string Label { get; set; }

		public bool MainLauncher { get; set; }

		public ConfigChanges ConfigurationChanges { get; set; }

		public LaunchMode LaunchMode { get; set; }

		public string Theme { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }

		public bool ResizeableActivity { get; set; }

		public bool MultiProcess { get; set; }
	}
}
