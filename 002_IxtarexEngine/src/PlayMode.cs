namespace Ixtarex.Engine
{
    /// <summary>
    /// The editor's play state.
    /// </summary>
    public enum PlayMode
    {
        Playing,
        PlayingPaused,
        /// <summary>
        /// Runs one frame and then pauses.
        /// </summary>
        PlayingStep,
        Loading,
        Stopped
    }
}
