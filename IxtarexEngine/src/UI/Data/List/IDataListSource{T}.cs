/*
 * A typed source whose ElementAt hides the untyped object overload.
 */
namespace Ixtarex.Engine.UI.Data.List
{
    public interface IDataListSource<T> : IDataListSource
    {
        new T ElementAt(int index);
    }
}
