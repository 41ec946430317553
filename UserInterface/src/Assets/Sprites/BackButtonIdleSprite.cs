/*
 * Builds the back button's idle look: the back-button texture, limited to a 64 by 64 image region
 * and letterboxed, as the sprite's only child.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Assets.Sprites
{
    public class BackButtonIdleSprite : Sprite
    {
        ImageSprite img;

        public BackButtonIdleSprite()
        {
            img = new ImageSprite("./Menus/Textures/btn/btn_back.png", false) {
                ImageBounds = new Rectangle(0, 0, 64, 64),
                ScaleMode = ScaleMode.FitLetterBox
            };

            this.AddChild(img);
        }
    }
}
