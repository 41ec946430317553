using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// How GameObject.AddGameObject makes an object: NoUndo leaves it out of the editor's undo
	/// history (objects that editor tools make for themselves).
	/// </summary>
	[Flags]
	public enum CreateOptions
	{
		None = 0,
		NoUndo = 1
	}
}
