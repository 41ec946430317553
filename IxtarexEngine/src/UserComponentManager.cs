using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Keeps one game object per user (Credential.Me for the local user), made from UserTemplate
	/// when first asked for and held under the manager's game object; the user's data lives in
	/// its components.
	/// </summary>
	public abstract class UserComponentManager : Component
	{
		private readonly Dictionary<Credential, GameObject> users = new Dictionary<Credential, GameObject>();

		/// <summary>
		/// The template of a user's game object, relative to the data path; an empty object without
		/// one.
		/// </summary>
		public string UserTemplate { get; set; }

		/// <summary>
		/// The user's game object, made on first use and named by the user's credential. The
		/// local user's takes the FedId of the session once there is one: a server keeps each
		/// user's object under that name, and a connected client's synchronization pairs the
		/// server's with the one of that name here (or makes it, and then it is the user's).
		/// </summary>
		public virtual GameObject GetProfileGameObject(Credential credential)
		{
			Credential fedId = credential == Credential.Me ? World.GetAuthentication()?.FedId ?? default(Credential) : credential;
			string name = (fedId.IsValid ? fedId : credential).ToString();
			users.TryGetValue(credential, out GameObject user);
			user = GameObject.Children.FirstOrDefault(x => x.Name == name) ?? user;
			if (user == null)
			{
				user = string.IsNullOrEmpty(UserTemplate)
					? new GameObject()
					: GameApplication.Instance.GetSystem<TemplateSystem>().CreateGameObject(TemplateSystem.LoadTemplate(UserTemplate), World);
			}
			user.Name = name;
			if (user.Parent == null)
			{
				GameObject.AddGameObject(user);
			}
			users[credential] = user;
			return user;
		}

		public T GetUserComponent<T>() where T : class
		{
			return GetUserComponent<T>(Credential.Me);
		}

		public T GetUserComponent<T>(Credential credential) where T : class
		{
			return GetProfileGameObject(credential)?.GetComponent<T>();
		}

		/// <summary>
		/// The local user's component once the user's data is ready.
		/// </summary>
		public virtual Task<T> GetUserComponentAsync<T>(CancellationToken ct) where T : class
		{
			ct.ThrowIfCancellationRequested();
			return Task.FromResult(GetUserComponent<T>());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			users.Clear();
		}
	}

	/// <summary>
	/// The users' data from the CRM (customer relationship) service: advertising profile and
	/// the like.
	/// </summary>
	[Component("Online Platform/Business/Crm", false)]
	public class CrmComponent : UserComponentManager
	{
	}

	/// <summary>
	/// The advertising profile of a user, as the CRM knows it.
	/// </summary>
	[Component("Online Platform/Business/Ads", false)]
	public class AdsComponent : Component
	{
		public int? Age { get; set; }

		public string Gender { get; set; }
	}

	/// <summary>
	/// The device's push notification registration.
	/// </summary>
	[Component("Online Platform/Notification", false)]
	public class NotificationComponent : Component
	{
		/// <summary>
		/// The token the device's push service gave; empty until it gives one.
		/// </summary>
		public string DeviceToken { get; set; } = "";

		/// <summary>
		/// The platform's notification system, given by the platform's notification module;
		/// null where the platform has none.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public Notifications.INotificationSystem System { get; set; }
	}

	public static class UserComponentExtensions
	{
		public static CrmComponent GetCRM(this World world)
		{
			return world?.GetGlobalComponent<CrmComponent>();
		}

		public static NotificationComponent GetNotification(this World world)
		{
			return world?.GetGlobalComponent<NotificationComponent>();
		}
	}
}
