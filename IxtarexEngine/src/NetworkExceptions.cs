using System;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A connection to a game server could not be made or was lost.
	/// </summary>
	public class ConnectionException : Exception
	{
		public ConnectionException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// The synchronized state could not be written or read.
	/// </summary>
	public class SynchronizationException : Exception
	{
		public SynchronizationException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// A remote procedure call was refused or failed on the other side.
	/// </summary>
	public class RemoteRequestException : Exception
	{
		public RemoteRequestException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// A control request (a JSON message on the reliable channel) failed; the answer, if any, is
	/// kept.
	/// </summary>
	public interface IControlRequestException
	{
		JObject Response { get; }
	}

	public class ControlRequestException : Exception, IControlRequestException
	{
		public JObject Response { get; private set; }

		public ControlRequestException(string message, JObject response = null) : base(message)
		{
			Response = response;
		}
	}

	/// <summary>
	/// A request to the room server (Anubis) failed.
	/// </summary>
	public interface IAnubisRequestException
	{
		int ErrorCode { get; }
	}

	/// <summary>
	/// Why and until when a user is banned.
	/// </summary>
	public class BanInfo
	{
		public string Reason { get; set; }

		public DateTime? Until { get; set; }
	}

	/// <summary>
	/// The server refused the user because the user is banned.
	/// </summary>
	public class UserBannedException : Exception, IControlRequestException
	{
		public BanInfo BanInfo { get; private set; }

		public JObject Response { get; private set; }

		public UserBannedException(BanInfo banInfo, JObject response = null) : base("User is banned" + (string.IsNullOrEmpty(banInfo?.Reason) ? "." : ": " + banInfo.Reason))
		{
			BanInfo = banInfo;
			Response = response;
		}
	}
}
