using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game
{
	/// <summary>
	/// A pose saved by the AnimationCacheComponent: the positions of a character's bones at a
	/// time of a clip (mirrored or not), found by Id. The beat-to-bone data take the bone
	/// positions of the beat actions from these presets.
	/// </summary>
	public class BaseAnimationPreset
	{
		public string Id { get; set; }

		public string ClipName { get; set; }

		/// <summary>
		/// The time in the clip, in seconds.
		/// </summary>
		public float ClipTime { get; set; }

		public bool IsMirror { get; set; }

		/// <summary>
		/// The bone positions by bone name (local or in the world, as the cache saved them).
		/// </summary>
		public Dictionary<string, Vector3> BonesPositions { get; set; } = new Dictionary<string, Vector3>();
	}
}
