using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Ixtarex.OnlinePlatform;
using Ixtarex.Util;
using Ixtarex.Logs;

using static Ixtarex.OnlinePlatform.StorageApi;
using static Ixtarex.Util.Json;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Component that handles CRM Api Server settings.
	/// </summary>
	[Component("Online Platform/Business/Crm Server Settings", false)]
	[KeepInHeadlessMode(true)]
	public class CRMServerSettingsComponent : Component
	{
		/// <summary>
		/// Raised when server configuration has been make available. Use this event if you require the server config before it is updated otherwise use CRMServerSettingsComponent.GetClientConfig.
		/// </summary>
		public event EventHandler<JObject> ServerConfigReceived;

		private static readonly string SERVER_CONFIG = "_ServerConfig";
		private static readonly string DEFAULT_CONFIG_KEY = "default";
		private static readonly string DEFAULT_CLIENTS_CONFIG_KEY = "clients";

		/// <summary>
		/// Stores game parameters (generic settings for any type of applications) within _ServerConfig.default and _ServerConfig.clients.{clientid} CRM settings.
		/// </summary>
		public JObject GameParameters
		{
			get;
			set;
		}

		/// <summary>
		/// Stores game campaign (settings created for a campaign - for example during the A/B tests) within _ServerConfig.default and _ServerConfig.clients.{clientid} CRM settings.
		/// </summary>
		public JObject GameCampaign
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the game parameters. If not already available, wait for the settings to be received.
		/// </summary>
		/// <returns>The game parameters.</returns>
		/// <param name="ct">CancellationToken</param>
		public async Task<JObject> GetGameParametersAsync(CancellationToken ct)
		{
			// Only a null check; once RetrieveServerConfig has set GameParameters, later callers
			// return here without waiting for ServerConfigReceived.
			if (GameParameters != null) // already grabbed game parameters, return them
				return GameParameters;
		
			// Completed by ServerConfigReceived, or cancelled by either the component token or the
			// caller's token through the linked source.
			var tcs = new TaskCompletionSource<JObject>();
			EventHandler<JObject> serverConfigReceived = null;
			try
            {
				using (var token = CancellationTokenSource.CreateLinkedTokenSource(this.CancellationToken, ct))
				{
					using (token.Token.Register(() => tcs.TrySetCanceled()))
					{
						// TrySetResult rather than SetResult, because cancellation may already
						// have completed the task.
						serverConfigReceived = (object sender, JObject e) => tcs.TrySetResult(e);
						ServerConfigReceived += serverConfigReceived;

						return await tcs.Task;
					}
				}
            }
            finally
            {
				// Runs even after cancellation, so no handler stays attached to the event holding
				// this task source.
				ServerConfigReceived -= serverConfigReceived;
            }
		}

		public override void OnStart()
		{
			base.OnStart();
			if (World.IsServer())
			{
				// Not awaited; callers that need the result use GetGameParametersAsync or
				// ServerConfigReceived.
				MoreAsync.FireAndForgetTask(RetrieveServerConfig(CancellationToken));
			}
			else
			{
				// Only used on server. disable
				this.Enabled = false;
			}
		}

		/// <summary>
		/// Gets the customized client configuration. 
		/// For each config, the values in _ServerConfig.default are merged with _ServerConfig.{clientId} and any _ServerConfig.clients.{<b>clientid</b>}, respectively.
		/// Any '.' and ':' and ',' is replaced by '_' in client ids.
		/// <p>Example with Client Id: "iOS.v4.x.(Super.Mega.Ultra)"</p>
		/// <p>Method returns: config._ServerConfig.default merged with _ServerConfig.iOS_v4_x__Super_Mega_Ultra_ merged with config._ServerConfig.clients.iOS.v4.x.(Super.Mega.Ultra).</p>
		/// <p>=</p>
		/// <p>{<br></br>
		/// &nbsp;engine:&#123;<br></br>
		/// &nbsp;&nbsp;&nbsp;profiler: 100<br></br>
		/// &nbsp; } //from _ServerConfig.default<br></br>
		/// &nbsp; gameplay:&#123;<br></br>
		/// &nbsp;&nbsp;&nbsp;user: &#123;...&#125; &nbsp;//from _ServerConfig.clients.iOS.v4.x.(Super.Mega.Ultra).user<br></br>
		/// &nbsp;} //from _ServerConfig.default<br></br>
		/// }</p>
        /// 
        /// </summary>
		/// <returns>The client configuration.</returns>
		public JObject GetClientConfig(string clientId)
		{
			var serverConfig = this.GameCampaign?.Value<JObject>(SERVER_CONFIG);
			var defaultConfig = serverConfig?.Value<JObject>(DEFAULT_CONFIG_KEY) ?? new JObject();
			var defaultClientsConfig = serverConfig?.Value<JObject>(DEFAULT_CLIENTS_CONFIG_KEY) ?? new JObject();
			// Looks up the session's ClientId among _ServerConfig.clients without escaping,
			// whereas the lookup below uses GameApplication's ClientId and its escaped form
			// directly under _ServerConfig.
			var clientIDConfig = defaultClientsConfig?.Value<JObject>(this.World.GetAuthentication().Session.ClientId) ?? new JObject();

			// The raw client id is tried first, and the escaped id only when no object exists
			// under the raw one; both are never merged.
			var escapedClientIDConfig = serverConfig?.Value<JObject>(GameApplication.Instance.ClientId) 
				?? serverConfig?.Value<JObject>(GetEscapedClientId())
				?? new JObject();

			// get default config and merge with more specific configs
			JObject config = (JObject)defaultConfig.DeepClone();
			// Merge order decides priority: later merges override earlier ones, so the escaped or
			// raw top-level client entry wins over the clients entry, which wins over default.
			// Arrays are merged by index, not replaced.
			config.Merge(clientIDConfig, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Merge });
			config.Merge(escapedClientIDConfig, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Merge });
			return config;
		}

		protected string GetEscapedClientId()
		{
			// Example: "iOS.v4,x:1" becomes "iOS_v4_x_1".
			return GameApplication.Instance.ClientId.Replace(new char[] { '.', ':', ',' }, '_');
		}

		/// <summary>
		/// giveUpOnFailure is true only on the single retry after creating a profile, which stops a
		/// second profile creation and bounds recursion to one level.
		/// </summary>
		protected async Task<ResultWithException> RetrieveServerConfig(CancellationToken ct, bool giveUpOnFailure = false)
		{
			var AuthOpen = await World.GetAuthentication().OpenGameServerSession(ct);
			// Cancellation throws here before the try block, so it reaches the caller instead of
			// the OperationCanceledException catch below.
			ct.ThrowIfCancellationRequested();

			var serverSession = World.GetAuthentication().Session;
			if (AuthOpen.Result && serverSession != null && !ct.IsCancellationRequested)
			{
				using (var crmConfigRequest = CrmApi.GetConfigRequest(World.GetAuthentication().Session, "game")) // grab all config related for game
				{
					try
					{
						var webResponse = await serverSession.Federation.SendRequest(crmConfigRequest, ct);
						ct.ThrowIfCancellationRequested();

						if (webResponse.StatusCode == HttpStatusCode.OK && !ct.IsCancellationRequested)
						{
							var resultString = await webResponse.Content.ReadAsStringAsync();
							ct.ThrowIfCancellationRequested();

							if (resultString != null)
							{
								GameCampaign = LoadObject(resultString);
								var serverConfig = GameCampaign?.Value<JObject>(CRMServerSettingsComponent.SERVER_CONFIG);
								var defaultConfig = serverConfig?.Value<JObject>(CRMServerSettingsComponent.DEFAULT_CONFIG_KEY) ?? new JObject();
								var clientConfig = serverConfig?.Value<JObject>(GameApplication.Instance.ClientId) ?? serverConfig?.Value<JObject>(GetEscapedClientId()) ?? new JObject();

								// The default object taken from GameCampaign is cloned, so the
								// merge below leaves the default entry inside GameCampaign as it
								// came.
								GameParameters = (JObject)defaultConfig.DeepClone();
								GameParameters.Merge(clientConfig, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Merge });

								// Raised after GameParameters is set, so a waiter and any later
								// GetGameParametersAsync caller see the same object.
								ServerConfigReceived?.Invoke(this, GameParameters);

								return true;
							}
						}
					}
					catch (OperationCanceledException)
					{ 
					}
					catch (Exception ex)
					{
						// Only a 404 on a still-open session is treated as a possibly missing
						// profile; any other failure is returned as the exception.
						if (serverSession.IsOpen && ex is IOnlineRequestException ore && ore.Response?.StatusCode == HttpStatusCode.NotFound)
						{
							// Check if no profile was not found. We need to retry by first creating a default profile
							var missingProfileError = await ore?.Response?.GetMessage();
							// Relies on the server message containing "needs a profile"; a
							// different wording means no retry.
							if (!giveUpOnFailure && !ct.IsCancellationRequested && missingProfileError?.Contains("needs a profile") == true)
							{
								var profileCreated = await CreateDefaultProfile(ct);
								if (profileCreated && !ct.IsCancellationRequested)
									return await RetrieveServerConfig(ct, true); // retry getting profile after creating a default one.
							}
						}

						// Also reached after a failed profile creation or a failed retry,
						// returning the original exception.
						return ex;
					}
				}
			}

			// Reached when the session did not open, the status was not OK, the body was null, or
			// the request was cancelled.
			return false;
		}

		protected async Task<ResultWithException> CreateDefaultProfile(CancellationToken ct)
		{
			// The profile is written with the super credential and these impersonation scopes,
			// using Overwrite with an empty object, so anything in an existing profile under this
			// selector is replaced.
			using (var createProfileRequest = StorageApi.SetProfileRequest(World.GetAuthentication().Session
				, World.GetAuthentication().SuperCredential //super
				, "storage_ro storage_restricted" // impersonate both read only params + write only restricted params
				, "{}" // default empty
				, World.GetApplicationSystem<GameDefinitionSystem>().GameProfileSelector // Allow RestrictedConfig params on top of Default and PlayerConfig params
				, operation: Operation.Overwrite))
			{
				try
				{
					var webResponse = await World.GetAuthentication().Session.Federation.SendRequest(createProfileRequest, ct);
					ct.ThrowIfCancellationRequested();

					if (webResponse.StatusCode == HttpStatusCode.OK)
						return true;
				}
				catch (OperationCanceledException oce)
				{
					return oce;
				}
				catch (Exception ex)
				{
					return ex;
				}

				// Reaching here indicates failure
				return false;
			}
		}
	}
}
