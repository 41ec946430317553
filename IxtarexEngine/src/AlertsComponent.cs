using System;
using System.Collections.Generic;
using Ixtarex.OnlinePlatform;

namespace Ixtarex.Engine
{
	/// <summary>
	/// What an alert tells of.
	/// </summary>
	public enum AlertType
	{
		/// <summary>
		/// A post on the wall of a target (a clan's wall).
		/// </summary>
		WallPost,
		/// <summary>
		/// A request to join a target (a clan).
		/// </summary>
		GroupRequest
	}

	/// <summary>
	/// An alert received for one of a user's targets.
	/// </summary>
	public class Alert : EventArgs
	{
		public Alert(AlertType type)
		{
			Type = type;
		}

		public AlertType Type { get; private set; }
	}

	/// <summary>
	/// A user's alerts: the targets (clans and the like) whose alerts the user gets, each raised
	/// by NewAlert as the platform's alert service delivers it (this build has no client of that
	/// service, so none comes). Initialized once started; Reload asks for the current targets'
	/// alerts again.
	/// </summary>
	[Component("Online Platform/Social/Alerts", false)]
	public class AlertsComponent : Component
	{
		public List<Credential> Targets { get; set; } = new List<Credential>();

		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool IsInitialized { get; private set; }

		public event EventHandler<Alert> NewAlert;

		public override void OnStart()
		{
			base.OnStart();
			IsInitialized = true;
		}

		public void Reload()
		{
		}
	}
}
