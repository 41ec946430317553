// Stand-in for Xamarin's Android.Content.Res.AssetManager: the files packaged in the APK's assets folder.
// Here the assets are the files of a folder that the OS (stubs/AndroidHost) names.

using System.IO;

namespace Android.Content.Res
{
	public class AssetManager
	{
		private readonly string folder;

		public AssetManager(string folder)
		{
			this.folder = folder;
		}

		/// <summary>
		/// Opens a packaged asset for reading; a missing asset throws FileNotFoundException, as on a device.
		/// </summary>
		public Stream Open(string fileName)
		{
			string path = folder == null ? null : Path.Combine(folder, fileName);
			if (path == null || !File.Exists(path))
			{
				throw new FileNotFoundException(fileName);
			}
			return File.OpenRead(path);
		}
	}
}
