namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// An object that keeps free "_"-prefixed fields next to its declared members.
    /// </summary>
    public interface ICustomProperties
    {
        CustomProperties CustomProperties { get; }
    }
}
