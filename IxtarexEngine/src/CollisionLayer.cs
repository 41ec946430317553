namespace Ixtarex.Engine
{
	/// <summary>
	/// The 16 collision layers of the engine (see CollisionMatrix); Editor holds what only the
	/// editor picks (gizmos, keyframe handles).
	/// </summary>
	public enum CollisionLayer
	{
		Default = 0,
		Layer1 = 1,
		Layer2 = 2,
		Layer3 = 3,
		Layer4 = 4,
		Layer5 = 5,
		Layer6 = 6,
		Layer7 = 7,
		Layer8 = 8,
		Layer9 = 9,
		Layer10 = 10,
		Layer11 = 11,
		Layer12 = 12,
		Layer13 = 13,
		Layer14 = 14,
		Editor = 15
	}
}
