namespace Game.Gameplay
{
    /// <summary>
    /// Who plays a beat action: the person at the screen (the default) or a bot AI.
    /// </summary>
    public enum UserType
    {
        USER,
        BOT
    }

    public static class PlayerUserId
    {
        /// <summary>
        /// The user type of the local player's own notes.
        /// </summary>
        public const UserType Player = UserType.USER;
    }
}
