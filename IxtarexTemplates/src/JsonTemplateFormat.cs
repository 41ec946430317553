namespace Ixtarex.Templates
{
    /// <summary>
    /// The formats of the shared JSON template reader and writer.
    /// </summary>
    public enum JsonTemplateFormat
    {
        /// <summary>
        /// Plain JSON text: comments are refused.
        /// </summary>
        Json,
        /// <summary>
        /// Relaxed JSON text (.tx, .ui): comments, unquoted names, single quotes and trailing
        /// commas are allowed. Every JSON text is also RSON.
        /// </summary>
        Rson,
        /// <summary>
        /// Binary JSON.
        /// </summary>
        Bson,
    }
}
