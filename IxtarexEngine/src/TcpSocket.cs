/*
 * Carries a connection over one TCP stream, wrapping each outgoing payload in a frame and
 * splitting the incoming bytes back into frames. The send methods each build a frame and write it
 * whole under a lock, so frames from different threads do not interleave. Update must be called
 * repeatedly: it moves the bytes that have arrived into a buffer, raises one event per complete
 * frame, and leaves a partial frame buffered until its remaining bytes come. The wasConnected
 * flag, shared by Update and Close, makes each of them raise Disconnected only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The reliable socket of a connection: a TCP stream of frames, each a kind byte (data,
	/// control or Anubis message), a 32-bit little-endian length and the payload. Received frames
	/// are raised by Update, on the thread that calls it.
	/// </summary>
	public class TcpSocket : ITcpSocket, IDisposable
	{
		private const byte DataFrame = 0;

		private const byte ControlFrame = 1;

		private const byte AnubisFrame = 2;

		private readonly TcpClient client;

		private readonly NetworkStream stream;

		private readonly object sendLock = new object();

		private readonly List<byte> received = new List<byte>();

		private bool wasConnected;

		public TcpSocket(TcpClient client)
		{
			this.client = client;
			stream = client.GetStream();
			wasConnected = client.Connected;
		}

		/// <summary>
		/// Connects to host:port; a refused or unreachable address throws ConnectionException.
		/// </summary>
		public static async Task<TcpSocket> ConnectAsync(string host, int port, CancellationToken ct)
		{
			TcpClient client = new TcpClient { NoDelay = true };
			try
			{
				await client.ConnectAsync(host, port, ct);
			}
			catch (SocketException e)
			{
				client.Dispose();
				// The client is disposed before the exception is wrapped, so a refused connection
				// leaves no open TcpClient behind.
				throw new ConnectionException($"Cannot connect to {host}:{port}: {e.Message}", e);
			}
			TcpSocket socket = new TcpSocket(client);
			socket.Connected?.Invoke(socket, EventArgs.Empty);
			return socket;
		}

		public event EventHandler Connected;

		public event EventHandler Disconnected;

		public event EventHandler DisconnectionDetected;

		public event ItemEventHandler<ArraySegment<byte>> DataReceived;

		public event ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;

		public event ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;

		public event EventHandler SendBufferEmpty;

		public bool IsConnected => client.Connected;

		public TransportProtocol TransportProtocol => TransportProtocol.Reliable;

		public int Available => client.Connected ? client.Available : 0;

		/// <summary>
		/// Each frame is written synchronously inside SendFrame, so nothing waits in a queue of
		/// this class.
		/// </summary>
		public int BytesToSend => 0;

		public EndPoint LocalEndPoint => client.Client?.LocalEndPoint;

		public EndPoint RemoteEndPoint => client.Client?.RemoteEndPoint;

		public bool PollWrite(int microseconds)
		{
			return client.Client.Poll(microseconds, SelectMode.SelectWrite);
		}

		private int SendFrame(byte kind, ArraySegment<byte> payload)
		{
			// Example: a 3-byte payload gives an 8-byte frame made of the kind byte, four length
			// bytes in the machine's byte order (the order BitConverter.ToInt32 reads back in
			// Update), and the 3 payload bytes.
			byte[] frame = new byte[5 + payload.Count];
			frame[0] = kind;
			BitConverter.TryWriteBytes(new Span<byte>(frame, 1, 4), payload.Count);
			Array.Copy(payload.Array, payload.Offset, frame, 5, payload.Count);
			lock (sendLock)
			{
				stream.Write(frame, 0, frame.Length);
			}
			SendBufferEmpty?.Invoke(this, EventArgs.Empty);
			// The count excludes the five header bytes.
			return payload.Count;
		}

		public int Send(ArraySegment<byte> segment)
		{
			return SendFrame(DataFrame, segment);
		}

		public int Send(List<ArraySegment<byte>> segments)
		{
			// All the segments become the payload of a single data frame, so the peer receives
			// them as one message.
			MemoryStream joined = new MemoryStream();
			foreach (ArraySegment<byte> segment in segments)
			{
				joined.Write(segment.Array, segment.Offset, segment.Count);
			}
			return Send(new ArraySegment<byte>(joined.ToArray()));
		}

		public int SendControlMessage(byte[] buffer)
		{
			return SendFrame(ControlFrame, new ArraySegment<byte>(buffer));
		}

		public int SendAnubisMessage(JObject message)
		{
			return SendFrame(AnubisFrame, new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToString(Formatting.None))));
		}

		/// <summary>
		/// Reads raw stream bytes outside the framing; any bytes taken here are missing from the
		/// frames that Update parses.
		/// </summary>
		public int Receive(byte[] buffer, int offset, int size)
		{
			return stream.Read(buffer, offset, size);
		}

		/// <summary>
		/// Reads what has arrived and raises one event per complete frame; notices a peer that
		/// went away.
		/// </summary>
		public void Update()
		{
			if (wasConnected && !IsPeerConnected())
			{
				wasConnected = false;
				// Clearing wasConnected first makes this report happen once, and a later Close
				// does not raise Disconnected again unless the client still reports itself
				// connected.
				DisconnectionDetected?.Invoke(this, EventArgs.Empty);
				Disconnected?.Invoke(this, EventArgs.Empty);
				return;
			}
			// Only bytes that have already arrived are read, so the Read call below does not
			// block.
			int available = Available;
			if (available > 0)
			{
				byte[] buffer = new byte[available];
				int read = stream.Read(buffer, 0, available);
				for (int i = 0; i < read; i++)
				{
					received.Add(buffer[i]);
				}
			}
			// Parses every complete frame in the buffer. Example: with 12 bytes buffered and a
			// first length of 3, eight bytes are consumed and four remain; that is fewer than
			// five, so the loop waits for more.
			while (received.Count >= 5)
			{
				int length = BitConverter.ToInt32(received.GetRange(1, 4).ToArray(), 0);
				if (received.Count < 5 + length)
				{
					break;
				}
				byte kind = received[0];
				ArraySegment<byte> payload = new ArraySegment<byte>(received.GetRange(5, length).ToArray());
				received.RemoveRange(0, 5 + length);
				ItemEventArgs<ArraySegment<byte>> args = new ItemEventArgs<ArraySegment<byte>>(payload);
				switch (kind)
				{
				case ControlFrame:
					ControlMessageReceived?.Invoke(this, args);
					break;
				case AnubisFrame:
					AnubisMessageReceived?.Invoke(this, args);
					break;
				// Data frames, and any unknown kind byte, are raised as data.
				default:
					DataReceived?.Invoke(this, args);
					break;
				}
			}
		}

		private bool IsPeerConnected()
		{
			try
			{
				Socket socket = client.Client;
				// A socket that is readable but has no bytes available means the peer closed the
				// connection.
				return socket != null && socket.Connected && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
		}

		public void Close()
		{
			bool connected = client.Connected;
			client.Close();
			if (connected || wasConnected)
			{
				wasConnected = false;
				Disconnected?.Invoke(this, EventArgs.Empty);
			}
		}

		public Task CloseAsync(CancellationToken ct)
		{
			Close();
			return Task.CompletedTask;
		}

		public void Dispose()
		{
			client.Dispose();
		}
	}
}
