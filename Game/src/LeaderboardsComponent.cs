using Game.Player;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;
using Ixtarex.Aspects;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Game
{
	/// <summary>
	/// Entry point for operations related to leaderboards.
	/// </summary>
	[KeepInHeadlessMode(true), Component("Game/Online/Leaderboards")]
	public class LeaderboardsComponent : Component
	{
		/// <summary>
		/// Enum for possible leaderboard requests.
		/// </summary>
		public enum RequestMethod
		{
			Top,
			AroundMe,
			Rank,
			TopLocal,
			AroundMeLocal,
			Friends
		}

		/// <summary>
		/// All leaderboards operations return an instance of this class.
		/// </summary>
		public class LeaderboardRequestResponse
		{
			public enum RequestStatus
			{
				Success,
				Failure,
				Timeout
			}

			/// <summary>
			/// op status
			/// </summary>
			public RequestStatus Status { get; set; } = RequestStatus.Success;

			/// <summary>
			/// will have the error string in case the op didn't succeed.
			/// </summary>
			public string ErrorMessage { get; set; }

			/// <summary>
			/// Self descriptive
			/// </summary>
			public void SetTimeout() => Status = RequestStatus.Timeout;

			/// <summary>
			/// All relevant data will be here, 
			/// </summary>
			public Leaderboard.LeaderboardData Data { get; set; }

			/// <summary>
			/// Leaderboard id
			/// </summary>
			public string LeaderboardId { get; internal set; } = null;
		}

		/// <summary>
		/// Default leaderboard size.
		/// </summary>
		public int DefaultLeaderboardSize { get; set; } = 100;

		/// <summary>
		/// Default around me results.
		/// </summary>
		public int DefaultAroundMeSize { get; set; } = 21;

		protected override void OnCreate()
		{
			base.OnCreate();
		}

		public override void OnStart()
		{
			base.OnStart();
		}

		public override void OnStop()
		{
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		/// <summary>
		/// Post score for the current player
		/// </summary>
		/// <param name="ct">Cancellation token, required</param>
		/// <param name="playerProfileCmp">Player for which result will be posted</param>
		/// <param name="score">Result</param>
		/// <param name="leaderboardStr">The leaderboard id</param>
		/// <returns></returns>
		public async Task PostScore(CancellationToken ct, PlayerProfileComponent playerProfileCmp, int score, string leaderboardStr = "")
		{

			// Every exception is swallowed, including cancellation, so callers cannot tell whether
			// the score was posted.
			try
			{
				// An empty id becomes the placeholder id, so the IsNullOrEmpty check below always
				// passes.
				string leaderboardId = string.IsNullOrEmpty(leaderboardStr) ? "invalid_leaderboard" : leaderboardStr;
				if( !string.IsNullOrEmpty(leaderboardId) )
				{
					Leaderboard leaderboard = playerProfileCmp.Session.GetService<LeaderboardService>().GetLeaderboard(leaderboardId);

					await leaderboard.PostScore(score, playerProfileCmp.Alias, GetCustomPostData(playerProfileCmp), ct: ct);
					ct.ThrowIfCancellationRequested();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Custom data to be posted when updating a score.
		/// </summary>
		/// <param name="playerProfileCmp"></param>
		/// <returns></returns>
		private CustomProperties GetCustomPostData(PlayerProfileComponent playerProfileCmp)
		{
			var customData = new CustomProperties();
			customData.Add("_fed_id", playerProfileCmp.FedId.ToString());
			return customData;
		}

		/// <summary>
		/// Fetch a leaderboard.
		/// </summary>
		/// <param name="callback">Function to call once the response is ready, needs the method signature.</param>
		/// <param name="leaderboardId">Leaderboard id</param>
		/// <param name="method">Type of result, there are 6 options: Top, TopLocal, AroundMe, AroundMeLocal, Rank and Friends </param>
		public void GetLeaderboard(Action<LeaderboardRequestResponse> callback, string leaderboardId, RequestMethod method)
		{
			MoreAsync.FireAndForgetTask(GetLeaderboardAsync(callback, leaderboardId, method));
		}

		[Remote(RemoteAttribute.Permission.All, RemoteAttribute.Permission.Owner, true)]
		private async Task<Leaderboard.LeaderboardData> GetLeaderboardFromServer(string leaderboardId, RequestMethod method, CancellationToken ct, RemoteSource source = null)
		{
			RemoteRequestContext context = this.RemoteRequest();

			// When ShouldInvoke is set, the call is forwarded remotely with the same arguments and
			// that result is returned unchanged.
			if (context.ShouldInvoke)
			{
				return (Leaderboard.LeaderboardData)await context.InvokeAsync(leaderboardId, method, ct);
			}

			// The caller's session is used for remote requests and the local authentication
			// session otherwise. With no session, an empty data object is returned.
			Session session = source != null ? source.Session : World.GetAuthentication()?.Session;

			if (session != null)
			{
				try
				{
					var leaderboard = session.GetService<LeaderboardService>().GetLeaderboard(leaderboardId);

					// Every list request uses DefaultLeaderboardSize (100), except AroundMe, which
					// uses DefaultAroundMeSize (21). Rank fills only myEntry.
					if (method == RequestMethod.Top)
					{
						return await leaderboard.Top(size: DefaultLeaderboardSize, ct: ct);
					}
					else if (method == RequestMethod.TopLocal)
					{
						return await leaderboard.TopLocal(size: DefaultLeaderboardSize, ct: ct);
					}else if(method == RequestMethod.Rank){
						var result = new Leaderboard.LeaderboardData{
							myEntry = await leaderboard.SelfEntry(ct)
						};
						return result;
					} else if(method == RequestMethod.AroundMeLocal){
						return await leaderboard.AroundMeLocal(size: DefaultLeaderboardSize, ct: ct);
					} else if (method == RequestMethod.Friends){
						return await leaderboard.Friends(ct, size: DefaultLeaderboardSize);
					} 
					
					// Any method not handled above, including AroundMe, ends here.
					return await leaderboard.AroundMe(size: DefaultAroundMeSize, ct: ct);     
				}
				catch (OnlineRequestFailedException)
				{
				}
			}

			return new Leaderboard.LeaderboardData();
		}

		/// <summary>
		/// The server time is read but discarded; only the leaderboard data is returned.
		/// </summary>
		private async Task<Leaderboard.LeaderboardData> GetLeaderboardAsync(string leaderboardId, RequestMethod method, CancellationToken ct)
		{
	        DateTime now = ServerTime.GetServerTime();

			var results = Tuple.Create<DateTime, Leaderboard.LeaderboardData>(now, 
					await GetLeaderboardFromServer(leaderboardId, method,  ct));

			return results.Item2;
		}		

		/// <summary>
		/// Send request for leaderboards
		/// </summary>
		/// <param name="callback">The callback to be called when completed.</param>
		/// <param name="leaderboardId">The leaderboard to request</param>
		/// <param name="method">The way to request the leaderboard,  top scores or scores closer to the player</param>
		/// <param name="ct">Cancellation Token</param>
		/// <returns></returns>
		private async Task<bool> GetLeaderboardAsync(Action<LeaderboardRequestResponse> callback, string leaderboardId,
												  RequestMethod method, CancellationToken ct = default(CancellationToken))
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			Leaderboard.LeaderboardData leaderboardData = null;

			LeaderboardRequestResponse response = new LeaderboardRequestResponse();

			try
			{
				// With an empty id no request is sent, and the data stays null, which reports
				// Failure.
				if( !string.IsNullOrEmpty(leaderboardId) )
				{
					leaderboardData = await this.GetLeaderboardAsync(leaderboardId, method, ct);
				}

				if( leaderboardData != null )
				{
					response.Status = LeaderboardRequestResponse.RequestStatus.Success;
				}
				else
				{
					response.Status = LeaderboardRequestResponse.RequestStatus.Failure;
					response.ErrorMessage = "Empty leaderboard data for id " + leaderboardId + ".";
				}

				response.LeaderboardId = leaderboardId;
				response.Data = leaderboardData;
			}
			catch (OperationCanceledException)
			{
				response.SetTimeout();
			}

			// The callback runs once per request on every handled path, including a timeout, where
			// Data is still null.
			callback?.Invoke(response);

			return true;
		}
	}
}
