/*
 * During Init, after base setup, registers this layer as the menu stack's default container for
 * the menus pushed onto it.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.UILib.Controls.Containers;
using UserInterface.Controls.Menus.Base;

namespace UserInterface.Root.Layers
{
	public class MenusLayer : UILayer
	{
		#region Methods

		protected override void Init()
		{
			base.Init();

			this.GetMenusStack().DefaultContainer = this;
		}

		#endregion
	}
}
