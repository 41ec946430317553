/*
 * A debug screen that reports which gesture was recognised. An invisible rectangle covering the
 * viewport is the gesture detector's target. While the menu has focus, the swipe, tap and
 * double-tap handlers write a label into a centred text field and replay a bump-fade animation on
 * it. The detector is built in InitChildren, subscribed on focus in and unsubscribed on focus out.
 * It is killed and set to null when the menu leaves the stage, so the focus handlers need
 * InitChildren to have run and the menu to still be on stage.
 */
using UserInterface.Animations;
using UserInterface.Controls.Menus.Base;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using System;
using UInput = Ixtarex.Engine.UI.Input;

namespace UserInterface.Controls.Menus.Debug {
    public class DebugInputsMenu : BaseMenu {
        public Sprite FillerSprite { get; private set; }
        public GestureDetector Gesture { get; private set; }
        public Textfield Text { get; private set; }
        /// <summary>
        /// The running text animation, kept so it can be stopped before a new one starts or when
        /// the menu is removed.
        /// </summary>
        Tween currentTween;

        public DebugInputsMenu() {

        }

        protected override void InitChildren() {
            base.InitChildren();

            // Add filler
            FillerSprite = new RectangleSprite { Name = "FillerSprite", Alpha = 0.0f };
            AddChild( FillerSprite );

            // Add text
            Text = new Textfield { Name = "Text" };
            Text.MouseEnabled = false;
            Text.Align = TextFormatAlign.Center;
            Text.VAlign = TextFormatVAlign.Center;
            Text.TextColor32 = Ixtarex.Engine.Color32.White;
            Text.NormalizedPivot = new Ixtarex.Engine.Vector2( 0.5f, 0.5f );
            Text.FontSize = 50;
            Text.Width = 600;
            AddChild( Text );

            // The detector watches the filler, so gestures count anywhere inside the viewport
            // rather than only over the text.
            Gesture = new GestureDetector( FillerSprite );
        }

        protected override void OnRemovedFromStage( object sender, EventArgs e ) {
            base.OnRemovedFromStage( sender, e );
            // Stops the animation and detector together; the detector reference is cleared so it
            // cannot be reused after removal.
            currentTween?.Kill( false );
            Gesture?.Kill();
            Gesture = null;
        }

        public override void UpdateLayout() {
            base.UpdateLayout();

            if ( FillerSprite != null ) {
                // The filler is stretched to match LocalViewport exactly, keeping the gesture area
                // equal to the visible screen after each layout pass.
                FillerSprite.X = LocalViewport.X;
                FillerSprite.Y = LocalViewport.Y;
                FillerSprite.Width = LocalViewport.Width;
                FillerSprite.Height = LocalViewport.Height;
            }

            if ( Text != null ) {
                Text.PositionRelativeTo( LocalViewport, VerticalAnchor.Center, 0, true, HorizontalAnchor.Center, 0, true );
            }
        }

        public override void OnFocusIn( ViewsStackActionArgs<Menu> actionArgs ) {
            base.OnFocusIn( actionArgs );

            Gesture.Swipe += OnSwipe;
            Gesture.Tap += OnTap;
            Gesture.DoubleTap += OnDoubleTap;
        }

        public override void OnFocusOut( ViewsStackActionArgs<Menu> actionArgs ) {
            base.OnFocusOut( actionArgs );

            Gesture.Swipe -= OnSwipe;
            Gesture.Tap -= OnTap;
            Gesture.DoubleTap -= OnDoubleTap;
        }

        void PlayAnim() {
            // Scale and pivot are reset first, because the previous animation may be stopped
            // partway and leave them changed.
            Text.ScaleX = Text.ScaleY = 1;
            Text.NormalizedPivot = new Ixtarex.Engine.Vector2( 0.5f, 0.5f );
            currentTween?.Kill( false );
            currentTween = UIAnimations.PlayBumpFadeOutAnim( Text );
        }

        void OnSwipe( object sender, GestureEventArgs e ) {
            // Swipes without a direction are dropped, so the text and animation stay as they were.
            if ( e.Direction == UInput.GestureEventArgs.SwipeDirection.None )
                return;

            // The direction's enum name is uppercased and appended after "SWIPE ".
            Text.Text = "SWIPE " + e.Direction.ToString().ToUpper();
            PlayAnim();
        }

        void OnTap( object sender, GestureEventArgs e ) {
            Text.Text = "TAP!";
            PlayAnim();
        }

        void OnDoubleTap( object sender, GestureEventArgs e ) {
            Text.Text = "DOUBLE TAP!!";
            PlayAnim();
        }

    }
}
