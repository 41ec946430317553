namespace Ixtarex.Engine
{
    /// <summary>
    /// The different types of SnapPoints
    /// </summary>
    public enum SnapPointType
    {
        /// <summary>
        /// The male point should be attached into a Female one
        /// </summary>
        Male,
        /// <summary>
        /// The female point is the one that should hold a male one
        /// </summary>
        Female,
        /// <summary>
        /// The both point can act both as a male or a female
        /// </summary>
        Both
    }
}
