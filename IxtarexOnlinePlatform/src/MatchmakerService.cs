/*
 * Talks to the matchmaker: QuickLaunch and Automatch each ask for a single room and wrap the reply
 * token in a Room, while FindRooms lists the rooms that match filters. All three send through the
 * base JsonRequest on the current Session. The single-room calls let failures and late
 * cancellation surface as exceptions, whereas FindRooms catches every exception and answers with
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Http;
using Ixtarex.Logs;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class MatchmakerService : Service
    {
        public async Task<Room> QuickLaunch(
            string serverType,
            CancellationToken ct)
        {
            using (var request = MatchmakerApi.GetQuickLaunch(Session, serverType))
            {
                var response = await JsonRequest(request, ct);
                // The token is checked after the reply arrives, so a cancelled call throws instead
                // of returning a room it already received.
                ct.ThrowIfCancellationRequested();
                return new Room(response.Token);
            }
        }

        public async Task<Room> Automatch(
            string serverType,
            string automatcher,
            RoomUser user,
            int? timeout = null,
            Dictionary<string, object> filters = null,
            int? score = null,
            int? scoreMinRange = null,
            int? scoreMaxRange = null,
            bool? scoreAutomatchEnabled = null,
            int? fill = null,
            bool? midgameJoin = null,
            int? joins = null,
            bool? instant = null,
            string country = null,
            string team_room_id = null,
            int? maxTags = null,
            CancellationToken ct = default(CancellationToken))
        {
            // The user is sent in its string form and each nullable option is forwarded as given;
            // this method adds no defaults of its own.
            using (var request = MatchmakerApi.GetAutomatch(
                Session,
                serverType,
                automatcher,
                user.ToString(),
                timeout,
                filters,
                score,
                scoreMinRange,
                scoreMaxRange,
                scoreAutomatchEnabled,
                fill,
                midgameJoin,
                joins,
                instant,
                country,
                team_room_id,
                maxTags))
            {
                var response = await JsonRequest(request, ct);
                ct.ThrowIfCancellationRequested();
                return new Room(response.Token);
            }
        }

        /// <param name="filters"> Dictionary of filters for custom properties of the rooms you want to bring. --- The key/values must be of Boolean, String, or Number types only. </param>
        public async Task<List<Room>> FindRooms(
            string serverType,
            Dictionary<string, object> filters,
            int limit,
            CancellationToken ct)
        {
            // The try covers building, sending, parsing and the cancellation check, so an
            // OperationCanceledException is also caught and becomes an empty list; callers cannot
            // tell cancellation, failure and no matches apart.
            try
            {
                using (var request = MatchmakerApi.FindRooms(Session, serverType, filters, limit))
                {
                    var response = await JsonRequest(request, ct);
                    ct.ThrowIfCancellationRequested();

                    // The whole reply is written to the info log, tagged with the session
                    // credential, before it is parsed.
                    Log.Info($"[{Session?.Credential}] FindRooms response: {response.Token.ToString()}", "Online");

                    // Each array element becomes one Room in reply order; a reply that is not an
                    // array fails inside the try and also ends as the empty list.
                    var array = response.Token as Newtonsoft.Json.Linq.JArray;
                    var list = new List<Room>();
                    foreach (var token in array)
                    {
                        list.Add(new Room(token));
                    }
                    return list;
                }
            }
            catch (Exception exception)
            {
                Log.Error($"[{Session?.Credential}] FindRooms failed", "Online", null, exception);
                return new List<Room>(); // empty list
            }
        }
    }
}
