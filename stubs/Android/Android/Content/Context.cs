// Stand-in for Xamarin's Android.Content.Context and ContextWrapper: the device's view of the installed
// package (its name, the package manager, the packaged assets). The OS (stubs/AndroidHost) makes the base
// context; the application and the activity wrap it.

using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	public class Context
	{
		private readonly string packageName;
		private readonly PackageManager packageManager;
		private readonly AssetManager assets;

		protected Context()
		{
		}

		public Context(string packageName, PackageManager packageManager, AssetManager assets)
		{
			this.packageName = packageName;
			this.packageManager = packageManager;
			this.assets = assets;
		}

		public virtual string PackageName => packageName;

		public virtual PackageManager PackageManager => packageManager;

		public virtual AssetManager Assets => assets;

		public virtual Context ApplicationContext => this;
	}

	/// <summary>
	/// Hands every question on to the base context, which may be attached after construction.
	/// </summary>
	public class ContextWrapper : Context
	{
		public Context BaseContext { get; private set; }

		public ContextWrapper(Context baseContext)
		{
			BaseContext = baseContext;
		}

		protected void AttachBaseContext(Context baseContext)
		{
			BaseContext = baseContext;
		}

		public override string PackageName => BaseContext?.PackageName;

		public override PackageManager PackageManager => BaseContext?.PackageManager;

		public override AssetManager Assets => BaseContext?.Assets;

		public override Context ApplicationContext => BaseContext?.ApplicationContext;
	}
}
