/*
 * During Init, after base setup, registers this layer as the default container of the Popup views
 * stack used for popups.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.UILib.Controls.Containers;
using UserInterface.Controls.Menus.Base;

namespace UserInterface.Root.Layers
{
	public class PopupLayer : UILayer
	{
		#region Methods

		protected override void Init()
		{
			base.Init();

			this.GetViewsStack<Popup>().DefaultContainer = this;
		}

		#endregion
	}
}
