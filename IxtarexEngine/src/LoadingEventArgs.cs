using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The level that a world loaded.
	/// </summary>
	public class LoadingEventArgs : EventArgs
	{
		public LoadingEventArgs(string levelPath)
		{
			LevelPath = levelPath;
		}

		public string LevelPath { get; private set; }
	}
}
