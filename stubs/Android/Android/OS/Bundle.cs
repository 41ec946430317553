// Stand-in for Xamarin's Android.OS.Bundle: named values handed between parts of the program, kept in the
// order they were put.

using System.Collections.Generic;

namespace Android.OS
{
	public class Bundle
	{
		private readonly List<string> keys = new List<string>();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		private void Put(string key, object value)
		{
			if (!values.ContainsKey(key))
			{
				keys.Add(key);
			}
			values[key] = value;
		}

		public void PutInt(string key, int value)
		{
			Put(key, value);
		}

		public void PutString(string key, string value)
		{
			Put(key, value);
		}

		public void PutFloat(string key, float value)
		{
			Put(key, value);
		}

		public void PutDouble(string key, double value)
		{
			Put(key, value);
		}

		public void PutBoolean(string key, bool value)
		{
			Put(key, value);
		}

		public ICollection<string> KeySet()
		{
			return keys.AsReadOnly();
		}

		/// <summary>
		/// Null when the key was never put.
		/// </summary>
		public object Get(string key)
		{
			object value;
			return values.TryGetValue(key, out value) ? value : null;
		}
	}
}
