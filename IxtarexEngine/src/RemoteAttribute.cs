using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a component method that one side of a networked game calls on the other:
	/// [Remote(caller, executor, reliable)]. Caller tells who may call it, executor where it runs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class RemoteAttribute : Attribute
	{
		[Flags]
		public enum Permission
		{
			None = 0,
			/// <summary>
			/// A server running inside a client process (embedded).
			/// </summary>
			Local = 1,
			/// <summary>
			/// A server process of its own.
			/// </summary>
			Dedicated = 2,
			Server = Local | Dedicated,
			Client = 4,
			Any = Server | Client,
			All = Any,
			/// <summary>
			/// The side that owns the synchronization: the server.
			/// </summary>
			Owner = Server
		}

		public RemoteAttribute(Permission caller, Permission executor = Permission.Server, bool reliable = true)
		{
			Caller = caller;
			Executor = executor;
			Reliable = reliable;
		}

		public Permission Caller { get; private set; }

		public Permission Executor { get; private set; }

		public bool Reliable { get; private set; }
	}

	/// <summary>
	/// Where a remote call came from: the channel it arrived on and, on a server, the caller's
	/// online session when it is known.
	/// </summary>
	public class RemoteSource
	{
		public RemoteSource(IChannel channel, Ixtarex.OnlinePlatform.Session session = null)
		{
			Channel = channel;
			Session = session;
		}

		public IChannel Channel { get; private set; }

		public Ixtarex.OnlinePlatform.Session Session { get; private set; }

		/// <summary>
		/// The caller's federation id, from its session.
		/// </summary>
		public Ixtarex.OnlinePlatform.Credential? FedId => Session?.FedId;
	}
}
