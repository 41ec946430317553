using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An event that an animation raised: a graph event ("OnIntroEnd"...) or a clip event
	/// ("clipEnd").
	/// </summary>
	public class AnimatorEventArgs : EventArgs
	{
		public AnimatorEventArgs(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
