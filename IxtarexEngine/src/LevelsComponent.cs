using System.Collections.Generic;
using Ixtarex.Util;
using System.IO;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Define the list of levels in a game
	/// </summary>
	[ Component("Game Definition/Levels", true) ]
	[ KeepInHeadlessMode(true) ]
	public class LevelsComponent : Component
	{
		/// <summary>
		/// List of available levels
		/// </summary>
		[ FileName("Level", "*.level") ]
		public List<string> Levels { get; set; }

		/// <summary>
		/// Return the level name at the given index
		/// </summary>
		public string GetLevelName( int i )
		{
			// Throws when i is outside Levels or Levels is null, since no bounds check is made;
			// the directory and ".level" extension are stripped, so "maps/intro.level" gives
			// "intro".
			return Path.GetFileNameWithoutExtension(Levels[i]);
		}
	}
}
