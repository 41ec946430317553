namespace Game.Gameplay
{
    /// <summary>
    /// The AI a dancer's character plays with (GameplayCharacterComponent.SwitchAI); NONE leaves it
    /// idle.
    /// </summary>
    public enum BOT_AI_TYPE
    {
        NONE,
        RANDOM_FULL,
        RANDOM_PER_STAGE,
        RANDOM_PER_TURN,
        MIRROR
    }
}
