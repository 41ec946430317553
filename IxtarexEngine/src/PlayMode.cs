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
        Stopped,
        /// <summary>
        /// Playing, on a server's world.
        /// </summary>
        Server,
        /// <summary>
        /// Playing alone, without a game server to join.
        /// </summary>
        Standalone
    }
}
