using System.IO;

namespace Ixtarex.Util
{
	public static class FileExtensions
	{
		/// <summary>
		/// Opens the file in that mode for writing and reading, shared for reading.
		/// </summary>
		public static FileStream FileStream(string path, FileMode mode)
		{
			return new FileStream(path, mode, FileAccess.ReadWrite, FileShare.Read);
		}
	}
}
