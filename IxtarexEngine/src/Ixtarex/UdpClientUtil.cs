/*
 * Adds a cancellable UdpClient.ReceiveAsync overload by wrapping the parameterless receive task
 * with WithCancellation and the given token.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using Ixtarex.Util;

namespace Ixtarex
{
    static public class UdpClientUtil
    {
        static public async Task<UdpReceiveResult> ReceiveAsync(this UdpClient udpSocket, CancellationToken ct)
        {
            return await udpSocket.ReceiveAsync().WithCancellation(false, ct);
        }
    }
}
