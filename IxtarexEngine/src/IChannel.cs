using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// One way of sending to the peer of a connection (its reliable or its unreliable socket).
	/// </summary>
	public interface IChannel
	{
		Connection Connection { get; }

		TransportProtocol TransportProtocol { get; }

		int Send(ArraySegment<byte> segment);

		int Send(List<ArraySegment<byte>> segments);
	}
}
