namespace Ixtarex.Engine
{
    /// <summary>
    /// Defines how the RenderThread behaves when requested swapping its render and update queue
    /// </summary>
    public enum RenderThreadMode
    {
        /// <summary>
        /// Do not process render queue at all. Used only for debugging purposes
        /// </summary>
        None,

        /// <summary>
        /// Wait for the renderd commands to be issued, by swapping the render/update queues.
        /// It means that it will render the previous frame and submit commands for the new one
        /// </summary>
        Swap,

        /// <summary>
        /// Wait for the renderd commands to finish, by blocking the thread until that happens.
        /// It means that it will render and wait for the complete new frame to be rendered.
        /// </summary>
        Full
    }
}
