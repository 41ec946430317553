// Stand-in for Xamarin's Android.Content.PM.PackageManager and PackageInfo: what the device knows about the
// installed packages. The OS (stubs/AndroidHost) installs the program's package with its version code.

using System.Collections.Generic;

namespace Android.Content.PM
{
	public enum PackageInfoFlags
	{
		None = 0
	}

	public class PackageInfo
	{
		public string PackageName { get; set; }

		public int VersionCode { get; set; }

		/// <summary>
		/// When the package was last installed or updated, in milliseconds since 1970.
		/// </summary>
		public long LastUpdateTime { get; set; }
	}

	public class PackageManager
	{
		public class NameNotFoundException : System.Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}

		private readonly Dictionary<string, PackageInfo> installed = new Dictionary<string, PackageInfo>();

		public void Install(PackageInfo info)
		{
			installed[info.PackageName] = info;
		}

		/// <summary>
		/// As on a device, a package that is not installed throws NameNotFoundException.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			PackageInfo info;
			if (packageName == null || !installed.TryGetValue(packageName, out info))
			{
				throw new NameNotFoundException(packageName);
			}
			return info;
		}
	}
}
