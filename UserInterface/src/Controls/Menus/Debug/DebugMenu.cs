/*
 * Configures the engine's diagnostic debug menu for this UI with a 1.77 scale and an 800 by 600
 * anchor rectangle. It is anchored 160 from the top and flush with the left edge.
 */
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls.Menus.Debug.UITests;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Controls.Menus.Debug {
    public class DebugMenu : Ixtarex.Engine.UI.Diagnostics.DebugMenu {
        public DebugMenu() {
            MenuScale = 1.77f;
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle( 0, 0, 800f, 600f );
            SetAnchors( VerticalAnchor.Top, 160, HorizontalAnchor.Left, 0 );
        }
    }
}
