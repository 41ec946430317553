/*
 * Creates Leaderboard objects bound to the service's session, either a single one by name or one
 * page of the game's leaderboards.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Http;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class LeaderboardService : Service
    {
        public Leaderboard GetLeaderboard(string name, Leaderboard.LeaderboardSort sort = Leaderboard.LeaderboardSort.Descending)
        {
            return new Leaderboard(Session, name, sort);
        }

        /// <summary>
        /// The sort enum is sent as "desc" or "asc"; offset and limit select the page. Each reply
        /// element must carry a "name" field, and every name becomes one Leaderboard with the same
        /// sort, kept in reply order.
        /// </summary>
        public async Task<List<Leaderboard>> GetGameLeaderboardsAsync(Leaderboard.LeaderboardSort sort, int offset, int limit, Session session, CancellationToken ct)
        {
            var leaderboards = new List<Leaderboard>();

            using (var request = LeaderboardApi.GetGameLeaderboards(session, sort == Leaderboard.LeaderboardSort.Descending ? "desc" : "asc", offset, limit))
            {
                var response = await Session.JsonRequest(request, ct);

                foreach (var item in response.Token)
                {
                    var leaderboard = new Leaderboard(Session, item["name"].ToString(), sort);
                    if (leaderboard != null)
                    {
                        leaderboards.Add(leaderboard);
                    }
                }
            }

            return leaderboards;
        }
    }
}
