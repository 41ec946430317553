// Stand-in for RSG.Promise: the game imports the namespace RSG and calls none of its members, so
// this placeholder only makes the namespace exist.

namespace RSG
{
	/// <summary>
	/// Placeholder of the library's promise type; nothing in the game uses it.
	/// </summary>
	public class Promise
	{
	}
}
