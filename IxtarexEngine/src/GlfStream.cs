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
	/// A file of the save folder. A file that cannot be opened gives a stream whose IsOpen is
	/// false (reading it gives nothing, writing it throws).
	/// </summary>
	public class SaveStream : Stream
	{
		private Stream file;

		private SaveStream(string fileName, bool write)
		{
			string path = Path.Combine(GlfStream.SavePath, fileName);
			try
			{
				if (write)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					file = File.Create(path);
				}
				else if (File.Exists(path))
				{
					file = File.OpenRead(path);
				}
			}
			catch (IOException ex)
			{
				Log.Error($"Cannot open save file {path}: {ex.Message}");
			}
			catch (UnauthorizedAccessException ex)
			{
				Log.Error($"Cannot open save file {path}: {ex.Message}");
			}
		}

		/// <summary>
		/// Opens a save file for reading; a missing file gives a stream that is not open.
		/// </summary>
		public static SaveStream OpenRead(string fileName)
		{
			return new SaveStream(fileName, false);
		}

		/// <summary>
		/// Opens (creating or emptying) a save file.
		/// </summary>
		public static SaveStream OpenWrite(string fileName)
		{
			return new SaveStream(fileName, true);
		}

		public static bool Exists(string fileName)
		{
			return File.Exists(Path.Combine(GlfStream.SavePath, fileName));
		}

		public static string ReadAllText(string fileName)
		{
			return File.ReadAllText(Path.Combine(GlfStream.SavePath, fileName));
		}

		public bool IsOpen => file != null;

		public override bool CanRead => file != null && file.CanRead;

		public override bool CanWrite => file != null && file.CanWrite;

		public override bool CanSeek => file != null && file.CanSeek;

		public override long Length => file?.Length ?? 0;

		public override long Position
		{
			get
			{
				return file?.Position ?? 0;
			}
			set
			{
				file.Position = value;
			}
		}

		/// <summary>
		/// Writes the text as UTF-8.
		/// </summary>
		public void Write(string text)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
			file.Write(bytes, 0, bytes.Length);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return file?.Read(buffer, offset, count) ?? 0;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			file.Write(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return file.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			file.SetLength(value);
		}

		public override void Flush()
		{
			file?.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				file?.Dispose();
				file = null;
			}
			base.Dispose(disposing);
		}
	}

	public static class FileUtils
	{
		/// <summary>
		/// Writes the JSON, indented, to a data file (relative to the data path); the editor keeps
		/// its settings there.
		/// </summary>
		public static void WriteJsonInFile(string fileName, Newtonsoft.Json.Linq.JToken json)
		{
			string path = GlfStream.GetFullPath(fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, json.ToString(Newtonsoft.Json.Formatting.Indented));
		}
	}
}
