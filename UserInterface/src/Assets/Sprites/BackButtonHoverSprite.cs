/*
 * Builds the back button's hover look from the same letterboxed 64 by 64 back-button texture as
 * BackButtonIdleSprite. The only difference is the BrightnessAdd blend mode set on the container.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Assets.Sprites
{
    public class BackButtonHoverSprite : Sprite
    {
        ImageSprite img;

        public BackButtonHoverSprite()
        {
            img = new ImageSprite("./Menus/Textures/btn/btn_back.png", false) {
                ImageBounds = new Rectangle(0, 0, 64, 64),
                ScaleMode = ScaleMode.FitLetterBox
            };

            this.AddChild(img);
            BlendMode = BlendMode.BrightnessAdd;
        }

    }
}
