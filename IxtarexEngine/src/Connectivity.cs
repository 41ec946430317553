using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Whether the device reaches the internet: the online platform's environment switcher
	/// (-EnvironmentSwitcherUrl) answers a connection within the time given; without one there is
	/// no platform to reach.
	/// </summary>
	public static class Connectivity
	{
		public static async Task<bool> IsInternetAvailable(int timeoutMs, CancellationToken ct)
		{
			string url = GameApplication.Instance?.Args?.EnvironmentSwitcherUrl;
			if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
			{
				return false;
			}
			using (TcpClient client = new TcpClient())
			using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
			{
				timeout.CancelAfter(timeoutMs);
				try
				{
					await client.ConnectAsync(uri.Host, uri.Port, timeout.Token);
					return true;
				}
				catch (OperationCanceledException) when (!ct.IsCancellationRequested)
				{
					return false;
				}
				catch (SocketException)
				{
					return false;
				}
			}
		}
	}
}
