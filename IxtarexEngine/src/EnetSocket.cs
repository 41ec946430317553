using System;
using System.Net;
using System.Net.Sockets;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Something that owns an ENet socket and is told when it goes away.
	/// </summary>
	public interface IEnetSocketOwner
	{
	}

	/// <summary>
	/// The UDP host that a client's unreliable channels share: one local port for every peer.
	/// Update reads the datagrams that have arrived and raises them with their sender.
	/// </summary>
	public class EnetSocket : IDisposable
	{
		private UdpClient udp;

		public uint PeerCount { get; private set; }

		public uint ChannelCount { get; private set; }

		public bool IsClientStarted => udp != null;

		public event Action SocketDisposing;

		public event Action<IPEndPoint, byte[]> DatagramReceived;

		/// <summary>
		/// Opens the host on a free local port, for that many peers and channels.
		/// </summary>
		public void StartClient(uint peerCount, uint channelCount)
		{
			if (udp != null)
			{
				return;
			}
			PeerCount = peerCount;
			ChannelCount = channelCount;
			udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
		}

		public int Send(IPEndPoint peer, ArraySegment<byte> data)
		{
			return udp.Send(data.Array, data.Count, peer);
		}

		public void Update()
		{
			while (udp != null && udp.Available > 0)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] data = udp.Receive(ref from);
				DatagramReceived?.Invoke(from, data);
			}
		}

		public void Close()
		{
			udp?.Close();
		}

		public void Dispose()
		{
			if (udp != null)
			{
				udp.Dispose();
				udp = null;
				SocketDisposing?.Invoke();
			}
		}
	}
}
