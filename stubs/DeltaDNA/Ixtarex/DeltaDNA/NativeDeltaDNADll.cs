// Stand-in for the maker's DeltaDNA analytics module, Ixtarex.DeltaDNA.NativeDeltaDNADll. Nothing is sent: the
// module only says that it is set up.

using System;

namespace Ixtarex.DeltaDNA
{
	public static class NativeDeltaDNADll
	{
		public static void OnInitialize()
		{
			Console.WriteLine("[DeltaDNA] module initialized, events are not sent");
		}
	}
}
