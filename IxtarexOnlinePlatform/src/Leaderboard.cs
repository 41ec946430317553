using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// One named leaderboard of the game, read and written through a session. "Local" lists keep
    /// only the players of the user's country.
    /// </summary>
    public class Leaderboard
    {
        public enum LeaderboardSort
        {
            /// <summary>Highest score first.</summary>
            Descending,
            /// <summary>Lowest score first (times, for example).</summary>
            Ascending,
        }

        /// <summary>One player's line: rank and score as the server writes them.</summary>
        public class LeaderboardEntry
        {
            [JsonProperty("rank")] public string Rank { get; set; }
            [JsonProperty("score")] public string Score { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("credential")] public Credential Credential { get; set; }
        }

        /// <summary>A list of entries, the number of players on the board and the user's entry.</summary>
        public class LeaderboardData
        {
            [JsonProperty("entries")] public List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
            [JsonProperty("total")] public int totalEntries;
            [JsonProperty("me")] public LeaderboardEntry myEntry;
        }

        public Leaderboard(Session session, string name, LeaderboardSort sort)
        {
            Session = session;
            Name = name;
            Sort = sort;
        }

        public Session Session { get; }

        public string Name { get; }

        public LeaderboardSort Sort { get; }

        string SortName => Sort == LeaderboardSort.Descending ? "desc" : "asc";

        /// <summary>
        /// Posts the user's score; the board keeps each player's best one.
        /// </summary>
        public async Task PostScore(long score, string displayName = null, CustomProperties customData = null, CancellationToken ct = default(CancellationToken))
        {
            using (var request = LeaderboardApi.PostScore(Session, SortName, Name, score, displayName, customData))
            {
                await Session.JsonRequest(request, ct);
            }
        }

        public Task<LeaderboardData> Top(int size = 100, int offset = 0, CancellationToken ct = default(CancellationToken))
            => Read(LeaderboardApi.GetTop(Session, SortName, Name, offset, size, false), ct);

        public Task<LeaderboardData> TopLocal(int size = 100, int offset = 0, CancellationToken ct = default(CancellationToken))
            => Read(LeaderboardApi.GetTop(Session, SortName, Name, offset, size, true), ct);

        public Task<LeaderboardData> AroundMe(int size = 21, CancellationToken ct = default(CancellationToken))
            => Read(LeaderboardApi.GetAroundMe(Session, SortName, Name, size, false), ct);

        public Task<LeaderboardData> AroundMeLocal(int size = 21, CancellationToken ct = default(CancellationToken))
            => Read(LeaderboardApi.GetAroundMe(Session, SortName, Name, size, true), ct);

        public Task<LeaderboardData> Friends(CancellationToken ct, int size = 100)
            => Read(LeaderboardApi.GetFriends(Session, SortName, Name, size), ct);

        /// <summary>
        /// The user's entry, or null while the user has no score on this board.
        /// </summary>
        public async Task<LeaderboardEntry> SelfEntry(CancellationToken ct)
        {
            using (var request = LeaderboardApi.GetSelf(Session, SortName, Name))
            {
                return (await Session.ObjectRequest<LeaderboardEntry>(request, ct)).Value;
            }
        }

        async Task<LeaderboardData> Read(FedRequestMessage request, CancellationToken ct)
        {
            using (request)
            {
                return (await Session.ObjectRequest<LeaderboardData>(request, ct)).Value ?? new LeaderboardData();
            }
        }
    }
}
