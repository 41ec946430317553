// Stand-in for the sound engine (Ixtarex.VSS): the world's own audio actor, found with
// World.GetGlobalComponent, that plays the music and the interface sounds.

using Ixtarex.Engine;

namespace Ixtarex.VSS
{
	[Component("Audio/Audio Global Actor", false)]
	public class AudioGlobalActorComponent : Engine.VSS.AudioActorComponent
	{
	}
}
