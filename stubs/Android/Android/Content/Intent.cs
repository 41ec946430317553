// Stand-in for Xamarin's Android.Content.Intent: the launch request with its string extras.

using System.Collections.Generic;

namespace Android.Content
{
	public class Intent
	{
		private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		/// <summary>
		/// Null when the extra was not given.
		/// </summary>
		public string GetStringExtra(string name)
		{
			string value;
			return extras.TryGetValue(name, out value) ? value : null;
		}
	}
}
