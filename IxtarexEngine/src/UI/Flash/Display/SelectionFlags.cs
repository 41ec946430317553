/*
 * Combinable selection flags: mask, and include disabled.
 */
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
	[Flags]
	public enum SelectionFlags
	{
		None				= 0,
		Mask 				= 1,
		IncludeDisabled 	= 2
	}
}
