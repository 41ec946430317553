/*
 * Shapes for clan wall posts: the wall entry itself plus extra fields read from JSON that name the
 * notification type and the members involved.
 */
using Ixtarex.Util;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
  public class ClanWallPostExtraFields
  {
    [JsonProperty("Type")]
    public ClanNotifictionType Type { get; internal set; }

    [JsonProperty("Receiver")]
    [CanBeNull] public ClanMember Receiver { get; internal set; }

    [JsonProperty("TriggeredBy")]
    [CanBeNull] public ClanMember TriggeredBy { get; internal set; }
  }

  /// <summary>
  /// Either part may be null.
  /// </summary>
  public class ClanWallPost
  {
    [CanBeNull] public Wall OriginalPost { get; internal set; }
    [CanBeNull] public ClanWallPostExtraFields ExtraFields { get; internal set; }
  }
}
