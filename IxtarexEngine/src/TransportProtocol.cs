namespace Ixtarex.Engine
{
    /// <summary>
    /// List of the transport protocols.
    /// </summary>
	public enum TransportProtocol
    {
        /// <summary>
        /// Used as an index, so Reliable must stay 0.
        /// </summary>
        Reliable = 0,
        Unreliable,
        /// <summary>
        /// Count equals the number of protocols and can be used to size per-protocol arrays. It is
        /// not a real protocol.
        /// </summary>
        Count
    }
}
