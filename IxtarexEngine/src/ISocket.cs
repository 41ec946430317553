using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// This interface represents a client socket that uses one of the available protocols.
    /// </summary>
    public interface ISocket
    {
        /// <summary>
        /// Checks the state of the socket specified.
        /// </summary>
        /// <param name="microseconds"></param>
        bool PollWrite(int microseconds);

        /// <summary>
        /// Sends data through the socket specified.
        /// </summary>
        /// <param name="segment">ArraySegment holding the raw data and its bounds.</param>
        int Send(ArraySegment<byte> segment);

        /// <summary>
        /// Sends multiple data segments through the socket specified.
        /// </summary>
        /// <param name="segments">ArraySegment holding the raw data and its bounds.</param>
        int Send(List<ArraySegment<byte>> segments);

        /// <summary>
        /// Close the socket connection without blocking the waiting thread.
        /// </summary>
        void Close();

        /// <summary>
        /// Shuts down the sending and receiving part of the socket. 
        /// </summary>
        /// <param name="ct">Token that CloseAsync can listen to for a cancellation request.</param>
        /// <returns>An awaitable object.</returns>
        Task CloseAsync(CancellationToken ct);

        /// <summary>
        /// Update event.
        /// </summary>
        void Update();

        /// <summary>
        /// Event triggered when the connection has been established successfully.
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// Event triggered when the connection has been closed due to some event (either intentional or unintentional).
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// Event triggered when a disconnection has been detected but the connection wasn't closed yet.
        /// </summary>
        event EventHandler DisconnectionDetected;

        /// <summary>
        /// Holds a boolean referencing whether the socket is connected or not.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Event triggered when data has been received from the wire.
        /// </summary>
        event ItemEventHandler<ArraySegment<byte>> DataReceived;

        /// <summary>
        /// Holds the transport protocol of the socket (either Reliable, or Unreliable)
        /// </summary>
        TransportProtocol TransportProtocol { get; }
    }
}
