/*
 * Supplies the hover state for debug buttons: the same 400 by 100 rectangle as
 * DebugButtonBackgroundSprite, with gray in place of dark gray. Width and Height setters forward
 * to that rectangle.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Assets.Sprites
{
    public class DebugButtonHoverSprite : Sprite
    {
        private RectangleSprite rectangleSprite;

        public DebugButtonHoverSprite()
        {
            this.Name = "ButtonBackground";

            rectangleSprite = new RectangleSprite(400, 100, Color32.Black, Color32.Gray, 1, 5, 5);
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
