using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The base of the components that work on clans through the user's online session: Init
	/// runs when the component is created, InitAsync once the session is open (at start, or when
	/// it opens later), and IsInitialized is set when it is done. LogGeneric logs what failed.
	/// </summary>
	public abstract class ClanBaseComponent : Component
	{
		public const string LogCategory = "Clan";

		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// The world's online session; null while there is none.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public Session Session => World?.GetAuthentication()?.Session;

		[Ixtarex.Templates.TemplateIgnore(true)]
		public Credential FedId => Session?.FedId ?? default(Credential);

		/// <summary>
		/// Whether the session is open.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool IsConnected => Session != null && Session.IsOpen;

		protected override void OnCreate()
		{
			base.OnCreate();
			Init();
		}

		public override void OnStart()
		{
			base.OnStart();
			AuthenticationComponent authentication = World.GetAuthentication();
			if (authentication != null)
			{
				authentication.OpenSessionSucceded += Authentication_OpenSessionSucceded;
			}
			if (Session != null && !IsInitialized)
			{
				InitAsync(CancellationToken).FireAndForgetTask();
			}
		}

		public override void OnStop()
		{
			base.OnStop();
			AuthenticationComponent authentication = World.GetAuthentication();
			if (authentication != null)
			{
				authentication.OpenSessionSucceded -= Authentication_OpenSessionSucceded;
			}
		}

		private void Authentication_OpenSessionSucceded(AuthenticationComponent sender, Session session)
		{
			if (!IsInitialized)
			{
				InitAsync(CancellationToken).FireAndForgetTask();
			}
		}

		protected virtual void Init()
		{
		}

		protected virtual Task InitAsync(CancellationToken ct)
		{
			IsInitialized = true;
			return Task.CompletedTask;
		}

		protected void LogGeneric(Exception e, [CallerMemberName] string member = "")
		{
			if (!(e is OperationCanceledException))
			{
				Log.Error($"{GetType().Name}.{member} failed: {e.Message}", LogCategory, e);
			}
		}

		protected void LogGeneric(string message)
		{
			Log.Warning(message, LogCategory);
		}
	}
}
