using System;
using System.IO;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The engine's file access: data files by their path relative to the data path, save files
	/// in the save folder. FileSystemManager sets both folders when it is created.
	/// </summary>
	public static class GlfStream
	{
		private static string savePath;

		/// <summary>
		/// The folders the game's data is read from, searched in order.
		/// </summary>
		public static string[] DataPaths { get; internal set; } = new string[] { "" };

		/// <summary>
		/// The folder save files go to; created on first use.
		/// </summary>
		public static string SavePath
		{
			get
			{
				if (savePath == null)
				{
					savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Ixtarex");
				}
				Directory.CreateDirectory(savePath);
				return savePath;
			}
			internal set
			{
				savePath = value;
			}
		}

		/// <summary>
		/// The full path of a data file in the first data folder that has it (in the first data
		/// folder when none has it); rooted paths are kept.
		/// </summary>
		public static string GetFullPath(string fileName)
		{
			if (Path.IsPathRooted(fileName))
			{
				return fileName;
			}
			fileName = fileName.Replace('\\', '/');
			foreach (string dataPath in DataPaths)
			{
				string path = Path.Combine(dataPath, fileName);
				if (File.Exists(path))
				{
					return path;
				}
			}
			return Path.Combine(DataPaths[0], fileName);
		}

		public static bool Exists(string fileName)
		{
			return !string.IsNullOrEmpty(fileName) && File.Exists(GetFullPath(fileName));
		}

		public static Stream OpenRead(string fileName)
		{
			return File.OpenRead(GetFullPath(fileName));
		}
	}

	/// <summary>
	/// Reads whole data files.
	/// </summary>
	public static class AssetStream
	{
		/// <summary>
		/// Reads a data file as UTF-8 text. With obfuscated, the name is looked up in the
		/// obfuscated file system when the game uses one (see FileSystemManager); configuration
		/// files are read with their plain names. A missing file throws FileNotFoundException.
		/// </summary>
		public static string ReadAllText(string fileName, bool obfuscated = true)
		{
			string path = GameApplication.Instance?.GetSystem<FileSystemManager>()?.ResolveDataFile(fileName, obfuscated) ?? GlfStream.GetFullPath(fileName);
			return File.ReadAllText(path);
		}
	}

	/// <summary>
	/// A file of the save folder, opened for writing text.
	/// </summary>
	public class SaveStream : IDisposable
	{
		private StreamWriter writer;

		private SaveStream(string fileName)
		{
			string path = Path.Combine(GlfStream.SavePath, fileName);
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				writer = new StreamWriter(File.Create(path));
			}
			catch (IOException ex)
			{
				Log.Error($"Cannot write save file {path}: {ex.Message}");
			}
			catch (UnauthorizedAccessException ex)
			{
				Log.Error($"Cannot write save file {path}: {ex.Message}");
			}
		}

		/// <summary>
		/// Opens (creating or emptying) a save file. A file that cannot be opened gives a stream
		/// whose IsOpen is false.
		/// </summary>
		public static SaveStream OpenWrite(string fileName)
		{
			return new SaveStream(fileName);
		}

		public static bool Exists(string fileName)
		{
			return File.Exists(Path.Combine(GlfStream.SavePath, fileName));
		}

		public static string ReadAllText(string fileName)
		{
			return File.ReadAllText(Path.Combine(GlfStream.SavePath, fileName));
		}

		public bool IsOpen => writer != null;

		public bool CanWrite => writer != null && writer.BaseStream.CanWrite;

		public void Write(string text)
		{
			writer.Write(text);
		}

		public void Dispose()
		{
			writer?.Dispose();
			writer = null;
		}
	}
}
