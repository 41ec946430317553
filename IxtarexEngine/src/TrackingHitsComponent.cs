/*
 * Sends marketing tracking hits for the game: a launch hit after the first session opens, a resume
 * hit on later focus gains, and link hits that callers request for store, review, Facebook,
 * policy, terms and custom pages. Every hit needs an open session and a browser component, then
 * looks up the marketing site URL and stops quietly if none comes back. On Android, launch and
 * resume hits go out as federation HTTP requests, and their outcome is recorded in local storage;
 * other platforms pass them to the native engine library. Remote push notifications that carry an
 * igp code can send the player to an app store. The class also holds an optional native object
 * pointer, with dispose logic and a token-based field setter.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.Notifications;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
	[Component("Online Platform/Business/Tracking Hits", false)]
	[KeepInHeadlessMode(true)]
	public class TrackingHitsComponent : Component, IDisposable, INativeReference, IFastAccess
	{
		public const string TrackingHitsLogCategory = "TrackingHits";

		/// <summary>
		/// Directory for launch and resume hits; the link hits use "redir/" instead.
		/// </summary>
		public const string LoadingHitBaseUrlDirectory = "redir/iphoneloading.php";

		/// <summary>
		/// Native object pointer; IntPtr.Zero means none was set or it has been released, and
		/// reading Self then throws.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Set once Dispose2 has run, so later calls do nothing.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Built lazily by GetFastAccessToken and shared by all instances.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Stays true until the first session opening, which sends the launch hit; while it is
		/// true, focus gains send no resume hit.
		/// </summary>
		private bool isFirstTime = true;

		/// <summary>
		/// When false, the native object is owned elsewhere, so CloseHandle never destructs it.
		/// </summary>
		private bool autoDestroy = true;

		[DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
		private static extern void TrackingHitsComponent_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
		private static extern void TrackingHitsComponent_HitLaunched(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl);

		[DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
		private static extern void TrackingHitsComponent_HitResumed(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl);

		/// <summary>
		/// Fetched from the world in OnStart only when null, and cleared in OnStop, so each start
		/// looks it up again.
		/// </summary>
		private NotificationComponent NotificationComponent
		{
			get;
			set;
		}

		public override void OnStart()
		{
			base.OnStart();
			if (this.NotificationComponent == null)
			{
				this.NotificationComponent = this.World.GetGlobalComponent<NotificationComponent>();
			}
			// Handlers attach only when IsServer has the value false. A null value gives
			// GetValueOrDefault false, then HasValue false, so an undecided world subscribes to
			// nothing.
			Nullable<bool> isServer = this.World.IsServer;
			if ((isServer.GetValueOrDefault() == false ? isServer.HasValue : false) && this.NotificationComponent != null)
			{
				INotificationSystem system = this.NotificationComponent.System;
				system.NotificationReceived += new EventHandler<Notification>(this.NotificationReceiver_NotificationReceived);
				base.World.AppFocusGained += new Action(this.World_AppFocusGained);
				// Notifications that launched the app arrived before the handler existed, so they
				// are replayed through it here.
				foreach (Notification notification in system.LaunchNotifications)
				{
					this.NotificationReceiver_NotificationReceived(system, notification);
				}
			}
			Nullable<bool> isServerNow = this.World.IsServer;
			if ((isServerNow.GetValueOrDefault() == false ? isServerNow.HasValue : false))
			{
				// Session openings drive both the credential refresh and the launch hit.
				this.World.GetAuthentication().OpenSessionSucceded += this.Authentication_OpenSessionSucceded;
			}
		}

		public override void OnStop()
		{
			base.OnStop();
			if (this.NotificationComponent != null)
			{
				// The AppFocusGained handler is removed here as well, so a stop/start cycle keeps a
				// single focus subscription.
				base.World.AppFocusGained -= new Action(this.World_AppFocusGained);
				this.NotificationComponent.System.NotificationReceived -= new EventHandler<Notification>(this.NotificationReceiver_NotificationReceived);
				// Clearing the property makes the next OnStart fetch the global component again.
				this.NotificationComponent = null;
			}
			Nullable<bool> isServer = this.World.IsServer;
			if ((isServer.GetValueOrDefault() == false ? isServer.HasValue : false))
			{
				this.World.GetAuthentication().OpenSessionSucceded -= this.Authentication_OpenSessionSucceded;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Delegates compare by target and method, so this new Action matches the one added in
			// OnStart.
			base.World.AppFocusGained -= new Action(this.World_AppFocusGained);
		}

		private void NotificationReceiver_NotificationReceived(object sender, Notification e)
		{
			// Missing parameters default to empty strings, which fail the check below.
			string type = e.Params.Get<string>("type", "", null);
			string igpCode = e.Params.Get<string>("igpcode", "", null);
			// Only remote notifications of type "igpcode" that carry a non-empty code start a
			// redirect; local ones are ignored.
			if (type == "igpcode" && !string.IsNullOrEmpty(igpCode) && e.Type == NotificationType.Remote)
			{
				// The redirect runs unawaited, so the notification event returns at once; the
				// world's token cancels it.
				MoreAsync.FireAndForgetTask(this.RedirectToAppStoreFromIgp(base.World.CancellationToken, igpCode, e), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "NotificationReceiver_NotificationReceived", 92);
			}
		}

		private void World_AppFocusGained()
		{
			Nullable<bool> isServer = this.World.IsServer;
			// Here only a value of true returns early, so a null IsServer goes on, unlike the
			// subscription checks in OnStart.
			if ((isServer.GetValueOrDefault() == true ? isServer.HasValue : false))
			{
				return;
			}
			// Focus gains before the first session opening send nothing, so a focus gain before
			// the launch hit is not reported as a resume.
			if (!this.isFirstTime)
			{
				MoreAsync.FireAndForgetTask(this.HitGameResumed(base.World.CancellationToken), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "World_AppFocusGained", 101);
			}
		}

		private void Authentication_OpenSessionSucceded(AuthenticationComponent sender, Session session)
		{
			Nullable<bool> isServer = this.World.IsServer;
			if ((isServer.GetValueOrDefault() == true ? isServer.HasValue : false))
			{
				return;
			}
			// Credentials are refreshed on every session opening, not just the first.
			MoreAsync.FireAndForgetTask(this.UpdateCredentials(sender, session), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "Authentication_OpenSessionSucceded", 107);
			if (this.isFirstTime)
			{
				// The flag is cleared before the hit starts, so a later session opening never
				// sends a second launch hit, even if the first one failed.
				this.isFirstTime = false;
				MoreAsync.FireAndForgetTask(this.HitGameLaunched(base.World.CancellationToken), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "Authentication_OpenSessionSucceded", 111);
			}
		}

		/// <summary>
		/// Sends the launch hit. On Android the response decides what SaveOfflineLaunchResume
		/// stores: success clears the offline record, while a null response or an error status
		/// appends to it. On other platforms the native call gets the game code, version, language,
		/// index, GGI and marketing URL, and nothing is stored.
		/// </summary>
		public async Task HitGameLaunched(CancellationToken ct)
		{
			// The null-conditional covers a missing authentication component; a missing session or
			// browser also ends the hit without sending anything.
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			// A null or empty marketing URL leaves no site to hit, so nothing is sent or recorded.
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, LoadingHitBaseUrlDirectory);
				request.AddGame();
				request.AddCountry();
				request.AddLanguage();
				request.AddIgpVersion();
				request.AddDevice();
				request.AddFirmware();
				request.AddUniqueDeviceIdentifier();
				request.AddInstallDate();
				request.AddGVersion();
				request.AddJailBroken();
				request.AddDeviceDate();
				request.AddIdfa();
				request.AddIdfv();
				request.AddIdfaOptout();
				// StartHitRequest returns null on cancellation or on online-request errors, and
				// that counts as a failure below.
				HttpResponseMessage response = await this.StartHitRequest(request, ct);
				this.SaveOfflineLaunchResume(response?.IsSuccessStatusCode ?? false, true);
			}
			else
			{
				TrackingHitsComponent.HitLaunched(GameApplication.Instance.GameCode, GameApplication.Instance.Version, GameApplication.Instance.LanguageCode, GameApplication.Instance.LanguageIndex, GameApplication.Instance.GGI, marketingUrl);
			}
		}

		/// <summary>
		/// Follows the same flow as HitGameLaunched and is started from focus gains after the
		/// launch hit.
		/// </summary>
		public async Task HitGameResumed(CancellationToken ct)
		{
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, LoadingHitBaseUrlDirectory);
				request.AddGame();
				request.AddCountry();
				request.AddLanguage();
				request.AddIgpVersion();
				request.AddDevice();
				request.AddFirmware();
				request.AddUniqueDeviceIdentifier();
				request.AddInstallDate();
				request.AddGVersion();
				request.AddJailBroken();
				request.AddDeviceDate();
				request.AddIdfa();
				request.AddIdfv();
				request.AddIdfaOptout();
				// On Android, these two fields are all that separate a resume request from a
				// launch request.
				request.AddResume();
				request.AddOfflineLaunches();
				HttpResponseMessage response = await this.StartHitRequest(request, ct);
				// Passing false marks the stored entry as a resume, which puts an "F" before its
				// "#".
				this.SaveOfflineLaunchResume(response?.IsSuccessStatusCode ?? false, false);
			}
			else
			{
				TrackingHitsComponent.HitResumed(GameApplication.Instance.GameCode, GameApplication.Instance.Version, GameApplication.Instance.LanguageCode, GameApplication.Instance.LanguageIndex, GameApplication.Instance.GGI, marketingUrl);
			}
		}

		/// <summary>
		/// promotedGame is passed through as given, even when empty; ctg falls back to the game
		/// name when null or empty.
		/// </summary>
		public async Task HitIgpBuyLink(CancellationToken ct, string promotedGame = "", string ctg = "")
		{
			// These link hits, like launch and resume, send nothing without a session or a
			// browser.
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, "redir/");
			request.AddOperator();
			request.AddPP();
			request.AddPromotedGame(promotedGame);
			request.AddVersion();
			request.AddLanguage();
			request.AddCountry();
			request.AddDevice();
			request.AddClientId();
			request.AddFirmware();
			request.AddUniqueDeviceIdentifier();
			request.AddCtg((!string.IsNullOrEmpty(ctg) ? ctg : GameApplication.Instance.Game));
			request.AddIdfa();
			request.AddIdfv();
			request.AddAge();
			request.AddGender();
			// The request runs unawaited, so the returned task completes once the request has
			// started. Its response is discarded and nothing is written to local storage.
			MoreAsync.FireAndForgetTask((Task)this.StartHitRequest(request, ct), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "HitIgpBuyLink", 218);
		}

		/// <summary>
		/// Review hit; it follows HitIgpBuyLink's flow but sends from, type "review", and the game
		/// name as both game and ctg.
		/// </summary>
		public async Task HitReview(CancellationToken ct)
		{
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, "redir/");
			request.AddFrom();
			request.AddOperator();
			request.AddPP();
			request.AddType("review");
			request.AddGame();
			request.AddVersion();
			request.AddLanguage();
			request.AddCountry();
			request.AddDevice();
			request.AddFirmware();
			request.AddUniqueDeviceIdentifier();
			request.AddCtg(GameApplication.Instance.Game);
			request.AddIdfa();
			request.AddIdfv();
			request.AddAge();
			request.AddGender();
			MoreAsync.FireAndForgetTask((Task)this.StartHitRequest(request, ct), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "HitReview", 247);
		}

		/// <summary>
		/// Unlike the other link hits, this one sends no unique device identifier, IDFA, IDFV or
		/// ctg; Android adds four OS and identifier fields instead.
		/// </summary>
		public async Task HitFacebookLink(CancellationToken ct)
		{
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, "redir/");
			request.AddFrom();
			request.AddOperator();
			request.AddType("facebook");
			request.AddPromotedGame(GameApplication.Instance.Game);
			request.AddGameVersion();
			request.AddLanguage();
			request.AddCountry();
			request.AddDevice();
			request.AddFirmware();
			request.AddAge();
			request.AddDecrypted();
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				request.AddAndroidOS();
				request.AddAndroidUDID();
				request.AddAndroidHDIDFV();
				request.AddAndroidUID();
			}
			MoreAsync.FireAndForgetTask((Task)this.StartHitRequest(request, ct), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "HitFacebookLink", 290);
		}

		/// <summary>
		/// HitPrivacyPolicy and HitTermsOfUse build the same field set; only the caller name given
		/// to FireAndForgetTask differs.
		/// </summary>
		public async Task HitPrivacyPolicy(CancellationToken ct)
		{
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, "redir/");
			request.AddFrom();
			request.AddOperator();
			request.AddVersion();
			request.AddLanguage();
			request.AddCountry();
			request.AddDevice();
			request.AddFirmware();
			request.AddUniqueDeviceIdentifier();
			request.AddCtg(GameApplication.Instance.Game);
			request.AddIdfa();
			request.AddIdfv();
			MoreAsync.FireAndForgetTask((Task)this.StartHitRequest(request, ct), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "HitPrivacyPolicy", 314);
		}

		public async Task HitTermsOfUse(CancellationToken ct)
		{
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, "redir/");
			request.AddFrom();
			request.AddOperator();
			request.AddVersion();
			request.AddLanguage();
			request.AddCountry();
			request.AddDevice();
			request.AddFirmware();
			request.AddUniqueDeviceIdentifier();
			request.AddCtg(GameApplication.Instance.Game);
			request.AddIdfa();
			request.AddIdfv();
			MoreAsync.FireAndForgetTask((Task)this.StartHitRequest(request, ct), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "HitTermsOfUse", 338);
		}

		/// <summary>
		/// Sends the same fields as the privacy and terms hits, but the caller's ctg goes to AddCtg
		/// unchanged, with no fallback.
		/// </summary>
		public async Task HitCustom(CancellationToken ct, string ctg)
		{
			if (this.World.GetAuthentication()?.Session == null || this.World.GetBrowser() == null)
			{
				return;
			}
			string marketingUrl = await this.World.GetBrowser().FindMarketingSite(ct, false);
			if (string.IsNullOrEmpty(marketingUrl))
			{
				return;
			}
			HitsFedRequestMessage request = new HitsFedRequestMessage(base.World, marketingUrl, "redir/");
			request.AddFrom();
			request.AddOperator();
			request.AddVersion();
			request.AddLanguage();
			request.AddCountry();
			request.AddDevice();
			request.AddFirmware();
			request.AddUniqueDeviceIdentifier();
			request.AddCtg(ctg);
			request.AddIdfa();
			request.AddIdfv();
			MoreAsync.FireAndForgetTask((Task)this.StartHitRequest(request, ct), "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "HitCustom", 362);
		}

		/// <summary>
		/// Returns the federation response, or null when there is no session, the token is
		/// cancelled, or the send throws an IOnlineRequestException; any other exception reaches
		/// the caller.
		/// </summary>
		public async Task<HttpResponseMessage> StartHitRequest(HitsFedRequestMessage request, CancellationToken ct)
		{
			try
			{
				// The session is read again here because the hit methods awaited the marketing URL
				// lookup after their own check.
				if (this.World.GetAuthentication().Session == null)
				{
					return null;
				}
				return await this.World.GetAuthentication().Session.Federation.SendRequest(request, ct, "D:\\Jenkins\\workspace\\Ghost_Engine_master\\Engine\\Engine\\Component\\Tracking\\TrackingHitsComponent.cs", "StartHitRequest", 370);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exception) when (exception is IOnlineRequestException)
			{
			}
			return null;
		}

		/// <summary>
		/// Keeps a running record of launch and resume hits that did not succeed.
		/// </summary>
		private void SaveOfflineLaunchResume(bool wasRequestSuccess, bool wasLaunch)
		{
			// Looked up with GetComponent rather than the world's global lookup; when it is
			// absent, the outcome is not recorded.
			LocalStorageComponent localStorage = base.GetComponent<LocalStorageComponent>();
			if (localStorage == null)
			{
				return;
			}
			if (wasRequestSuccess)
			{
				// Any successful hit, launch or resume, clears the whole record.
				localStorage.Set("hitOfflineDateS", "");
			}
			else
			{
				// Each failure appends the local time as yyyy-MM-dd HH:mm:ss, then "#" for a
				// launch or "F#" for a resume. Starting from "", a failed launch followed by a
				// failed resume leaves "<time1>#<time2>F#".
				object[] parts = new object[] { localStorage.Get<string>("hitOfflineDateS", "") + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), (wasLaunch ? "#" : "F#") };
				localStorage.Set("hitOfflineDateS", string.Concat(parts));
			}
			localStorage.Save();
		}

		/// <summary>
		/// Copies the player's own credentials onto GameApplication by type, converting each one to
		/// a string. Types not listed are skipped, and if a type repeats, the last one in the list
		/// wins.
		/// </summary>
		private async Task UpdateCredentials(AuthenticationComponent sender, Session session)
		{
			IReadOnlyList<Credential> credentials = await session.GetCredentialList(Credential.Me, this.World.CancellationToken);
			// The world's token is checked, not a hit token, so nothing is written once it has
			// been cancelled during the fetch.
			if (this.World.CancellationToken.IsCancellationRequested)
			{
				return;
			}
			foreach (Credential credential in credentials)
			{
				switch (credential.CredentialType)
				{
					case CredentialType.Facebook:
					{
						GameApplication.Instance.Facebook = (string)credential;
						break;
					}
					case CredentialType.GameCenter:
					{
						GameApplication.Instance.GameCenter = (string)credential;
						break;
					}
					case CredentialType.GLLive:
					{
						GameApplication.Instance.GLLive = (string)credential;
						break;
					}
					case CredentialType.GameApi:
					{
						GameApplication.Instance.GameApi = (string)credential;
						break;
					}
					case CredentialType.GameCircle:
					{
						GameApplication.Instance.GameCircle = (string)credential;
						break;
					}
					case CredentialType.Msn:
					{
						GameApplication.Instance.Msn = (string)credential;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Notifications that opened the app or arrived while it was in the background always
		/// redirect, with ctg "PUSH_R". A foreground notification uses "PUSH" and redirects only if
		/// ShouldRedirectToAppStore returns true, which by default it does not.
		/// </summary>
		private async Task RedirectToAppStoreFromIgp(CancellationToken ct, string igpcode, Notification e)
		{
			bool shouldRedirect;
			if (this.World.GetBrowser() == null)
			{
				return;
			}
			string ctg = (e.WasAppLaunchedFromNotification || e.WasInBackground ? "PUSH_R" : "PUSH");
			if (e.WasAppLaunchedFromNotification || e.WasInBackground)
			{
				shouldRedirect = true;
			}
			else
			{
				shouldRedirect = await this.ShouldRedirectToAppStore(ct, e);
			}
			if (shouldRedirect)
			{
				ResultWithException result = await this.World.GetBrowser().RedirectToAppStore(ct, igpcode, ctg);
				// The result converts to false on failure, and the failed result is then handed to
				// OnRedirectFailed.
				if (!(bool)result)
				{
					this.OnRedirectFailed(result);
				}
			}
		}

		/// <summary>
		/// Hook for subclasses; the base class ignores the failure.
		/// </summary>
		protected virtual void OnRedirectFailed(ResultWithException result)
		{
		}

		/// <summary>
		/// Returning false by default means foreground pushes never redirect unless a subclass
		/// overrides this.
		/// </summary>
		protected virtual Task<bool> ShouldRedirectToAppStore(CancellationToken ct, Ixtarex.Engine.Notifications.Notification notification)
		{
			return Task.FromResult<bool>(false);
		}

		/// <summary>
		/// Throws ObjectDisposedException while no pointer is held, either before InitSelf or after
		/// CloseHandle has released it.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr Ixtarex.Engine.INativeReference.Self
		{
			get
			{
				if (this.self == IntPtr.Zero)
				{
					throw new ObjectDisposedException(string.Format("Object {0} is disposed.", base.GetType().Name));
				}
				return this.self;
			}
		}

		/// <summary>
		/// Raised once, and only when Dispose2 runs with disposing true.
		/// </summary>
		protected event Action Disposing;

		/// <summary>
		/// Stores the native pointer. With autoDestroy false the native side keeps ownership, and
		/// finalization is suppressed, so the not-disposed warning never prints.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// Destructs only a live pointer that this object owns, then zeroes it, so repeated
			// calls do nothing.
			if (this.self != IntPtr.Zero && this.autoDestroy)
			{
				TrackingHitsComponent.TrackingHitsComponent_Destruct(this.self);
				this.self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Finalization is suppressed after disposal, so the finalizer warning appears only for
		/// objects that were never disposed.
		/// </summary>
		void System.IDisposable.Dispose()
		{
			this.Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// disposed is set after CloseHandle, so the Disposing handlers and the native destruct run
		/// at most once.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					Action handler = this.Disposing;
					if (handler != null)
					{
						handler();
					}
				}
				this.CloseHandle();
				this.disposed = true;
			}
		}

		/// <summary>
		/// Only logs a warning; the native object is not released here.
		/// </summary>
		~TrackingHitsComponent()
		{
			Console.WriteLine("WARNING: Object of type TrackingHitsComponent was not disposed");
		}

		/// <summary>
		/// HitLaunched and HitResumed forward straight to the native library; HitGameLaunched and
		/// HitGameResumed use them on every platform except Android.
		/// </summary>
		public static void HitLaunched(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl)
		{
			TrackingHitsComponent.TrackingHitsComponent_HitLaunched(gameCode, gameVersion, gameLanguage, languageIndex, ggi, baseUrl);
		}

		public static void HitResumed(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl)
		{
			TrackingHitsComponent.TrackingHitsComponent_HitResumed(gameCode, gameVersion, gameLanguage, languageIndex, ggi, baseUrl);
		}

		public TrackingHitsComponent()
		{
		}

		/// <summary>
		/// Writes a field by fast-access token. At level 0 the tokens map to fields of this class:
		/// 1 isFirstTime, 2 self, 3 Disposing, 4 autoDestroy, 5 disposed, 6 NotificationComponent,
		/// and 7, the read-only Self property, which is accepted and ignored. Any other level-0
		/// token throws FastAccessException. Higher levels go to the base class with the level
		/// lowered by one.
		/// </summary>
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level == 0)
			{
				int num = token;
				if (num <= 3)
				{
					if (num != 1)
					{
						if (num == 2)
						{
							this.self = (IntPtr)value;
							return;
						}
						else if (num == 3)
						{
							this.Disposing = (Action)value;
							return;
						}
						throw new FastAccessException(token);
					}
					else
					{
						this.isFirstTime = (bool)value;
						return;
					}
				}
				else if (num != 4)
				{
					if (num != 5)
					{
						if (num != 6)
						{
							if (num != 7)
							{
								throw new FastAccessException(token);
							}
							else
							{
								return;
							}
						}
						else
						{
							this.NotificationComponent = (NotificationComponent)value;
							return;
						}
					}
					else
					{
						this.disposed = (bool)value;
						return;
					}
				}
				else
				{
					this.autoDestroy = (bool)value;
					return;
				}
			}
			else
			{
				base.WriteFastValue(token, level - 1, value);
				return;
			}
		}

		/// <summary>
		/// Maps a field key to a token, building the table once under the type-wide lock that
		/// Synchronized takes on a static method. A key found here gets the level shifted in from
		/// bit 24 up, so "self" at level 1 gives 2 | (1 &lt;&lt; 24) = 16777218. Keys not found
		/// here are resolved by Component at level + 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(7)
				{
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.TrackingHitsComponent", "isFirstTime")] = 1,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.TrackingHitsComponent", "self")] = 2,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.TrackingHitsComponent", "Disposing")] = 3,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.TrackingHitsComponent", "autoDestroy")] = 4,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.TrackingHitsComponent", "disposed")] = 5,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.TrackingHitsComponent", "NotificationComponent")] = 6,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.TrackingHitsComponent", "Ixtarex.Engine.INativeReference.Self")] = 7
				};
			}
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
			{
				token = Component.ResolveComponentFastToken(fastTokenKey, level + 1);
			}
			else
			{
				token |= level << 24;
			}
			return token;
		}
	}
}
