namespace Ixtarex.Engine
{
    //! \brief The type of some parameters
    public enum LocFormattingType
    {
        /// <summary>
        /// Picks the format from the value.
        /// </summary>
        Smart,
        /// <summary>
        /// The value is a localization id that gets resolved to text.
        /// </summary>
        LocId,
        Number,
        Real,
        Date,
        Time,
        DateTime
    }
}
