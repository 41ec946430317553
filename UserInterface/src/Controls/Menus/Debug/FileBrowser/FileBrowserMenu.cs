using System;
using System.IO;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls.Buttons;
using UserInterface.Controls.Menus.Base;
using UserInterface.Menus.Debug;

namespace UserInterface.Controls.Menus.Debug.FileBrowser
{
	/// <summary>
	/// Debug menu listing the level files of the data folder, one button per file from the top of
	/// the screen; a tap on one loads that level.
	/// </summary>
	public class FileBrowserMenu : BaseMenu
	{
		public const float RowHeight = 80;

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

		protected override void OnButton(Button target)
		{
			if (target is GenericButton button && button.Parent == this)
			{
				ScenesList.LoadScene(button.Name);
			}
		}
	}
}
