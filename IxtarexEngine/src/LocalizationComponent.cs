/*
 * Tracks which language and regional culture a world uses, and formats text, numbers, money, dates
 * and durations through World.GetLocalizationFormatter() using the current Culture. On clients,
 * OnCreate picks a starting language from local storage or the device language reported by a
 * native object, saves it and hands it to the MenuManager. Language changes go through
 * SetLanguageAsync, which first asks the server to store the code in the player's profile, then
 * updates local state and raises the change events in a fixed order. When an authentication
 * session opens, the client asks the server to align the profile language with the local one. The
 * native handle is created in the constructor and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[Ixtarex.Engine.Component("Game Definition/Localization", true)]
	public class LocalizationComponent : Component, IDisposable, INativeReference
	{
		/// <summary>
		/// Raised after every awaited LanguageChangedAsync handler has finished; when raised from
		/// SetLanguageRequest the previous culture is passed as null.
		/// </summary>
		public event LanguageChangedHandler LanguageChanged;
		/// <summary>
		/// Raised last in a change, after the formatter tables are cleaned and the new code is
		/// saved to local storage.
		/// </summary>
		internal event LanguageChangedHandler PostLanguageChanged;
		internal event LanguageChangedAsyncHandler LanguageChangedAsync;

		[Serializable]
		public delegate void LanguageChangedHandler(Culture? from, Culture to);

		[Serializable]
		internal delegate Task LanguageChangedAsyncHandler(Culture newCulture);

		/// <summary>
		/// Backing field; the setter below assigns it without raising any event, so listeners only
		/// hear about changes made through SetLanguageAsync or SetLanguageRequest.
		/// </summary>
		LanguageInfo language;
		public LanguageInfo Language
		{
			get
			{
				// On a server whose language was never set, the formatter's default language is
				// reported instead of null once the component is created.
				if (World.IsServer == true && Created && language == null)
					return World.GetLocalizationFormatter()?.DefaultLanguage;
				
				return language;
			}
			set { language = value; }
		}

		/// <summary>
		/// This is for files needing region formatting for numbers and money so language only is not enough
		/// </summary>
		public Culture Culture => new Culture(Language ?? World.GetLocalizationFormatter().DefaultLanguage, GameApplication.Instance.Country);
		/// <summary>
		/// Set in OnCreate when no forced language exists and the detected language is unsupported;
		/// while true, SetLanguageAsync proceeds even for the current language, and it is cleared
		/// there on success.
		/// </summary>
		public bool LanguagePromptNeeded { get; private set; }

		[Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern void LocalizationComponent_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr LocalizationComponent_Construct();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr LocalizationComponent_GetDeviceLanguageName(IntPtr self);

		/// <summary>
		/// When false, CloseHandle leaves the native object alone and the finalizer is suppressed.
		/// </summary>
		private bool autoDestroy = true;
		public bool DefaultArgumentsPassingIsDictionary { get; set; } = true;
		public bool MustFormatArguments { get; set; } = true;


		/// <summary>
		/// The native object must exist before OnCreate, because GetDeviceLanguageName reads
		/// through its handle.
		/// </summary>
		public LocalizationComponent()
		{
			ConstructNative();
		}

		protected override void OnCreate()
		{
			base.OnCreate();

			// Every formatting method below dereferences the formatter without a null check, so
			// creation fails early instead.
			if (World.GetLocalizationFormatter() == null)
			{
				throw new Exception("World.GetLocalizationFormatter() cannot be null if you enabled World.GetLocalization()");
			}

			if (World.IsServer == false)
			{
				string deviceLangName = GetDeviceLanguageName();

				// A stored "language" value takes priority over the device language, which is also
				// the default when the key is absent.
				string lang = World.GetLocalStorage()?.Get<string>("language", deviceLangName) ?? deviceLangName;
				string forcedLanguage = World.GetLocalStorage()?.Get<string>("forcedLanguage", "");
				// A two-character placeholder keeps the Substring(0, 2) below from throwing on
				// empty or one-character input.
				if (string.IsNullOrEmpty(lang) || lang.Length < 2)
					lang = "!!";
				// The zh-Hans test must come before the general zh- test: "zh-Hans-CN" becomes
				// "zh", "zh-Hant-TW" becomes "zt", and "en-US" becomes "en".
				if (lang.StartsWith("zh-Hans")) lang = "zh";
				else if (lang.StartsWith("zh-")) lang = "zt";
				else lang = lang.Substring(0, 2);

				// A forced language skips the support checks, so the stored code is kept even if
				// the formatter does not list it.
				if (string.IsNullOrEmpty(forcedLanguage))
				{
					// With a single supported language that language is used whatever the device
					// reports, and no prompt is requested.
					if (World.GetLocalizationFormatter().SupportedLanguages.Count == 1)
					{
						lang = World.GetLocalizationFormatter().SupportedLanguages.First();
					}
					else if (!World.GetLocalizationFormatter().IsLanguageSupported(LanguageInfo.FindLanguage(lang)))
					{
						LanguagePromptNeeded = true;
						lang = World.GetLocalizationFormatter().DefaultLanguage.LanguageCode;
					}
				}

				// Codes that LanguageInfo cannot resolve fall back to English.
				Language = LanguageInfo.FindLanguage(lang) ?? LanguageInfo.English;

				// The fallback chosen for an unsupported language is not saved, so the next launch
				// detects the device language again.
				if (!LanguagePromptNeeded)
				{
					World.GetLocalStorage()?.Set("language", lang);
					World.GetLocalStorage()?.Save();
				}

				if (World.GetAuthentication() != null)
				{
					// Unsubscribed in OnDestroy; the handler pushes the local language to the
					// server profile whenever a session opens.
					World.GetAuthentication().OpenSessionSucceded += Authentication_OpenSessionSucceded;
				}

				SetMenuManagerLanguageThreadSafe(Language.LanguageCode);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (World.IsServer == false)
			{
				if (World.GetAuthentication() != null)
				{
					World.GetAuthentication().OpenSessionSucceded -= Authentication_OpenSessionSucceded;
				}
			}
		}

		/// <summary>
		/// Reacts only to the session currently held by authentication, ignoring a null or stale
		/// session.
		/// </summary>
		private void Authentication_OpenSessionSucceded(AuthenticationComponent sender, Session session)
		{
			if (World.GetAuthentication()?.Session == session && session != null)
			{
				EnsureMatchingLanguage(CancellationToken, Language.LanguageCode, Culture.Country).FireAndForgetTask();
			}
		}

		/// <summary>
		/// When ShouldInvoke is true the arguments are sent as a remote call and nothing else runs
		/// locally; with a remote context, the profile is read and SetLanguageRequest is called
		/// only when its stored language differs.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server, true)]
		private async Task EnsureMatchingLanguage(CancellationToken ct, string languageCode, string country, RemoteSource context = null)
		{
			var call = this.RemoteCall(true, nameof(EnsureMatchingLanguage));
			if (call.ShouldInvoke)
			{
				call.Invoke(new object[] { ct, languageCode, country });
				return;
			}

			if (context != null)
			{
				StandardProfile profile = await context.Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);

				if (profile.Language != languageCode)
				{
					await SetLanguageRequest(ct, languageCode, country, context);
				}
			}
		}

		/// <summary>
		/// Clearing the forced flag lets the next OnCreate apply the support checks again.
		/// </summary>
		public void ClearForcedLanguage()
		{
			World.GetLocalStorage()?.Set("forcedLanguage", "");
			World.GetLocalStorage()?.Save();
		}

		public void ForceSetLanguage(LanguageInfo lang)
		{
			// The flag is stored before the change starts, so it persists even if SetLanguageAsync
			// later returns Failed.
			World.GetLocalStorage()?.Set("forcedLanguage", lang.LanguageCode);
			World.GetLocalStorage()?.Save();
			SetLanguageAsync(lang, CancellationToken).FireAndForgetTask();
		}

		public void SetLanguage(string languageCode)
		{
			SetLanguageAsync(LanguageInfo.FindLanguage(languageCode), CancellationToken).FireAndForgetTask();
		}

		public void SetLanguage(LanguageInfo lang)
		{
			SetLanguageAsync(lang, CancellationToken).FireAndForgetTask();
		}

		/// <summary>
		/// Returns SameLanguage without contacting the server unless a prompt is still pending;
		/// otherwise the outcome depends only on cancellation, because SetLanguageRequest swallows
		/// its own errors.
		/// </summary>
		public async Task<SetLanguageResult> SetLanguageAsync(LanguageInfo lang, CancellationToken ct)
		{
			if (lang == Language && !LanguagePromptNeeded)
				return SetLanguageResult.SameLanguage;

			await SetLanguageRequest(ct, lang.LanguageCode, Culture.Country);

			if (!ct.IsCancellationRequested)
			{
				// Captured before Language is assigned, because Culture is rebuilt from Language
				// on every read.
				var oldLang = Culture;
				Language = lang;
				LanguagePromptNeeded = false;
				SetMenuManagerLanguageThreadSafe(Language.LanguageCode);
				await LanguageChangedAsyncTasks(Culture);
				LanguageChanged?.Invoke(oldLang, Culture);
				// Receives the new language, after listeners have reacted to the change.
				World.GetLocalizationFormatter().CleanTables(Language);
				World.GetLocalStorage()?.Set("language", lang.LanguageCode);
				World.GetLocalStorage()?.Save();
				PostLanguageChanged?.Invoke(oldLang, Culture);
				return SetLanguageResult.Success;
			}
			else
			{
				return SetLanguageResult.Failed;
			}
		}

		/// <summary>
		/// Context.Send runs the delegate synchronously on the application's synchronization
		/// context, so the caller blocks until the MenuManager has switched.
		/// </summary>
		private void SetMenuManagerLanguageThreadSafe(string language)
		{
			GameApplication.Instance.Context.Send(x =>
			{
				World.GetApplicationSystem<MenuManager>().SetLanguage(language);
			}, null);
		}

		/// <summary>
		/// Returns quietly without a connected synchronization, a non-blank code or a session; when
		/// ShouldInvoke is true the request is forwarded and awaited, otherwise the code is written
		/// to the profile's "language" field as a compact JSON value.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server, true)]
		private async Task SetLanguageRequest(CancellationToken ct, string languageCode, string country, RemoteSource context = null)
		{
			if (World.GetSynchronization() == null || !World.GetSynchronization().IsConnected)
				return;

			if (string.IsNullOrWhiteSpace(languageCode))
				return;

			Session session = context?.Session ?? World.GetAuthentication()?.Session;

			if (session == null)
				return;

			var request = this.RemoteRequest(nameof(SetLanguageRequest));
			if (request.ShouldInvoke)
			{
				await request.InvokeAsync(new object[] { ct, languageCode, country });
				return;
			}

			// Any failure, cancellation included, ends the request without raising events, and
			// callers are not told.
			try
			{
				var storageService = session.GetService<StorageService>();
				if (storageService == null)
				{
					return;
				}
				await storageService.SetProfileField("language", new JValue(languageCode).ToCompactString(), "storage storage_admin", Credential.Me, ct);
				ct.ThrowIfCancellationRequested();
			}
			catch (Exception)
			{
				return;
			}

			// First throws if the code is missing from LanguageInfo.Languages.
			var newCulture = new Culture(LanguageInfo.Languages.First(x => x.LanguageCode == languageCode), country);
			await LanguageChangedAsyncTasks(newCulture);
			LanguageChanged?.Invoke(null, newCulture);
			PostLanguageChanged?.Invoke(null, newCulture);
		}

		/// <summary>
		/// Invokes every subscribed async handler at once and awaits all of them; the delegate is
		/// copied first so a handler unsubscribing mid-call does not affect this round.
		/// </summary>
		private async Task LanguageChangedAsyncTasks(Culture newCulture)
		{
			var d = LanguageChangedAsync;
			if (d != null)
			{
				var dl = d.GetInvocationList();
				var tasks = new Task[dl.Length];
				for (int i = 0; i < dl.Length; i++)
				{
					tasks[i] = ((LanguageChangedAsyncHandler)dl[i]).Invoke(newCulture);
				}
				await Task.WhenAll(tasks);
			}
		}

		public StringTable GetTable(string tableId)
		{
			return World.GetLocalizationFormatter().GetTable(Language, tableId);
		}

		public StringTable LoadTable(string tableId, LanguageInfo lang = null)
		{
			lang = lang ?? Language;
			return World.GetLocalizationFormatter().LoadTable(lang, tableId);
		}

		public StringTable LoadTable(string tableId, JToken token, LanguageInfo lang = null)
		{
			lang = lang ?? Language;
			return World.GetLocalizationFormatter().LoadTable(lang, tableId, token);
		}

		public bool IsTableLoaded(string tableId)
		{
			return World.GetLocalizationFormatter().IsTableLoaded(Language, tableId);
		}

		/// <summary>
		/// Shared empty arguments that the parameterless overloads pass on, letting
		/// DefaultArgumentsPassingIsDictionary pick between the dictionary and array paths without
		/// allocating.
		/// </summary>
		private static readonly Dictionary<string, object> emptyDict = new Dictionary<string, object>();
		private static readonly string[] emptyArray = new string[0];

		public string FormatString(LocId locId)
		{
			return DefaultArgumentsPassingIsDictionary ? FormatString(locId, null, emptyDict) : FormatString(locId, null, emptyArray);
		}

		public string FormatString(LocId locId, LocParams locParams)
		{
			return DefaultArgumentsPassingIsDictionary ? FormatString(locId, locParams, emptyDict) : FormatString(locId, locParams, emptyArray);
		}

		/// <summary>
		/// Overloads without a LocParams argument use LocParams.Default.
		/// </summary>
		public string FormatString(LocId locId, Dictionary<string, object> formatParamsDictionary)
		{
			return World.GetLocalizationFormatter().FormatString(Culture, locId, LocParams.Default, MustFormatArguments, formatParamsDictionary);
		}

		public string FormatString(LocId locId, params object[] formatParams)
		{
			return World.GetLocalizationFormatter().FormatString(Culture, locId, LocParams.Default, MustFormatArguments, formatParams);
		}

		public string FormatString(LocId locId, LocParams locParams, Dictionary<string, object> formatParamsDictionary)
		{
			return World.GetLocalizationFormatter().FormatString(Culture, locId, locParams, MustFormatArguments, formatParamsDictionary);
		}

		public string FormatString(LocId locId, LocParams locParams, params object[] formatParams)
		{
			return World.GetLocalizationFormatter().FormatString(Culture, locId, locParams, MustFormatArguments, formatParams);
		}

		public string FormatStringWithParamsPredicate(LocId locId, LocParams locParams, Func<LocalizationComponent, bool> predicate)
		{
			return FormatStringWithParamsPredicate(locId, locParams, predicate, emptyArray);
		}

		/// <summary>
		/// The predicate receives this component; when it returns false the given locParams are
		/// replaced by LocParams.Default.
		/// </summary>
		public string FormatStringWithParamsPredicate(LocId locId, LocParams locParams, Func<LocalizationComponent, bool> predicate, params object[] formatParams)
		{
			var newParams = predicate(this) ? locParams : LocParams.Default;
			return World.GetLocalizationFormatter().FormatString(Culture, locId, newParams, MustFormatArguments, formatParams);
		}

		public string ApplyFontFromMyLanguage(string str)
		{
			return World.GetLocalizationFormatter().ApplyFontFromLanguage(str, Language);
		}

		public string ApplyFontFromLanguage(string str, LanguageInfo info)
		{
			return World.GetLocalizationFormatter().ApplyFontFromLanguage(str, info);
		}

		public string ApplyFontAsLengthEncode(string str)
		{
			return World.GetLocalizationFormatter().ApplyFontAsLengthEncode(str, Language);
		}

		public string ApplyIdealFont(string str)
		{
			return World.GetLocalizationFormatter().ApplyIdealFont(str);
		}

		public string ApplyVirtualFont(string str, string virutalFont)
		{
			return World.GetLocalizationFormatter().ApplyVirtualFont(str, virutalFont);
		}

		public string ApplyFontSize(string str, int size)
		{
			return World.GetLocalizationFormatter().ApplyFontSize(str, size);
		}

		public string ApplyFontDirection(string str, LocDirection direction)
		{
			return World.GetLocalizationFormatter().ApplyFontDirection(str, direction);
		}

		public string ApplyFontAlignment(string str, LocAlignment alignment)
		{
			return World.GetLocalizationFormatter().ApplyFontAlignment(str, alignment);
		}

		public string FormatNumber(object obj)
		{
			return World.GetLocalizationFormatter().FormatNumber(Culture, obj);
		}

		public string FormatNumber(string str)
		{
			return World.GetLocalizationFormatter().FormatNumber(Culture, str);
		}

		public string FormatNumber(long i)
		{
			return World.GetLocalizationFormatter().FormatNumber(Culture, i);
		}

		public string FormatNumber(double f)
		{
			return World.GetLocalizationFormatter().FormatNumber(Culture, f);
		}

		public string FormatMoney(long obj)
		{
			return World.GetLocalizationFormatter().FormatMoney(Culture, obj);
		}

		public string FormatDate(DateTime date, string format = null)
		{
			return World.GetLocalizationFormatter().FormatDate(Culture, date, format);
		}

		public string FormatDate(DateTimeOffset date, string format = null)
		{
			return World.GetLocalizationFormatter().FormatDate(Culture, date, format);
		}

		public string FormatDuration(Time dur, int maxNumberOfUnits = 2)
		{
			return World.GetLocalizationFormatter().FormatDuration(Culture, dur, maxNumberOfUnits);
		}

		public string FormatDuration(TimeSpan dur, int maxNumberOfUnits = 2)
		{
			return World.GetLocalizationFormatter().FormatDuration(Culture, dur, maxNumberOfUnits);
		}

		public string FormatName(string name, LanguageInfo preferredLang = null)
		{
			return World.GetLocalizationFormatter().FormatName(preferredLang ?? Language, name);
		}

		/// <summary>
		/// Culture.Language resolves to the formatter's default language when Language is null.
		/// </summary>
		public int CountIdsThatContainsFilter(string tableId, string filter)
		{
			return World.GetLocalizationFormatter().CountIdsThatContainsFilter(Culture.Language, tableId, filter);
		}

		#region IDisposable Pattern and Native self

		/// <summary>
		/// Throws ObjectDisposedException once CloseHandle has zeroed the handle, which also makes
		/// GetDeviceLanguageName throw after disposal.
		/// </summary>
		[Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException(
						$"Object {GetType().Name} is disposed.");
				}

				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// Passing autoDestroy as false suppresses finalization, since the native object will not
		/// be destroyed from here.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Zeroing the handle after destruction keeps a second call from destroying the native
		/// object twice.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				LocalizationComponent_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// The Disposing event fires only for explicit disposal; the disposed flag turns later
		/// calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}

				CloseHandle();

				disposed = true;
			}
		}

		/// <summary>
		/// Only writes a warning; it never calls Dispose, so the native object is released only
		/// through Dispose.
		/// </summary>
		~LocalizationComponent()
		{
			Console.WriteLine("WARNING: Object of type LocalizationComponent was not disposed");
		}

		#endregion

		/// <summary>
		/// Called from the constructor, so an override runs before the derived class's own
		/// constructor body.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(LocalizationComponent_Construct(), true);
		}

		public string GetDeviceLanguageName()
		{
			// The native string is read as ANSI through the handle checked by
			// INativeReference.Self.
			return Marshal.PtrToStringAnsi(LocalizationComponent_GetDeviceLanguageName(((INativeReference) this).Self));
		}
	}
	public static class LocalizationExtensions
	{
		/// <summary>
		/// Returns the world's single global LocalizationComponent instance.
		/// </summary>
		public static LocalizationComponent GetLocalization(this World world)
		{
			return world.GetGlobalComponent<LocalizationComponent>();
		}
	}

	/// <summary>
	/// Holds one table's strings keyed by string id, starting with an empty map.
	/// </summary>
	public class StringTable
	{
		public string TableId { get; set; }
		public Dictionary<string, string> StringMap { get; set; } = new Dictionary<string, string>();
	}

	/// <summary>
	/// Pairs an integer amount with the LocId used to label that unit.
	/// </summary>
	public class UnitDuration
	{
		public int Amount { get; set; }
		public LocId LocId { get; set; }
	}
}
