using System.Collections.Generic;

namespace UserInterface.Gofers
{
	/// <summary>
	/// A display object that holds gofers.
	/// </summary>
	public interface IGofersNode
	{
		IEnumerable<IGofer> Gofers { get; }
	}
}
