/*
 * Standard button that uses the generic background and hover sprites and is pivoted at its centre,
 * so its position refers to its middle.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

using UserInterface.Assets.Sprites;
using UserInterface.Controls.Buttons.Base;

using Ixtarex.Aspects;

namespace UserInterface.Controls.Buttons
{
    public class GenericButton : BaseButton, IFastAccess
    {
        public GenericButton() : base()
        {
            BackgroundSprite = new ButtonBackgroundSprite();
            HoverSprite = new ButtonHoverSprite();

            NormalizedPivot = new Vector2(0.5f, 0.5f);
        }
    }
}
