/*
 * Profile button whose layout comes from the ProfileButton.ui template named by the UIAsset
 * attribute, on top of BaseButton's behaviour.
 */
using Ixtarex.Engine;
using UserInterface.GameExtensions;

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;

using UserInterface.Controls;
using UserInterface.Controls.Buttons.Base;

using Game.Player;

using Ixtarex.Aspects;

namespace UserInterface.Controls.Buttons
{
    [UIAsset("./Menus/Templates/Controls/Buttons/ProfileButton.ui")]
    public class PlayerProfileButton : BaseButton, IFastAccess
    {
        /// <summary>
        /// This field hides the inherited BackgroundSprite inside this class, so code here sees a
        /// RectangleSprite that starts null.
        /// </summary>
        RectangleSprite BackgroundSprite = null;

        private void InitializeEvents()
        {
        }

        public PlayerProfileButton() : base()
        {
        }
    }
}
