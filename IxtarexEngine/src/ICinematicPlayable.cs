namespace Ixtarex.Engine
{
	/// <summary>
	/// A component that a cinematic's timeline drives: BeginPlay, then Play at each time of the
	/// timeline (absolute, and relative to the clip's start, in seconds), then EndPlay.
	/// </summary>
	public interface ICinematicPlayable
	{
		void BeginPlay();

		void Play(float absoluteTime, float relativeTime);

		void EndPlay();
	}
}
