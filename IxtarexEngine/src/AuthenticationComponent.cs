using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Authentication;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The user's online session. Connect reaches the backend through the federation (the
	/// environment switcher given by -EnvironmentSwitcherUrl, the game's client id, -DataCenter,
	/// made at creation) and opens an anonymous session: the anonymous credential is made once per device and kept
	/// in local storage. With -Offline nothing is reached and Session stays null.
	/// </summary>
	[Component("Online Platform/Authentication", false)]
	[KeepInHeadlessMode(true)]
	public class AuthenticationComponent : Component
	{
		public delegate void OpenSessionSuccededHandler(AuthenticationComponent sender, Session session);

		private Credential anonymousCredential;

		[Ixtarex.Templates.TemplateIgnore(true)]
		public Federation Federation { get; private set; }

		[Ixtarex.Templates.TemplateIgnore(true)]
		public Session Session { get; private set; }

		[Ixtarex.Templates.TemplateIgnore(true)]
		public DeviceInfos DeviceInfos { get; private set; }

		public Credential FedId => Session?.FedId ?? default(Credential);

		/// <summary>
		/// This device's anonymous credential, made on first use and kept in local storage.
		/// </summary>
		public Credential AnonymousCredential
		{
			get
			{
				if (!anonymousCredential.IsValid)
				{
					LocalStorageComponent storage = World?.GetLocalStorage();
					string stored = storage?.Get("anonymousCredential", (string)null);
					if (!string.IsNullOrEmpty(stored))
					{
						anonymousCredential = Credential.Parse(stored);
					}
					else
					{
						anonymousCredential = new Credential(CredentialType.anonymous, Guid.NewGuid().ToString("N"));
						storage?.Set("anonymousCredential", anonymousCredential.ToString());
						storage?.Save();
					}
				}
				return anonymousCredential;
			}
		}

		/// <summary>
		/// The credential and password a game server signs in with; its session acts for the
		/// players (profile writes with impersonation scopes).
		/// </summary>
		public Credential SuperCredential { get; set; }

		public string SuperPassword { get; set; }

		public event OpenSessionSuccededHandler OpenSessionSucceded;

		protected override void OnCreate()
		{
			base.OnCreate();
			DeviceInfos = DeviceInfos.FromDevice(GameApplication.Instance.Args.Country);
			// The online platform is known from the start (online modes authenticate through it
			// before they look for a room); sessions open on first use.
			GameApplication.Arguments args = GameApplication.Instance.Args;
			if (!args.Offline && !string.IsNullOrEmpty(args.EnvironmentSwitcherUrl))
			{
				Federation = new Federation(args.ClientId ?? GameApplication.Instance.ClientId, args.EnvironmentSwitcherUrl, args.DataCenter, defaultProtocol: args.DefaultProtocol);
			}
		}

		/// <summary>
		/// Opens the anonymous session unless one is open; the failure is returned.
		/// </summary>
		public async Task<ResultWithException> Connect(CancellationToken ct)
		{
			ResultWithException result = await OpenAnonymousSession(ct);
			return result ? Session != null : result;
		}

		/// <summary>
		/// Opens the anonymous session unless one is open; the failure is returned (offline, no
		/// session is opened and that is no failure).
		/// </summary>
		public async Task<ResultWithException> OpenAnonymousSession(CancellationToken ct)
		{
			try
			{
				await OpenSession(AnonymousCredential, null, ct);
				return Session != null || GameApplication.Instance.Args.Offline;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				return e;
			}
		}

		/// <summary>
		/// On a game server, a session that acts for a player: it opens with the super credential
		/// for that user. Null while the server has no online session of its own (offline).
		/// </summary>
		public async Task<Session> OpenSessionForUser(Credential forUser, CancellationToken ct)
		{
			ResultWithException opened = await OpenGameServerSession(ct);
			if (!opened || Session == null)
			{
				return null;
			}
			GameApplication.Arguments args = GameApplication.Instance.Args;
			Credential credential = SuperCredential.IsValid ? SuperCredential : Credential.Parse(args.SuperCredential ?? "");
			return await Federation.OpenSessionForUser(credential, SuperPassword ?? args.SuperPassword, forUser, args.DeviceId ?? PlatformInfo.GetAndroidID(), null, null, ct);
		}

		/// <summary>
		/// On a game server, opens the server's own session with the super credential (given by
		/// -SuperCredential and -SuperPassword, or set by the game); on a client, the anonymous
		/// session. The failure is returned.
		/// </summary>
		public async Task<ResultWithException> OpenGameServerSession(CancellationToken ct)
		{
			if (!World.IsServer())
			{
				return await Connect(ct);
			}
			GameApplication.Arguments args = GameApplication.Instance.Args;
			Credential credential = SuperCredential.IsValid ? SuperCredential : Credential.Parse(args.SuperCredential ?? "");
			if (!credential.IsValid)
			{
				return new ConnectionException("A game server needs a super credential to open its session.");
			}
			try
			{
				await OpenSession(credential, SuperPassword ?? args.SuperPassword, ct);
				return Session != null;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				return e;
			}
		}

		private async Task OpenSession(Credential credential, string password, CancellationToken ct)
		{
			if (Session != null && Session.IsOpen)
			{
				return;
			}
			GameApplication.Arguments args = GameApplication.Instance.Args;
			if (args.Offline)
			{
				return;
			}
			if (Federation == null)
			{
				throw new ConnectionException("No online platform: -EnvironmentSwitcherUrl is not given.");
			}
			Dictionary<string, object> deviceArgs = new Dictionary<string, object>
			{
				["country"] = DeviceInfos?.Country,
				["model"] = DeviceInfos?.Model
			};
			Session = await Federation.OpenSession(credential, password, args.DeviceId ?? PlatformInfo.GetAndroidID(), deviceArgs, null, ct);
			OpenSessionSucceded?.Invoke(this, Session);
		}

		/// <summary>
		/// Closes the session; the next Connect opens a new one.
		/// </summary>
		public void Disconnect()
		{
			Session?.Close();
			Session = null;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Disconnect();
			Federation?.Dispose();
			Federation = null;
		}
	}

	public static class AuthenticationExtensions
	{
		public static AuthenticationComponent GetAuthentication(this World world)
		{
			return world?.GetGlobalComponent<AuthenticationComponent>();
		}

		/// <summary>
		/// The federation of the world's authentication, null while offline.
		/// </summary>
		public static Federation GetOnlinePlatform(this World world)
		{
			return world.GetAuthentication()?.Federation;
		}
	}
}
