namespace Ixtarex.Logs
{
    /// <summary>
    /// Receives every entry that Log lets through its level and file/member filters.
    /// </summary>
    public interface ILogger
    {
        void Write(LogLevel level, string category, string text);
    }
}
