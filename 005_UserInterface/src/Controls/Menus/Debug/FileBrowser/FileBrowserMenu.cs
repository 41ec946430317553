using System;
using System.IO;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls.Buttons;
using UserInterface.Menus.Debug;

namespace UserInterface.Controls.Menus.Debug.FileBrowser
{
	/// <summary>
	/// Debug menu listing the level files of the data folder, one button per file from the top of
	/// the screen; a tap on one loads that level.
	/// </summary>
	public class FileBrowserMenu : Menu
	{
		public const float RowHeight = 80;

		public FileBrowserMenu()
		{
			Name = GetType().Name;
			TouchTap += OnTap;
		}

		public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			RemoveAllChildren();
			string[] files = Directory.GetFiles(GameApplication.GetAbsolutePath(""), "*.level", SearchOption.AllDirectories);
			for (int i = 0; i < files.Length; i++)
			{
				string level = GameApplication.GetRelativeToDataPath(files[i]);
				AddChild(new GenericButton { Name = level, Label = level, X = 540, Y = 200 + i * RowHeight });
			}
		}

		private void OnTap(object sender, TouchEventArgs touchEvent)
		{
			GenericButton button = (touchEvent.Target as DisplayObject)?.GetParentOfType<GenericButton>() ?? touchEvent.Target as GenericButton;
			if (button != null && button.Parent == this)
			{
				ScenesList.LoadScene(button.Name);
			}
		}
	}
}
