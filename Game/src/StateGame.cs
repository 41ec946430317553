/*
 * Lists three game states, numbered implicitly, so DEFAULT is 0 and any unassigned StateGame holds
 * it.
 */
namespace Game
{
	public enum StateGame
	{
		DEFAULT,
		MENU,
		GAMEPLAY
	}
}
