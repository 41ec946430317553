namespace UserInterface.Controls.Lists
{
	/// <summary>
	/// One chest of the chests list. Chests hold nothing yet: ChestButton shows none of it.
	/// </summary>
	public class ChestData
	{
	}
}
