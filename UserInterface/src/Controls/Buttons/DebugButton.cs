/*
 * Debug button drawn at half opacity with the debug background and hover sprites, pivoted at its
 * centre.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

using UserInterface.Assets.Sprites;
using UserInterface.Controls.Buttons.Base;

using Ixtarex.Aspects;

namespace UserInterface.Controls.Buttons
{
    public class DebugButton : BaseButton, IFastAccess
    {
        public DebugButton() : base()
        {
            BackgroundSprite = new DebugButtonBackgroundSprite();
            HoverSprite = new DebugButtonHoverSprite();

            // In normalized coordinates, (0.5, 0.5) is the centre.
            NormalizedPivot = new Vector2(0.5f, 0.5f);


            Alpha = 0.5f;
        }
    }
}
