/*
 * Back button that uses the back-button idle and hover sprites and is anchored to a 60 by 60
 * rectangle at the origin.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

using UserInterface.Assets.Sprites;
using UserInterface.Controls.Buttons.Base;

using Ixtarex.Aspects;

namespace UserInterface.Controls.Buttons
{
    internal class BackButton : BaseButton, IFastAccess
    {
        public BackButton() : base()
        {
            BackgroundSprite = new BackButtonIdleSprite();
            HoverSprite = new BackButtonHoverSprite();

            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 60, 60);
        }
    }
}
