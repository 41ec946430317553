using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// A state that the code holds to be impossible was reached.
	/// </summary>
	public class AssertException : Exception
	{
		public AssertException(string message) : base(message)
		{
		}
	}
}
