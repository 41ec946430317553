/*
 * Draws a translucent bar across the top of its parent with a title and a back button, and keeps
 * both in step with a MenuStack. Assigning MenuStack moves the StackChanged subscription to the
 * new stack. On each change the title shows the top menu's name, and the back button is hidden
 * when the top is a MainMenu. Adding the bar to the stage subscribes taps and the stack, and
 * removal undoes both, so the bar can be added and removed repeatedly. Tapping the back button
 * pops the stack unless the top is a MainMenu.
 */
using CSToUIGlueCore;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.Drawing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using UserInterface.Controls.Buttons;
using UserInterface.Controls.Menus;

namespace UserInterface.Controls.Overlays
{
    internal class NavigationBar : ContainerControl
    {
        /// <summary>
        /// Used both for the background rectangle's height and for the anchor bounds that
        /// UpdateLayout sets.
        /// </summary>
        float BarHeight = 64;

        public Sprite BackgroundSprite
        {
            get;
            set;
        }

        public Button BackButton
        {
            get;
            set;
        }

        public Textfield TitleSprite
        {
            get;
            set;
        }

        MenuStack menuStack;
        public MenuStack MenuStack
        {
            get
            {
                return menuStack;
            }
            set
            {
                // The setter stores the value through OnMenuStackSet, which also moves the event
                // subscription; setting it while the bar is off the stage still subscribes.
                OnMenuStackSet(value);
            }
        }

        public NavigationBar()
        {
            AnchorReference = AnchorReference.ParentContainer;
            SetAnchors(VerticalAnchor.Top, 0, HorizontalAnchor.Center, 0);

            BackgroundSprite = new RectangleSprite(800, BarHeight, Color32.DarkGray, Color32.DarkGray, 1f, -1f, -1f);
            BackgroundSprite.Alpha = 0.5f;
            AddChild(BackgroundSprite);

            TitleSprite = new Textfield();
            // This text stays until the first StackChanged replaces it with the top menu's name.
            TitleSprite.Text = "LABSL ME";
            TitleSprite.TextColor32 = Color32.White;
            TitleSprite.FontSize = 32;
            TitleSprite.Width = 600;
            // Keeps the title from being a tap target.
            TitleSprite.MouseEnabled = false;
            AddChild(TitleSprite);

            BackButton = new BackButton();
            BackButton.AnchorReference = AnchorReference.Parent;
            BackButton.SetAnchors(VerticalAnchor.Bottom, 0, HorizontalAnchor.Center, 10);
            AddChild(BackButton);

            // Only the add handler is attached here; taps and the stack are subscribed once the
            // bar is on the stage.
            AddedToStage += OnAddedToStage;
        }

        void OnAddedToStage(object sender, EventArgs e)
        {
            // Each stage handler removes itself and attaches the other one, so add and remove
            // alternate and no handler is attached twice.
            AddedToStage -= OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;

            TouchTap += OnTap;

            // A stack that is already assigned is subscribed here again, since removal
            // unsubscribes it.
            if (menuStack != null)
            {
                // Passing the same stack back in unsubscribes before subscribing, so a stack
                // assigned before the bar reached the stage ends up with one handler, not two.
                OnMenuStackSet(menuStack);
            }
        }

        private void OnMenuStackSet(MenuStack value)
        {
            // Any assignment unsubscribes the old stack before the new one is subscribed.
            if (menuStack != null)
            {
                menuStack.StackChanged -= OnMenuStackChanged;
            }

            menuStack = value;

            if (menuStack != null)
            {
                menuStack.StackChanged += OnMenuStackChanged;
            }
        }

        private void OnMenuStackChanged(object sender, MenuEventArgs e)
        {
            // The button is visible unless the top is exactly MainMenu, so a subclass still shows
            // it. On an empty stack Top is null, the comparison is true, the button shows and the
            // title reads EMPTY.
            BackButton.Visible = menuStack.Top?.GetType() != typeof(MainMenu);
            TitleSprite.Text = menuStack.Top?.Name ?? "EMPTY";

            // Where the title goes depends on whether the button is visible, so it is placed again
            // after every change.
            PositionTitle();
        }

        void OnRemovedFromStage(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemovedFromStage;
            AddedToStage += OnAddedToStage;

            TouchTap -= OnTap;

            // Removal unsubscribes from StackChanged, so the stack holds no
            // handler pointing at a bar that is off the stage.
            if (menuStack != null)
            {
                menuStack.StackChanged -= OnMenuStackChanged;
            }
        }


        void OnTap(object sender, TouchEventArgs touchEvent)
        {
            // Only taps whose target is a Button go further; touches elsewhere on the bar are
            // ignored.
            if (!(touchEvent.Target is Button))
            {
                return;
            }

            var button = (Button)touchEvent.Target;
            if (button != null)
            {
                if (button == BackButton)
                {
                    // Same MainMenu rule as the visibility check, so this handler never pops the
                    // main menu.
                    if (menuStack.Top?.GetType() != typeof(MainMenu))
                    {
                        menuStack.Pop();
                    }
                }
            }
        }

        private void PositionTitle()
        {
            if (BackButton != null && BackButton.Visible)
            {
                // While the button is shown, the title is placed against it with a left anchor and
                // an offset of 10; otherwise it is centred in AnchorBounds.
                TitleSprite?.PositionRelativeTo(BackButton, VerticalAnchor.None, 0, false, HorizontalAnchor.Left, 10, false);
            }
            else
            {
                TitleSprite?.PositionRelativeTo(AnchorBounds, VerticalAnchor.None, 0, false, HorizontalAnchor.Center, 10, true);
            }
        }

        public override void UpdateLayout()
        {
            // Set first, so the positioning below uses only the BarHeight strip at the top of the
            // viewport and not the whole viewport.
            AnchorBounds = new Rectangle(LocalViewport.X, LocalViewport.Y, LocalViewport.Width, BarHeight);

            base.UpdateLayout();

            BackgroundSprite?.PositionRelativeTo(AnchorBounds, VerticalAnchor.Top, 0, true, HorizontalAnchor.Right, 0, true);

            // The button is laid out before PositionTitle, which places the title against it.
            BackButton?.UpdateLayout();

            PositionTitle();
        }
    }
}
