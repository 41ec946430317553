// Stand-in for the sound engine's module entry (Ixtarex.VSS.NativeVSSFrameworkDll): the launcher calls
// OnInitialize before the engine starts.

namespace Ixtarex.VSS
{
	public static class NativeVSSFrameworkDll
	{
		public static void OnInitialize()
		{
			VSSFramework.SoundSystem.Initialize();
		}
	}
}
