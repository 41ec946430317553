using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Opens web pages for the game (surveys, store pages) and finds the marketing site, where
	/// tracking hits and store redirects go, through the online session.
	/// </summary>
	[Component("Online Platform/Browser", false)]
	[KeepInHeadlessMode(true)]
	public class BrowserComponent : Component
	{
		private string marketingSite;

		/// <summary>
		/// Hands the url to the device, which opens it (in its own browser when external).
		/// </summary>
		public void OpenUrl(string url, bool external = false)
		{
			Log.Info($"Opening {(external ? "external " : "")}url {url}");
		}

		/// <summary>
		/// The marketing site's url, located once through the session's federation (again with
		/// refresh); null without a session.
		/// </summary>
		public async Task<string> FindMarketingSite(CancellationToken ct, bool refresh)
		{
			Session session = World.GetAuthentication()?.Session;
			if (session == null)
			{
				return null;
			}
			if (marketingSite == null || refresh)
			{
				marketingSite = await session.Federation.LocateService(OnlineService.Marketing, ct: ct);
			}
			return marketingSite;
		}

		/// <summary>
		/// Opens the store page of the game that the igp code names, through the marketing site's
		/// redirect; ctg tells where the player came from.
		/// </summary>
		public async Task<ResultWithException> RedirectToAppStore(CancellationToken ct, string igpCode, string ctg)
		{
			try
			{
				string site = await FindMarketingSite(ct, false);
				if (string.IsNullOrEmpty(site))
				{
					return new ConnectionException("No marketing site to redirect to the store.");
				}
				GameApplication application = GameApplication.Instance;
				OpenUrl($"{site.TrimEnd('/')}/redir/?from={Uri.EscapeDataString(application.Game)}&game={Uri.EscapeDataString(igpCode)}&ctg={Uri.EscapeDataString(ctg)}&lg={Uri.EscapeDataString(application.LanguageCode)}&country={Uri.EscapeDataString(application.Country)}", true);
				return true;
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
	}

	public static class BrowserExtensions
	{
		public static BrowserComponent GetBrowser(this World world)
		{
			return world?.GetGlobalComponent<BrowserComponent>();
		}
	}
}
