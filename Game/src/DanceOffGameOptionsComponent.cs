/*
 * Exposes the base performance-profile component under its own Graphics registration path, adding
 * no members of its own.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Math;
using Ixtarex.Templates;

namespace Game
{
	[Component("Graphics/DanceOffGameOptionsPerformances", false)]
	[KeepInHeadlessMode(false)]
	public class DanceOffGameOptionsComponent : GameOptionPerformanceProfileComponent
	{
	}
}
