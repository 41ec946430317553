namespace UserInterface.Controls.Menus.Popups
{
	/// <summary>
	/// Asks the player to fill in the survey; its only button opens it.
	/// </summary>
	public class KillswitchPopup : Prompt
	{
		public KillswitchPopup() : base("Thank you for playing! Please tell us what you think in our survey.", "OK", null)
		{
		}
	}
}
