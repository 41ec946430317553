/*
 * Accepts untyped data through SetData.
 */
namespace Ixtarex.Engine.UI.Controls.List
{
    public interface IListDataHandler
    {
        void SetData(object data);
    }
}
