/*
 * Supplies the standard button background: a 200 by 50 RectangleSprite child in white and blue,
 * plus further numeric styling arguments. Width and Height setters are forwarded to that
 * rectangle, so resizing the button resizes the drawn shape.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Assets.Sprites
{
    public class ButtonBackgroundSprite : Sprite
    {
        private RectangleSprite rectangleSprite;

        public ButtonBackgroundSprite()
        {
            this.Name = "ButtonBackground";

            RectangleSprite = new RectangleSprite(200, 50, Color32.White, Color32.Blue, 1, 5, 5);
            this.AddChild(RectangleSprite);
        }

        /// <summary>
        /// Only the setter is overridden, so reading Width still uses the base getter.
        /// </summary>
        public override float Width {
            set {
                RectangleSprite.Width = value;
            }
        }

        public override float Height {
            set {
                RectangleSprite.Height = value;
            }
        }

        public RectangleSprite RectangleSprite {
            get {
                return this.rectangleSprite;
            }
            set {
                this.rectangleSprite = value;
            }
        }
    }
}
