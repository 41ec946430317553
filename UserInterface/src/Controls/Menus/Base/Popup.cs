using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Controls.Menus.Base
{
	/// <summary>
	/// Base of the popups kept by a root's popup stack (the PopupStack gofer), shown in its popup
	/// layer. A popup is named after its type and is disposed when it leaves the stack.
	/// </summary>
	public class Popup : Sprite, IViewsStackItem<Popup>
	{
		public Popup()
		{
			Name = GetType().Name;
		}

		public virtual bool DisposeOnRemove => true;

		public virtual bool SingleInstance => false;

		public virtual bool SingleInstanceOnTop => false;

		public virtual void OnPush(ViewsStackActionArgs<Popup> actionArgs, params object[] args)
		{
		}

		public virtual void OnFocusIn(ViewsStackActionArgs<Popup> actionArgs)
		{
		}

		public virtual void OnFocusOut(ViewsStackActionArgs<Popup> actionArgs)
		{
		}

		public virtual void OnPop(ViewsStackActionArgs<Popup> actionArgs)
		{
		}

		public virtual void OnAddedToStack(ViewsStackActionArgs<Popup> actionArgs)
		{
		}

		public virtual void OnRemovedFromStack(ViewsStackActionArgs<Popup> actionArgs)
		{
		}
	}
}
