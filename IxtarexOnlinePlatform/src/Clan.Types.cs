namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// What a clan wall notification tells the members about.
    /// </summary>
    public enum ClanNotifictionType
    {
        Joined,
        Quit,
        Kick,
        Decline,
        Promoted,
    }

    /// <summary>
    /// Kinds of pending social requests.
    /// </summary>
    public static class RequestObjectType
    {
        /// <summary>A player asks to join a clan whose membership needs approval.</summary>
        public const string MembershipApproval = "membership_approval";
    }
}
