using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A TCP socket that also carries control messages and JSON messages apart from normal data.
    /// </summary>
    public interface ITcpSocket : ISocket
    {
        /// <summary>
        /// Control frames are reported here and not through DataReceived.
        /// </summary>
        event ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;
        event ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;
        /// <summary>
        /// Owners wait for this event before queuing the next packet.
        /// </summary>
        event EventHandler SendBufferEmpty; // we let owners know when our send buffer is empty and we are ready for the next packet

        /// <summary>
        /// Returns the number of bytes copied into the buffer at offset, at most size.
        /// </summary>
        int Receive(byte[] buffer, int offset, int size);
        /// <summary>
        /// The JSON object is sent as one message. Returns the number of bytes queued or sent.
        /// </summary>
        int SendAnubisMessage(JObject message);
        int SendControlMessage(byte[] buffer);

        /// <summary>
        /// Bytes received and waiting to be read.
        /// </summary>
        int Available { get; }
        /// <summary>
        /// Bytes queued but not yet sent. When this reaches zero, SendBufferEmpty is raised.
        /// </summary>
        int BytesToSend { get; }
        EndPoint LocalEndPoint { get; }
        EndPoint RemoteEndPoint { get; }
    }
}
