/*
 * Listens to the UI tracker and, once the main menu reports ready, decides which startup popups to
 * show: a legal disclaimer, a survey popup and a rate prompt. Each check asks the world's
 * MainMenuComponent unless a debug switch forces it on. Each answer handler records on the player
 * profile that the popup was seen. Both collaborators come either from the constructor or, once
 * the manager is attached to a node, from a search up the display tree.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using System;
using UserInterface.Controls.Menus.Base;
using UserInterface.Controls.Menus.Debug;
using UserInterface.Controls.Menus.Popups;
using UserInterface.Gofers.Tracking;
using static UserInterface.Controls.Menus.Popups.Prompt;
using static Ixtarex.Engine.UI.Controls.ViewsStackActionArgs<Ixtarex.Engine.UI.Controls.Menu>;
using Game.Menu;
using UserInterface.GameExtensions;
using Game.Player;
using Game.Components;
using Ixtarex.Engine;

namespace UserInterface.Gofers.Flow
{
    /// <summary>
    /// 
    /// The PopupManager is a Gofer that controls the logic of the game's popups.
    /// 
    /// </summary>
    public class PopupManager : Gofer
    {
        /// <summary>
        /// Either injected through the constructor or found on the node's ancestors in OnNodeSet.
        /// </summary>
        UITracker uiTracker;
        PopupStack popupStack;

        public PopupManager()
        {
        }
        /// <summary>
        /// Subscribes at once, so uiTracker must not be null here.
        /// </summary>
        public PopupManager(PopupStack popupStack, UITracker uiTracker)
        {
            this.popupStack = popupStack;
            this.uiTracker = uiTracker;
            uiTracker.UIEvent += UiTracker_UIEvent;
        }

        protected override void OnNodeSet(DisplayObjectContainer value)
        {
            base.OnNodeSet(value);

            // A tracker is looked up only when none was injected. Removing the handler before
            // adding it keeps it from being attached twice if OnNodeSet runs again.
            if (uiTracker == null)
            {
                uiTracker = this.GetGofer<UITracker>();
                if (uiTracker != null)
                {
                    uiTracker.UIEvent -= UiTracker_UIEvent;
                    uiTracker.UIEvent += UiTracker_UIEvent;
                }
            }

            if (popupStack==null)
            {
                // This field is filled here, but the event handler below looks the stack up again
                // on each call.
                popupStack = this.GetGofer<PopupStack>();
            }
        }

        private void UiTracker_UIEvent(object sender, UITrackingEventArgs e)
        {
            // Only MainMenuReady is handled; other IDs are ignored. The three checks run
            // independently, so one ready event can queue up to three popups.
            switch (e.ID)
            {
                case "MainMenuReady":
                    if (ShouldShowDisclaimer())
                    {
                        var disclaimerPopup = this.GetGofer<PopupStack>().ShowPopup<Disclaimer>();
                        // Hooked per popup instance. The handler unhooks itself, so one confirm is
                        // recorded once.
                        disclaimerPopup.Confirm += OnAcceptDisclaimer;
                    }

                    if (ShouldShowKillswitchPopup())
                    {
                        var killswitchPopup = this.GetGofer<PopupStack>().ShowPopup<KillswitchPopup>();
                        killswitchPopup.Confirm += OnAcceptSurvey;
                    }

                    if (ShouldShowRatePopup())
                    {
                        // Prompt with YES and LATER buttons; OnConfirmRate runs for either answer.
                        this.Confirm("Enjoy playing the game? Would you like to take a moment to give us your impressions?", OnConfirmRate, "YES", "LATER");
                    }

                    break;
            }
        }

        bool ShouldShowDisclaimer()
        {
            if (DebugSwitches.Always_Show_Disclaimer == true)
                return true;

            return this.GetComponent<MainMenuComponent>()?.ShouldShowLegalPopup() ?? false;
        }
        /// <summary>
        /// Casts the sender to Disclaimer, so it expects to be raised by that popup.
        /// </summary>
        void OnAcceptDisclaimer(object sender, System.EventArgs e)
        {
            var menu = sender as Disclaimer;
            menu.Confirm -= OnAcceptDisclaimer;

            this.GetComponent<PlayerProfileComponent>()?.AddLegalPopupSeen();
        }


        bool ShouldShowKillswitchPopup()
        {
            if (DebugSwitches.Always_Show_Killswitch == true)
                return true;

            return this.GetComponent<MainMenuComponent>()?.ShouldShowSurveyPopup() ?? false;
        }
        void OnAcceptSurvey(object sender, System.EventArgs e)
        {
            var menu = sender as KillswitchPopup;
            menu.Confirm -= OnAcceptSurvey;

            // Opens the survey through the component found from the node, then marks the popup as
            // seen.
            this.Node.GetComponent<SurveyComponent>()?.OpenSurvey();
            this.GetComponent<PlayerProfileComponent>()?.AddSurveyPopupSeen();
        }

        bool ShouldShowRatePopup()
        {
            if (DebugSwitches.Always_Show_RateGame == true)
                return true;

            return this.GetComponent<MainMenuComponent>()?.ShouldShowRateUsPopup() ?? false;
        }
        void OnConfirmRate(object sender, PromptEventArgs e)
        {
            if (e.Confirmed)
            {
                this.GetComponent<Ixtarex.Engine.BrowserComponent>()?.OpenUrl("market://details?id=com.example.dance.music", true);
            }

            // Runs whether the player confirmed or chose LATER, so either answer counts as seen.
            // The store page opens only on confirm.
            this.GetComponent<PlayerProfileComponent>()?.AddRateUsPopupSeen();
        }

    }

    /// <summary>
    /// Gofer that holds the stack of the game's popups.
    /// Popups are ViewStacked inside the PopupStack.
    /// </summary>
    public class PopupStack : ViewsStack<Popup>, IGofer
    {

        /// <summary>
        /// Explicit implementation: the stack keeps its node only through the IGofer interface.
        /// </summary>
        DisplayObjectContainer IGofer.Node { get; set; }
        /// <summary>
        /// Defaults to PopupStack, so GetGofer calls that pass an id can find it by that name.
        /// </summary>
        public string ID { get; set; } = "PopupStack";

        /// <summary>
        /// Push is used only while the stack is empty; once a popup is showing, new ones go in with
        /// Unshift. The as cast yields null if the created view is not a T.
        /// </summary>
        public T ShowPopup<T>() where T : Popup
        {
            if (Count <= 0)
                return Push(typeof(T)) as T;
            else
                return Unshift(typeof(T)) as T;
        }

        public T ShowPopup<T>(params object[] args) where T : Popup
        {
            if (Count <= 0)
                return Push(typeof(T), args) as T;
            else
                return Unshift(typeof(T), args) as T;
        }
        /// <summary>
        /// Removal is by type T, not by instance.
        /// </summary>
        public void HidePopup<T>() where T : Popup
        {
            Remove(typeof(T));
        }
    }
}
