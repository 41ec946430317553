using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Diagnostics
{
    /// <summary>
    /// The debug layer's column of buttons that code adds while the game runs (a vertical
    /// layout); nothing in this build adds any.
    /// </summary>
    public class DebugDynamicMenu : ContainerControl
    {
        public DebugDynamicMenu()
        {
            Layout = new VerticalLayout { VSpacing = 4 };
        }
    }
}
