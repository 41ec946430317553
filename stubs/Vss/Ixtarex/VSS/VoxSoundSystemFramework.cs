// Stand-in for the sound engine (Ixtarex.VSS): the framework calls that expose a playing container's internal
// parameters to the game. Only the progress parameter exists; its clock runs from real time while exposed.

namespace Ixtarex.VSS
{
	public static class VoxSoundSystemFramework
	{
		private static bool HasProgress(ulong parameterIds)
		{
			return (parameterIds & (ulong)ContainerParameters.Progress) != 0;
		}

		public static bool AddVssExposedInternalParameters(uint actorId, string container, ulong parameterIds)
		{
			return VSSFramework.SoundSystem.Initialized && HasProgress(parameterIds) && VSSFramework.SoundSystem.StartProgress(actorId, container);
		}

		public static bool RemoveVssExposedInternalParameters(uint actorId, string container, ulong parameterIds)
		{
			return HasProgress(parameterIds) && VSSFramework.SoundSystem.StopProgress(actorId, container);
		}

		public static bool GetVssInternalParameterValue(uint actorId, string container, ulong parameterIds, out float value)
		{
			value = 0f;
			return HasProgress(parameterIds) && VSSFramework.SoundSystem.TryGetProgress(actorId, container, out value);
		}
	}
}
