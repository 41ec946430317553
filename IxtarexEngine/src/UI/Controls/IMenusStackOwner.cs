/*
 * Anything that owns a MenuStack and exposes it read-only.
 */
namespace Ixtarex.Engine.UI.Controls
{
    public interface IMenusStackOwner
    {
        MenuStack MenuStack { get; }
    }
}
