namespace Ixtarex.Engine
{
    /// <summary>
    /// A polled input device that raises InputReceived when dispatched.
    /// </summary>
    public interface IInputDevice
    {
        /// <summary>
        /// If true, the device holds valuable information
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// The frame delta is passed so the device can pace or time its input.
        /// </summary>
        void Dispatch(Time dt);
        /// <summary>
        /// Raised from Dispatch when new input was read.
        /// </summary>
        event System.EventHandler InputReceived;
    }
}
