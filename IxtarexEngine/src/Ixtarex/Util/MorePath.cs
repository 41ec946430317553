namespace Ixtarex.Util
{
	public static class MorePath
	{
		/// <summary>
		/// The separator that paths are written with on this system, as a string.
		/// </summary>
		public static string DirectorySeparatorCharProperty()
		{
			return System.IO.Path.DirectorySeparatorChar.ToString();
		}

		/// <summary>
		/// The other separator that this system accepts in paths, as a string.
		/// </summary>
		public static string AltDirectorySeparatorCharProperty()
		{
			return System.IO.Path.AltDirectorySeparatorChar.ToString();
		}
	}
}
