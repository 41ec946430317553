namespace UserInterface.Controls.Menus.Base
{
	/// <summary>
	/// A menu that covers the bars of the menus screen while it is on top.
	/// </summary>
	public interface IFullScreenMenu
	{
		bool IsHidingTopBar { get; }
		bool IsHidingBottomNavigation { get; }
	}
}
