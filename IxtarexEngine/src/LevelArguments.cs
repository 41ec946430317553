using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// What World.LoadLevel loads: the level's path (relative to the data path) and its template.
	/// Default arguments load an empty level.
	/// </summary>
	public class LevelArguments
	{
		public string LevelPath { get; set; }

		public TObject Template { get; set; }

		/// <summary>
		/// Reads the level template now, so a path that cannot be read fails here with the
		/// template reader's error. No path is the empty level (a game server that has loaded
		/// none yet).
		/// </summary>
		public static LevelArguments FromFile(string levelPath)
		{
			if (string.IsNullOrEmpty(levelPath))
			{
				return new LevelArguments();
			}
			return new LevelArguments
			{
				LevelPath = levelPath,
				Template = TemplateSystem.LoadTemplate(levelPath)
			};
		}
	}
}
