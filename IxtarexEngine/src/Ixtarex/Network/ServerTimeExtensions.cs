using System;
using Ixtarex.Engine;

namespace Ixtarex.Network
{
	public static class ServerTimeExtensions
	{
		/// <summary>
		/// The game server's clock (UTC), from the offset measured at the handshake of the client's
		/// current link; null before a server told its time.
		/// </summary>
		public static DateTime? GetServerTime(this World world)
		{
			TimeSpan? offset = world.GetClient()?.CurrentClientLink?.Connection?.ServerTimeOffset;
			return offset.HasValue ? DateTime.UtcNow + offset.Value : (DateTime?)null;
		}
	}
}
