namespace Ixtarex.Engine
{
    /// <summary>
    /// When to update a particle animation
    /// </summary>
    public enum ParticleAnimationSchedule
    {
        /// <summary>
        /// The engine chooses when to update.
        /// </summary>
        Automatic,
        OnUpdate,
        OnRender
    }
}
