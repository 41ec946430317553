using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The main part of a user's profile: whose it is (FedId, and the Session it was loaded with)
	/// and the name other players see. DoSaveProfile writes what the profile keeps; subclasses add
	/// their own data to it.
	/// </summary>
	[Component("Game/Network/Main Profile", false)]
	public class MainProfileComponent : ProfileComponent
	{
		public string Alias { get; set; } = "";

		[TemplateIgnore(true)]
		[Browsable(false)]
		public Credential FedId { get; set; }

		[TemplateIgnore(true)]
		[Browsable(false)]
		public Session Session { get; set; }

		/// <summary>
		/// The main profile keeps nothing outside its object.
		/// </summary>
		protected virtual Task DoSaveProfile(CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			return Task.CompletedTask;
		}
	}
}
