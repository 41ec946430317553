using System.IO;

namespace Ixtarex.Engine
{
	/// <summary>
	/// In AutoMake mode (-AutoMake), watches the data folder and reports each changed file to
	/// GameApplication.OnDataChanged, by its path relative to the data path, on the update thread.
	/// </summary>
	public class AssetBuilder : ISystem
	{
		private FileSystemWatcher watcher;

		public void OnCreate()
		{
		}

		public void OnUpdate(double dt)
		{
			GameApplication application = GameApplication.Instance;
			if (watcher != null || !application.SupportsDataChanged)
			{
				return;
			}
			FileSystemManager fileSystem = application.GetSystem<FileSystemManager>();
			if (fileSystem == null || !Directory.Exists(fileSystem.DataPath))
			{
				return;
			}
			watcher = new FileSystemWatcher(fileSystem.DataPath)
			{
				IncludeSubdirectories = true,
				NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName
			};
			FileSystemEventHandler changed = delegate(object sender, FileSystemEventArgs e)
			{
				string relative = fileSystem.GetRelativeToDataPath(e.FullPath);
				application.Context.Post(delegate
				{
					application.OnDataChanged(relative);
				}, null);
			};
			watcher.Changed += changed;
			watcher.Created += changed;
			watcher.EnableRaisingEvents = true;
		}

		public void OnDestroy()
		{
			watcher?.Dispose();
			watcher = null;
		}
	}
}
