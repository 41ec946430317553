using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A rendering call made in a state where the renderer cannot take it.
	/// </summary>
	public class GraphicsException : Exception
	{
		public GraphicsException(string message) : base(message)
		{
		}
	}
}
