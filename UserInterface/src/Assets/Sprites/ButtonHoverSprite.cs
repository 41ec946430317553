/*
 * Supplies the button hover background. It is the same 200 by 50 rectangle as
 * ButtonBackgroundSprite, with cyan in place of blue and the same child name.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Assets.Sprites
{
    public class ButtonHoverSprite : Sprite
    {
        private RectangleSprite rectangleSprite;

        public ButtonHoverSprite()
        {
            this.Name = "ButtonBackground";

            rectangleSprite = new RectangleSprite(200, 50, Color32.White, Color32.Cyan, 1, 5, 5);
            this.AddChild(rectangleSprite);
        }

        /// <summary>
        /// Forwarding size changes to the rectangle child makes the drawn shape follow the button's
        /// size.
        /// </summary>
        public override float Width {
            set {
                rectangleSprite.Width = value;
            }
        }

        public override float Height {
            set {
                rectangleSprite.Height = value;
            }
        }
    }
}
