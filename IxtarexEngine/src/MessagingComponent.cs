using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The users' messaging data (their alerts), one game object per user.
	/// </summary>
	[Component("Online Platform/Social/Messaging", false)]
	public class MessagingComponent : UserComponentManager
	{
		/// <summary>
		/// The user's component once the user's data is ready.
		/// </summary>
		public Task<T> GetUserComponentAsync<T>(Credential credential, CancellationToken ct) where T : class
		{
			ct.ThrowIfCancellationRequested();
			return Task.FromResult(GetUserComponent<T>(credential));
		}
	}

	public static class MessagingExtensions
	{
		public static MessagingComponent GetMessaging(this World world)
		{
			return world?.GetGlobalComponent<MessagingComponent>();
		}
	}
}
