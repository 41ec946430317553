/*
 * A main-menu navigation button filled from MainNavigationEntryData. SetData clears the selection,
 * sets the label, picks the icon and hides the notification badge. SetIcon hides every icon child,
 * then shows "Home" and enables the button for the Main target, or shows "Lock" and disables it
 * for any other target. The icon tint follows selection: white when selected, black otherwise.
 * OnSelectedChange reapplies that tint whenever selection changes.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Asset;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using static Ixtarex.Engine.UI.Layout.LayoutExtensions;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Events;

using Ixtarex.Engine.UI.Controls.Sprites;
using UserInterface.Controls.Buttons.Base;
using Ixtarex.Engine.UI.Flash.Text;

using UserInterface.Controls.Sprites;
using UserInterface.Controls.Containers;



namespace UserInterface.Controls.Buttons
{
    [UIAsset("./Menus/Templates/Controls/Buttons/MainMenuNavigationButton.ui"), UIDesigner]
    public class MainMenuNavigationButton : BaseButton, IListDataHandler<MainNavigationEntryData> // Button with a list as 2nd data provider
    {
        public void SetData(MainNavigationEntryData data)
        {
            // Selection is cleared before SetIcon because SetIcon reads Selected to choose the
            // tint. A reused button therefore starts with a black icon.
            Selected = false;

            Label = data.Label;
            SetIcon(data.Icon);

            NotificationSprite.Visible = false;
        }

        /// <summary>
        /// The match compares strings against the enum name, so only exactly "Main" enables the
        /// button. null or any other text gives the locked icon.
        /// </summary>
        private void SetIcon(string iconType)
        {
            // Reset
            foreach (var icon in IconSprite.Children)
            {
                icon.Visible = false;
            }

            IconSprite.Tint(Selected ? Ixtarex.Engine.Color32.White : Ixtarex.Engine.Color32.Black);

            if (iconType == MainNavigationEntryData.NavigationTarget.Main.ToString())
            {
                IconSprite.GetChildByName("Home").Visible = true;
                Disabled = false;
            }
            else
            {
                IconSprite.GetChildByName("Lock").Visible = true;
                Disabled = true;
                // Locked entries end with the icon's color transform cleared, after the tint
                // applied above.
                IconSprite.ClearColorTransform();
            }

        }

        public void SetData(object data)
        {
            SetData(data as MainNavigationEntryData);
        }

        /// <summary>
        /// The base class handles the change first. Then the icon is tinted again, which also
        /// applies to locked icons whose transform was cleared.
        /// </summary>
        protected override void OnSelectedChange(bool value)
        {
            base.OnSelectedChange(value);

            IconSprite.Tint(value ? Ixtarex.Engine.Color32.White : Ixtarex.Engine.Color32.Black);
        }

        private ImageSprite ShadowSprite;
        private ImageSprite BackgroundSprite;

        // Hover State
        private ImageSprite HoverSprite;

        //Icon
        private BaseSprite IconSprite;

        //Label
        private Textended LabelSprite;


        //Notification
        private NotificIcon NotificationSprite;


        private void InitializeEvents()
        {
        }
    }
}
