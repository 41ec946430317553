/*
 * Supplies the debug button background, a 400 by 100 rectangle in black and dark gray, named like
 * the regular button background. Width and Height setters resize that rectangle rather than the
 * container.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Assets.Sprites
{
    public class DebugButtonBackgroundSprite : Sprite
    {
        private RectangleSprite rectangleSprite;

        public DebugButtonBackgroundSprite()
        {
            this.Name = "ButtonBackground";

            rectangleSprite = new RectangleSprite(400, 100, Color32.Black, Color32.DarkGray, 1, 5, 5);
            this.AddChild(rectangleSprite);
        }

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
