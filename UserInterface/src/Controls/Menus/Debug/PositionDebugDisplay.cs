/*
 * A debug overlay that draws a grey grid splitting the local viewport into tenths. On each stage
 * touch begin or move, it moves a text label to the touch point and shows the point as fractions
 * of the viewport's width and height. Stage handlers are attached when the overlay is added to the
 * stage and detached when it is removed. The grid is redrawn on every layout update.
 */
using UserInterface.Controls.Menus.Debug;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using System;

namespace UserInterface.Controls.Menus.Debug {
    public class PositionDebugDisplay : BaseSprite {
        Textended text = new Textended { TextColor32 = Color32.White, FontSize = 46, Width = 500 };

        public PositionDebugDisplay() {
            AddChild(text);
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        void OnAddedToStage( object sender, EventArgs e ) {
            // Removing before adding keeps exactly one subscription per event, even if the overlay
            // is added to the stage more than once.
            Stage.TouchBegin -= PositionDebugDisplay_TouchMove;
            Stage.TouchBegin += PositionDebugDisplay_TouchMove;
            Stage.TouchMove -= PositionDebugDisplay_TouchMove;
            Stage.TouchMove += PositionDebugDisplay_TouchMove;
        }

        void OnRemovedFromStage( object sender, EventArgs e ) {
            Stage.TouchBegin -= PositionDebugDisplay_TouchMove;
            Stage.TouchMove -= PositionDebugDisplay_TouchMove;
        }

        void PositionDebugDisplay_TouchMove( object sender, TouchEventArgs touchEvent ) {
            var localPos = GlobalToLocal( touchEvent.GlobalPos );
            text.Translation = new Vector3( localPos, 0 );
            // For example, with viewport X 0 and width 800, a touch at local x 200 gives 200 /
            // 800, shown as "0.25"; the same is done for Y against the height.
            text.Text = ((localPos.X - LocalViewport.X) / LocalViewport.Width).ToString( "0.00" ) + ", " + ((localPos.Y - LocalViewport.Y) / LocalViewport.Height).ToString( "0.00" );
        }

        public override void UpdateLayout() {
            base.UpdateLayout();
            Draw();
        }

        public void Draw() {
            Graphics.Clear();

            var rect = LocalViewport;

            float separatorWidth = LocalViewport.Width * 0.1f;
            float separatorHeight = LocalViewport.Height * 0.1f;

            // A zero, negative or NaN size would give a loop step that never advances, so the grid
            // is left cleared and nothing is drawn.
            if ( !(separatorWidth > 0) || !(separatorHeight > 0) )
                return;

            Graphics.LineStyle( new Color32( 100, 100, 100, 255 ), 1 );
            // Lines are stepped in tenths of the viewport, from its top edge toward its bottom and
            // then from its left edge toward its right.
            for ( float y = rect.Top; y <= rect.Bottom; y += separatorHeight ) {
                Graphics.MoveTo( rect.Left, y );
                Graphics.LineTo( rect.Right, y );
            }

            for ( float x = rect.Left; x <= rect.Right; x += separatorWidth ) {
                Graphics.MoveTo( x, rect.Top );
                Graphics.LineTo( x, rect.Bottom );
            }
        }
    }
}
