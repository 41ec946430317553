namespace UserInterface.Controls.Menus.Popups
{
	/// <summary>
	/// The legal notice shown from the main menu until the player accepts it; it has only the
	/// accept button.
	/// </summary>
	public class Disclaimer : Prompt
	{
		public Disclaimer() : base("By playing you accept the terms of use and the privacy policy.", "ACCEPT", null)
		{
		}
	}
}
