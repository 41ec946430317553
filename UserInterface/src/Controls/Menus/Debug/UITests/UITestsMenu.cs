/*
 * A test menu that exercises a scrolling list, two image loaders and a debug readout. InitChildren
 * builds a grid-laid-out list of GenericButton items. This class's callbacks create each item, set
 * its label and width, and apply distance-based position, scale, fade and rotation effects.
 * OnFocusIn sets the item count to 33, a tap makes the tapped index the list's value, and Advance
 * rewrites the readout each frame with the list's position, position ratio and value.
 */
using UserInterface.Controls.Buttons;
using UserInterface.Controls.Menus.Base;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;

namespace UserInterface.Controls.Menus.Debug.UITests {
    class UITestsMenu : BaseMenu {
        public ScrollingList List { get; set; }
        public Textfield DebugText { get; set; }
        public ImageLoader ImageSprite { get; set; }
        public ImageLoader ImageSprite2 { get; set; }

        public UITestsMenu()
            : base() {
        }

        protected override void InitChildren() {
            base.InitChildren();

            // Add debug text
            DebugText = new Textfield { TextColor32 = Ixtarex.Engine.Color32.White };
            DebugText.Width = 800;
            AddChild( DebugText );

            // Add list
            List = new ScrollingList( typeof( GenericButton ) );
            List.DebugMode = true;
            // Bounds come from LocalViewport when InitChildren runs, at three quarters of each
            // side. A 1000 by 800 viewport gives a 750 by 600 outer rectangle and an inner one
            // inset by 100 on each side, 550 by 400.
            List.OuterBounds = new Rectangle( 0, 0, LocalViewport.Width * 0.75f, LocalViewport.Height * 0.75f );
            List.InnerBounds = new Rectangle( List.OuterBounds.X + 100, List.OuterBounds.Y + 100, List.OuterBounds.Width - 200, List.OuterBounds.Height - 200 );
            List.AnchorBounds = List.OuterBounds;
            List.AnchorReference = AnchorReference.OwnBounds;
            List.SetAnchors( VerticalAnchor.Center, 0, HorizontalAnchor.Center, 0 );
            List.CreateItemFunction = OnCreateItem;
            List.ItemData += OnItemSet;
            List.ItemTap += OnItemTap;
            List.ItemDistance += OnDistanceSet;
            List.Layout = new GridLayout { HSpacing = 5, VSpacing = 5, VAnchor = VerticalAnchor.Stretch, HAnchor = HorizontalAnchor.Stretch, Orientation = GridLayout.GridLayoutOrientation.Horizontal, CellWidth = 0.5f, CellHeight = 0.5f };
            AddChild( List );

            // Add image (NOTE: coords are by pixel, not ratio! So always use real width/height
            ImageSprite = new ImageLoader( "./Menus/Textures/icon/icon_checkmark.png", new Rectangle( 0, 0, 128, 128 ) );
            ImageSprite.ScaleMode = ImageLoader.ScaleModes.SHOW_ALL;
            ImageSprite.X = 100;
            ImageSprite.Y = 100;
            AddChild( ImageSprite );

            // Add image #2
            ImageSprite2 = new ImageLoader( "./Menus/Textures/bg/bg_yellow_square.png", new Rectangle( 0, 0, 128, 128 ) );
            ImageSprite2.DoneLoading += ImageSprite2_LoadingComplete;
            ImageSprite2.ScaleMode = ImageLoader.ScaleModes.SHOW_ALL;
            ImageSprite2.X = 600;
            ImageSprite2.Y = 100;
            ImageSprite2.Alpha = 1;
            AddChild( ImageSprite2 );
            // Runs after the fixed X and Y above and anchors this loader to the bottom-right of
            // the viewport.
            ImageSprite2.PositionRelativeTo( LocalViewport, VerticalAnchor.Bottom, 0, true, HorizontalAnchor.Right, 0, true );
        }

        void ImageSprite2_LoadingComplete( object sender, ImageLoadingResult result) {
            Console.WriteLine( string.Format( "Image is done loading, success? {0}!", result.Success ) );
        }

        void OnItemTap( object sender, ListViewItemEventArgs e ) {
            Console.WriteLine( string.Format( "Item Tap {0} index {1}", ((GenericButton)e.DisplayItem).Label, e.ItemIndex ) );
            // Making the tapped index the list value lets the Advance readout show the change.
            List.Value = e.ItemIndex;
        }

        void OnDistanceSet( DisplayObject displayItem, float distanceRatio, float distancePixels, float moveOffset ) {
            // With a distanceRatio of 0.5, the item shifts 50 left and gets ScaleY and Alpha of
            // 0.5. At a ratio of 1 or more, scale and alpha stop at 0.01 and 0.001, so they never
            // reach zero. Rotation grows with both the move offset and the ratio.
            displayItem.X += distanceRatio * -100f;
            displayItem.ScaleY = Math.Max( 1 - Math.Abs( distanceRatio ), 0.01f );
            displayItem.Alpha = Math.Max( 1 - Math.Abs( distanceRatio ), 0.001f );
            displayItem.RotationZ = moveOffset * distanceRatio;
        }

        void OnItemSet( object sender, ListViewItemEventArgs e ) {
            ((GenericButton) e.DisplayItem).Label = string.Format( "DATA AT {0}", e.ItemIndex );
            // The width is refit to the new label: its text width plus 20.
            e.DisplayItem.Width = (((GenericButton)e.DisplayItem).LabelSprite as Textfield).TextWidth + 20;
        }

        DisplayObject OnCreateItem( int itemIndex, object[] args ) {
            var button =  new GenericButton() {
                Width = 150,
                Height = 30 + ((itemIndex+1) * 0.5f)
            };
            // A centred pivot makes the scaling and rotation from OnDistanceSet act around the
            // middle of the button.
            button.Pivot = new Vector2( button.Width * 0.5f, button.Height * 0.5f );
            var obj = new ImageSprite( "./Menus/Textures/icon/icon_checkmark.png" ) {
                ImageBounds = new Rectangle( 0, 0, 32, 32 ),
                ScaleMode = ScaleMode.FitLetterBox,
                X = 0,
                Y = 0
            };
            button.AddChild( obj );
            return button;
        }

        public override void Advance( ref TimeSpan dt ) {
            base.Advance( ref dt );
            // Refreshed on every frame, so the readout follows scrolling as it happens.
            DebugText.Text = string.Format( "Position = {0}, PositionRatio = {1}, Value = {2}", List.Position, List.PositionRatio, List.Value );
        }

        public override void OnFocusIn( ViewsStackActionArgs<Menu> actionArgs ) {
            base.OnFocusIn( actionArgs );
            // The count is set again on every focus-in, not only the first time.
            List.ItemCount = 33;
        }

    }
}
