/*
 * Posts clan notifications to the clan's group wall and reads recent ones back. SendNotification
 * serializes the type, receiver and sender into JSON and posts it through the session's
 * WallService. GetLastAlerts fetches wall records and deserializes that JSON back into extra
 * fields. Where a record has no usable sender, it rebuilds one from the stored TriggeredBy member.
 * Both methods do nothing when the session has no WallService or the clan Id is empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    public partial class Clan
    {
        /// <summary>
        /// Send a new notification to the Wall of <see cref="Id"/>
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="type">Notification type</param>
        /// <param name="receiver">The targets of this notification</param>
        /// <param name="sender">The user who triggerd this notification (comment posted, poke..)</param>
        public async Task SendNotification(CancellationToken ct, ClanNotifictionType type, ClanMember receiver, ClanMember sender)
        {
            var wallPost = new ClanWallPostExtraFields { Type = type, Receiver = receiver };
            // A null sender falls back to the cached member matching the session credential; if no
            // member matches, TriggeredBy stays null and nothing is posted.
            wallPost.TriggeredBy = sender ?? GetMember(this.Session?.Credential);

            var wallService = this.Session?.GetService<WallService>();

            // The missing-sender check comes first, so an unknown sender is logged even when there
            // is no wall service.
            if (wallPost.TriggeredBy == null)
                Log.Error("Empty sender was provided in SendNotification", "Clan.Alerts");
            else if (wallService != null && !string.IsNullOrEmpty(Id))
                await wallService.PostOnWall(ct, WallObjectType.Groups, Id, JsonConvert.SerializeObject(wallPost), "en", WallActivityType.GamePost);
        }

        /// <summary>
        /// Return all last notifications
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        public async Task<List<ClanWallPost>> GetLastAlerts(CancellationToken ct)
        {
            var clanWalls = new List<ClanWallPost>();

            var wallService = this.Session?.GetService<WallService>();

            if (wallService != null && !string.IsNullOrEmpty(Id))
            {
                foreach (var record in await wallService.ViewWall(ct, WallObjectType.Groups, Id, null, null, 3))
                {
                    // Declared outside the try so a record whose message fails to parse is still
                    // added, with whatever extraFields held at the throw.
                    ClanWallPostExtraFields extraFields = null;
                    try
                    {
                        extraFields = JsonConvert.DeserializeObject<ClanWallPostExtraFields>(record.Message);

                        // Only records lacking a valid sender are patched; senders the wall
                        // already reports are kept.
                        if (record.Sender == null || !record.Sender.Credential.IsValid)
                        {
                            if (extraFields.TriggeredBy != null)
                            {
                                record.Sender = new ChatUser
                                {
                                    Credential = extraFields.TriggeredBy.Credential,
                                    Nickname = extraFields.TriggeredBy.Name,
                                    AvatarUrl = extraFields.TriggeredBy.AvatarUrl
                                };
                            }
                        }
                    }
                    catch { }

                    // Each fetched record yields one entry, parsed or not.
                    clanWalls.Add(new ClanWallPost { OriginalPost = record, ExtraFields = extraFields });
                }
            }

            // Empty when there is no wall service or no clan Id.
            return clanWalls;
        }
    }
}
