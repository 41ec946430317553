/*
 * Shows one dancer as a list button. SetData writes the trophy count, spaces the count and the
 * trophy icon inside LockedDetails, picks the locked state and loads the avatar. SetLocked is the
 * one place that changes the lock flag and its visuals, and the IsLocked setter goes through it.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using static Ixtarex.Engine.UI.Layout.LayoutExtensions;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Controls.Sprites;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls.Buttons.Base;
using Game;

namespace UserInterface.Controls.Buttons
{
    [UIAsset("./Menus/Templates/Controls/Buttons/CharacterItem.ui"), UIDesigner]
    public class CharacterItem : BaseButton, IListDataHandler<DancerInfo>
    {
        bool isLocked = false;

        /// <summary>
        /// The setter calls SetLocked, so the flag and the saturation and overlay state always
        /// change together.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return isLocked;
            }

            set
            {
                SetLocked(value);
            }
        }



        private ImageSprite BackgroundSprite;
        private ImageSprite LockedGradientBackground;
        private ImageSprite ImageSprite;
        private ImageSprite LockedGradientCharacter;
        private ContainerControl LockedDetails;

        public CharacterItem() : base()
        {
        }

        /// <summary>
        /// The trophy count uses the "00" format, so 3 shows as "03", 12 as "12" and 123 as "123".
        /// The item counts as locked when data.Locked is set or the LocId is "?".
        /// </summary>
        public void SetData(DancerInfo data)
        {
            (LockedDetails.GetChildByName("TrophyCountTextField") as Textfield).Text = data.Specs.TrophiesUnlock.ToString("00");

            // Layout details
            var objects = new DisplayObject[]
            {
                LockedDetails.GetChildByName("TrophyCountTextField"),
                LockedDetails.GetChildByName("TrophyIcon"),
            };
            // Places the count field and the icon side by side inside LockedDetails' alignment
            // bounds, 10 units apart.
            objects.Distribute(LockedDetails.GetAlignmentBounds(), spacing: 10f);

            // Set button state
            SetLocked(data.Locked || data.Specs.LocId == "?");

            // An empty or missing avatar leaves the previously loaded image in place, because the
            // path is not reset.
            if (!string.IsNullOrEmpty(data?.Specs?.Avatar))
            {
                ImageSprite.Path = data?.Specs?.Avatar;
            }
        }

        /// <summary>
        /// Called with the list's untyped entry. Anything that is not a DancerInfo reaches the
        /// typed overload as null.
        /// </summary>
        public void SetData(object data)
        {
            SetData(data as DancerInfo);
        }

        /// <summary>
        /// When locked, the background and the portrait are desaturated. When unlocked, both are
        /// set back to full saturation (1). All three lock overlays take the same visibility as the
        /// flag.
        /// </summary>
        public void SetLocked(bool locked)
        {
            isLocked = locked;

            if (locked)
            {
                BackgroundSprite.Desaturate();
                ImageSprite.Desaturate();
            }
            else
            {
                BackgroundSprite.SetSaturation(1f);
                ImageSprite.SetSaturation(1f);
            }

            LockedDetails.Visible = LockedGradientBackground.Visible = LockedGradientCharacter.Visible = locked;
        }

        private void InitializeEvents()
        {
        }
    }
}
