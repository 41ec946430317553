using System;

namespace Ixtarex.VS.Framework.Core
{
	/// <summary>
	/// Editor metadata: whether the editor stores the member's value with the data it edits.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class StoreAttribute : Attribute
	{
		public StoreAttribute(bool store)
		{
			Store = store;
		}

		public bool Store { get; private set; }
	}
}
