using System;
using System.IO;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Sets up where the game reads its data and writes its saves, from the application
	/// arguments: the root is the first positional argument (the launchers put the folder two
	/// levels above the executable there), the data is read from the folders of -DataPaths
	/// (separated by ';'), or else from the root's Data folder. Templates and data streams are
	/// pointed at the data, saves at a folder of the user's local application data named after
	/// the root.
	/// </summary>
	public class FileSystemManager : ISystem
	{
		public string RootPath { get; private set; }

		/// <summary>
		/// The first data folder.
		/// </summary>
		public string DataPath { get; private set; }

		public string[] DataPaths { get; private set; }

		/// <summary>
		/// The name of the root folder.
		/// </summary>
		public string RootPathLeaf { get; private set; }

		public bool UseObfuscatedFileSystem { get; private set; }

		private string previousTemplateRoot;

		private Func<string, Stream> previousTemplateOpenRead;

		public void OnCreate()
		{
			GameApplication.Arguments args = GameApplication.Instance.Args;
			string root = args.Path ?? Path.Combine(MainLoop.Executable, "..", "..");
			RootPath = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			RootPathLeaf = Path.GetFileName(RootPath);
			if (!string.IsNullOrEmpty(args.DataPaths))
			{
				DataPaths = args.DataPaths.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Path.GetFullPath(Path.IsPathRooted(x) ? x : Path.Combine(RootPath, x))).ToArray();
			}
			else
			{
				DataPaths = new[] { Path.Combine(RootPath, "Data") };
			}
			DataPath = DataPaths[0];
			foreach (string dataPath in DataPaths.Where(x => !Directory.Exists(x)))
			{
				Log.Error($"Data folder {dataPath} does not exist.");
			}
			Log.Info($"Root path {RootPath}, data path {string.Join(";", DataPaths)}");
			GlfStream.DataPaths = DataPaths;
			GlfStream.SavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Ixtarex", RootPathLeaf);
			previousTemplateRoot = TemplateManager.Default.RootPath;
			previousTemplateOpenRead = TemplateManager.Default.OpenRead;
			TemplateManager.Default.Clear();
			TemplateManager.Default.RootPath = DataPath;
			TemplateManager.Default.OpenRead = fileName => GlfStream.OpenRead(fileName);
			// Levels are templates of their own extension, written as text.
			TemplateManager.Default.RegisterReader(".level", typeof(RsonTemplateReader));
		}

		public void OnUpdate(double dt)
		{
		}

		/// <summary>
		/// Gives the template manager back as it was, without the templates read from this data.
		/// </summary>
		public void OnDestroy()
		{
			TemplateManager.Default.Clear();
			TemplateManager.Default.RootPath = previousTemplateRoot;
			TemplateManager.Default.OpenRead = previousTemplateOpenRead;
		}

		/// <summary>
		/// The game definition tells whether its data is packed under obfuscated names. Data that
		/// ships with plain names (as this game's text data does) is read by those names either way.
		/// </summary>
		public void SetUseObfuscatedFileSystem(bool value)
		{
			UseObfuscatedFileSystem = value;
		}

		/// <summary>
		/// The full path of a data file, see GlfStream.GetFullPath.
		/// </summary>
		public string ResolveDataFile(string fileName, bool obfuscated)
		{
			return GlfStream.GetFullPath(fileName);
		}

		public string GetAbsolutePath(string relativeToDataPath)
		{
			return Path.GetFullPath(GlfStream.GetFullPath(relativeToDataPath));
		}

		/// <summary>
		/// The path relative to the data folder that holds it, with '/' separators; a path outside
		/// every data folder is returned full.
		/// </summary>
		public string GetRelativeToDataPath(string absolutePath)
		{
			string full = Path.GetFullPath(absolutePath);
			foreach (string dataPath in DataPaths)
			{
				string relative = Path.GetRelativePath(dataPath, full);
				if (!relative.StartsWith("..") && !Path.IsPathRooted(relative))
				{
					return relative.Replace('\\', '/');
				}
			}
			return full;
		}
	}
}
