/*
 * Non-interactive debug marker made of a red circle of radius 80 with its touch ID in white text
 * over it. Setting TouchID rewrites the label, and setting IsDown switches opacity to 0.5 when
 * pressed and 0.125 when released.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.UILib.Input
{
    public class TouchDisplay : MovieClip
    {
        private Sprite circleSprite;
        private Textended textField;
        private int touchID;
        private bool isDown;

        public int TouchID
        {
            get { return touchID; }
            set
            {
                touchID = value;
                textField.Text = touchID.ToString();
            }
        }

        public bool IsDown
        {
            get { return isDown; }
            set
            {
                isDown = value;
                Alpha = isDown ? 0.5f : 0.125f;
            }
        }

        public TouchDisplay()
        {
            circleSprite = new Sprite();
            textField = new Textended();
            
            // Turning off mouse handling for the marker and its children keeps it from catching
            // the touches it displays.
            MouseChildren = MouseEnabled = false;

            circleSprite.Graphics.BeginFill(Color32.Red);
            circleSprite.Graphics.DrawCircle(0, 0, 80);
            circleSprite.Graphics.EndFill();
            AddChild(circleSprite);

            textField.TextColor32 = Color32.White;
            textField.FontSize = 32;
            // The circle is drawn around the origin, so with a circle width of 160 the label
            // starts at X = -80 and spans the full width, which centres the text horizontally.
            textField.X = circleSprite.Width * -0.5f;
            textField.Width = circleSprite.Width;
            textField.Align = TextFormatAlign.Center;
            textField.VAlign = TextFormatVAlign.Center;
            AddChild(textField);
        }
    }
}
