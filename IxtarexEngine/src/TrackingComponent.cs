namespace Ixtarex.Engine
{
	/// <summary>
	/// The world's analytics tracking; the game's own (GameTrackingComponent) says what it
	/// tracks and where it goes.
	/// </summary>
	public class TrackingComponent : Component
	{
	}
}
