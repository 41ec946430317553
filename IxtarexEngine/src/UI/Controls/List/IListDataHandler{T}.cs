/*
 * A typed SetData for T that hides the untyped IListDataHandler overload.
 */
using Ixtarex.Engine.UI.Data.List;

namespace Ixtarex.Engine.UI.Controls.List
{
    public interface IListDataHandler<T> : IListDataHandler
    {
        new void SetData(T data);
    }
}
