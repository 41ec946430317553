namespace Ixtarex.Util
{
    /// <summary>
    /// Never instantiated: as a last optional parameter it lets a generic overload apply only to
    /// reference types, next to one for value types (see CustomProperties.Get).
    /// </summary>
    public sealed class RequireClass<T> where T : class
    {
    }
}
