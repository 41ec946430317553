/*
 * Shows a long data list as a scrolling strip that keeps on the holder only the display items
 * whose bounds fall inside the outer bounds, adding items at one edge and trimming them at the
 * other as the content moves. Drags and throws from the GestureDetector, tweens started by
 * ScrollTo and direct Position writes all shift the holder along the main axis chosen by the
 * layout. MoveBy then clamps the move, recycles items and raises notifications. A BoundsTracker
 * records each laid-out block's bounds and position by data index, so returning items reuse their
 * placement and positions and indices convert both ways. The items, itemsPositions and
 * itemsMatrices lists stay index-aligned, with firstItemIndex as the data index of items[0], and
 * blocks group indexIncrement items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Ixtarex.Collections;
using Ixtarex.Templates;

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>
	/// A ListView whose IValueProvider value is the block-start data index nearest the leading edge
	/// of the inner bounds; setting it animates there with AutoScrollDuration instead of jumping.
	/// </summary>
	public class ScrollingList : ListView, IValueProvider<int>
	{
		#region Enumerations

		/// <summary>
		/// Main scroll axis, set from the layout type in CustomLayoutHandling; HolderPosition
		/// treats None like Horizontal because it only checks for Vertical.
		/// </summary>
		private enum Orientation
		{
			None,
			Horizontal,
			Vertical
		}

		#endregion

        #region Params

        /// <summary>
        /// Gesture source; change it only through SetInput so its handlers are moved from the old
        /// detector to the new one.
        /// </summary>
        private Ixtarex.Engine.UI.Input.GestureDetector input;

		/// <summary>
		/// Data index of items[0]; list position i in items, itemsPositions and itemsMatrices maps
		/// to data index firstItemIndex + i.
		/// </summary>
		private int firstItemIndex = 0;
		/// <summary>
		/// Last known block-start index; MoveBy and DisplayList compare it with a fresh
		/// GetDataIndex result to decide whether TriggerChange reports a change.
		/// </summary>
		private int dataIndex = -1;
        /// <summary>
        /// Items per block: 1 for plain horizontal or vertical layouts, or the number of grid cells
        /// across the secondary axis as computed in CustomLayoutHandling.
        /// </summary>
        private int indexIncrement = 1;
	    /// <summary>
	    /// Cached UILayout; stays null when Layout is given a non-UILayout, and then LayThisOut
	    /// does nothing.
	    /// </summary>
	    private UILayout layout = null;
        private Orientation orientation = Orientation.None;

        /// <summary>
        /// The scroll or snap-back tween in flight; each new tween kills the previous one first, so
        /// only one drives the content at a time.
        /// </summary>
        private Ixtarex.Engine.UI.Animation.Tween scrollTween = null;

        /// <summary>
        /// Gap between consecutive blocks along the main axis, copied from the layout's HSpacing or
        /// VSpacing.
        /// </summary>
        private float blocksSpacing = 0;

        /// <summary>
        /// Keeps per-data-index block bounds and positions in holder space, plus view, out and
        /// content edges, so blocks that are off screen still count toward the scroll range and
        /// index lookups.
        /// </summary>
        private BoundsTracker boundsTracker = new BoundsTracker();
        /// <summary>
        /// Viewport rectangle used for alignment, item distances and GetDataIndex; while Invalid,
        /// GetInnerBounds picks a fallback and stores it here.
        /// </summary>
        private Rectangle innerBounds = Rectangle.Invalid;
        /// <summary>
        /// Area inside which items stay alive: items that leave it are trimmed, and GetItemDistance
        /// scales its ratios by the gap between inner and outer edges.
        /// </summary>
        private Rectangle outerBounds = Rectangle.Invalid;

        /// <summary>
        /// How far content may be pulled past the view edges, passed to KeepInScrollingArea;
        /// BoundsStretch writes the same value to all four sides.
        /// </summary>
        private Borders stretchBorders = new Borders();

        /// <summary>
        /// These three lists stay index-aligned: for each live item, the translation and matrix its
        /// layout produced, which are restored before relayout or offsetting so changes made to
        /// items in between, such as by ItemDistance handlers, do not accumulate.
        /// </summary>
        private List<DisplayObject> items = new List<DisplayObject>();
        private List<Vector3> itemsPositions = new List<Vector3>();
        private List<Matrix> itemsMatrices = new List<Matrix>();

        /// <summary>
        /// Re-entrancy guard for Add: LayThisOut can call OffsetItems, which calls AddToEnd again
        /// while a block is still being added.
        /// </summary>
        private bool isAlteringList = false;

        /// <summary>
        /// True while a throw is left to the detector's own inertia (no Snap, no ThrowEase); it
        /// counts as scrolling until the input ends or an edge stops it.
        /// </summary>
        private bool isFollowingThrownTouch = false;

        /// <summary>
        /// Backing field for AllowDrag, checked by OnStartDrag and OnMove before any touch movement
        /// is applied.
        /// </summary>
        private bool allowDrag = true;
        #endregion

        #region Delegates

        /// <summary>
        /// distanceRatio is 0 for items touching the inner bounds, positive past the max edge and
        /// negative past the min edge (see GetItemDistance); moveOffset is the current move's
        /// offset, or 0 for relayouts.
        /// </summary>
        public delegate void ItemDistanceDelegate(DisplayObject displayItem, float distanceRatio, float distancePixels, float moveOffset);

		/// <summary>
		/// When set, every relayout and every nonzero move calls it once per live item after that
		/// item's stored translation is restored; OffsetItems then leaves item transforms to the
		/// handler.
		/// </summary>
		public ItemDistanceDelegate ItemDistance;

		/// <summary>
		/// offset is the out-of-bounds amount GoingOutOfBounds reports for the move along the main
		/// axis.
		/// </summary>
		public delegate void OutOfBoundsDelegate(object sender, float offset);

		/// <summary>
		/// Raised from MoveBy for nonzero out-of-bounds moves that are not part of an active
		/// scroll; the amount is only computed when a handler exists or a scroll is running.
		/// </summary>
		public OutOfBoundsDelegate OutOfBounds;

        #endregion

        /// <summary>
        /// Ease for ScrollTo calls without an explicit ease and for every snap-back tween.
        /// </summary>
        [Browsable(false)]
        public Tween.EaseDelegate ScrollEase { get; set; } = Animation.Easing.Quintic.EaseOut;

        /// <summary>
        /// Milliseconds used when ScrollTo receives NaN and for snap-back tweens; ScrollTo can
        /// still shorten it for targets beyond the edges.
        /// </summary>
        [Category("Configuration - Scroll")]
        public float AutoScrollDuration { get; set; } = 1000;


        #region Constructor

        public ScrollingList() : this(null) { }
        /// <summary>
        /// Installs a default GestureDetector through Input so its handlers get wired, keeps
        /// boundsTracker.BlocksCount in step with ItemCount, and stops any motion when the control
        /// leaves the stage.
        /// </summary>
        public ScrollingList(Type itemType)
            : base(itemType)
        {
            Input = new GestureDetector(this)
            {
                Friction = .95f,
                Smoothing = .85f,
                StopTouchEventsPropagation = false,
            };

            ItemCountSet += OnCountSet;

            // Tracker edges are in this control's space, while block bounds are stored in holder
            // space and shifted by HolderPosition in GetItemBoundsInList.
            boundsTracker.CoordinateSpace = this;
            RemovedFromStage += OnRemovedFromStage;
        }

        /// <summary>
        /// Ends any drag or tween when the control leaves the stage, dispatching the matching End
        /// events.
        /// </summary>
        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            StopMoving();
        }

		#endregion

		#region Public Properties

        /// <summary>
        /// Get finds the nearest block start; set scrolls there over AutoScrollDuration, so reading
        /// Value right after setting it still returns the old index.
        /// </summary>
        [TemplateIgnore(true)]
		public int Value
		{
			get { return GetDataIndex(); }
			set { ScrollTo(value); }
		}

	    /// <summary>
	    /// Content position on the main axis in this control's space, equal to the holder offset
	    /// plus the content's min edge. Setting goes through MoveBy, so the value is clamped, items
	    /// are recycled and events fire as for a drag.
	    /// </summary>
	    [TemplateIgnore(true)]
	    public float Position
	    {
	        get
	        {
	            return HolderPosition + boundsTracker.ContentMinEdge;
	        }
	        set
	        {
	            MoveBy(value - HolderPosition - boundsTracker.ContentMinEdge);
	        }
	    }

	    /// <summary>
	    /// Maps Position onto the travel range. With ContentSize 1000, ViewMaxEdge 400, TravelRange
	    /// 600 and Position -300, overflow is 300 and the ratio is 0.5. A ratio above 1 means the
	    /// content's end lies inside the view, leaving empty space that DisplayList corrects.
	    /// </summary>
	    [TemplateIgnore(true)]
        public float PositionRatio
        {
            get
            {
                // Empty content reports 1, so DisplayList's check for values above 1 never fires
                // for it.
                if (boundsTracker.ContentSize == 0) return 1;

                var overflow = Position + boundsTracker.ContentSize - boundsTracker.ViewMaxEdge;
				return 1 - overflow / boundsTracker.TravelRange;
			}
			set
			{
                if (boundsTracker.ContentSize == 0)
                {
                    Position = 0;
                    return;
                }
                // Inverse of the getter: with the same numbers, ratio 0.5 gives 300 + 400 - 1000 =
                // -300.
                Position = (1 - value) * boundsTracker.TravelRange + boundsTracker.ViewMaxEdge - boundsTracker.ContentSize;
			}
        }


	    /// <summary>
	    /// Fraction of the content the view shows, as boundsTracker computes it; DrawBounds sizes
	    /// its scroll thumb with it.
	    /// </summary>
	    [TemplateIgnore(true)] [Browsable( false )]
	    public float ViewRatio { get { return boundsTracker.ViewRatio; } }

        /// <summary>
        /// True while the detector has any touch in use.
        /// </summary>
        [TemplateIgnore(true)] [Browsable( false )]
        public bool IsDragging { get { return input.UsedTouchsCount > 0; } }

        /// <summary>
        /// A running tween or a throw left to inertia both count as scrolling.
        /// </summary>
        [TemplateIgnore(true)] [Browsable( false )]
        public bool IsScrolling { get { return (scrollTween?.IsRunning() ?? false) || isFollowingThrownTouch; } }

        [TemplateIgnore(true)] [Browsable( false )]
        public bool IsMoving { get { return IsDragging || IsScrolling; } }

        #region Configuration

        [Category("Configuration - Input")]
		public GestureDetector Input
		{
			get { return input; }
			set { SetInput(value); }
		}


        /// <summary>
        /// Setting also makes the rectangle boundsTracker's view bounds, so clamping and index
        /// lookups follow it at once.
        /// </summary>
        [Category("Configuration - Bounds")]
		public Rectangle InnerBounds
		{
            get { return innerBounds; }
            set { innerBounds = boundsTracker.ViewBounds = value; }
		}

        /// <summary>
        /// Setting also makes the rectangle boundsTracker's out bounds, which CanAdd compares
        /// against when filling.
        /// </summary>
        [Category("Configuration - Bounds")]
	    public Rectangle OuterBounds
	    {
	        get { return outerBounds; }
            set { outerBounds = boundsTracker.OutBounds = value; }
	    }

        /// <summary>
        /// The getter reads the side for the orientation, but the setter writes all four, so they
        /// agree; GetPositionAtIndex and GetOvershootValue widen the allowed range by this amount.
        /// </summary>
        [Category("Configuration - Bounds")]
        public float BoundsStretch
        {
            get { return orientation == Orientation.Horizontal ? (stretchBorders.Left) : (stretchBorders.Top); }
            set
            {
                stretchBorders.Top = stretchBorders.Bottom = stretchBorders.Right = stretchBorders.Left = value;
            }
        }

        /// <summary>
        /// When true, throws end on a block boundary and SnapBackToEdges realigns content left
        /// between two blocks.
        /// </summary>
        [Category("Configuration - Input")]
        public bool Snap { get; set; }

        public Tween.EaseDelegate ThrowEase { get; set; }

        /// <summary>
        /// Swipes call Next or Previous only when this is true; drags and throws are governed
        /// separately by AllowDrag.
        /// </summary>
        [Category("Configuration - Input")]
	    public bool AllowSwipe { get; set; }

        /// <summary>
        /// Turning it off stops the detector at once, ending any touch in progress.
        /// </summary>
        [Category("Configuration - Input")]
	    public bool AllowDrag
	    {
	        get { return allowDrag; }
	        set
	        {
	            allowDrag = value;
	            if (!allowDrag)
	            {
                    input.Stop();
	            }
	        }
	    }

	    /// <summary>
	    /// Rebuilds from scratch: the item count is saved, cleared so all items go, the new layout
	    /// is applied, then the count is restored and the list redisplayed at the previous data
	    /// index.
	    /// </summary>
	    [Category("Layout")]
        public override ILayout Layout
        {
            get { return layout; }
            set
            {
                var numItems = ItemCount;
                var lastDataIndex = dataIndex;
                Clear();
                layout = value as UILayout;
                UpdateLayout();
                ItemCount = numItems;
                DisplayList(lastDataIndex);
            }
        }

        /// <summary>
        /// When on, MoveBy and Add redraw the bounds overlays from DrawBounds.
        /// </summary>
        public bool DebugMode { get; set; } = false;

		#endregion

        /// <summary>
        /// Holder offset on the main axis; the setter also forwards the whole translation to
        /// boundsTracker, so main-axis holder writes must go through here to keep ContentOffset in
        /// step.
        /// </summary>
        protected float HolderPosition
        {
            get
            {
                if (orientation == Orientation.Vertical)
                {
                    return holder.Y;
                }
                return holder.X;
            }
            set
            {
                if (orientation == Orientation.Vertical)
                {
                    holder.Y = value;
                }
                else
                {
                    holder.X = value;
                }
                boundsTracker.ContentOffset = holder.Translation;
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// MoveBegin and MoveEnd bracket any motion; DragBegin/DragEnd and ScrollBegin/ScrollEnd
        /// bracket its touch-driven and tween- or throw-driven parts.
        /// </summary>
        public event MoveDelegate DragBegin;
        public event MoveDelegate DragEnd;
        public event MoveDelegate ScrollBegin;
        public event MoveDelegate ScrollEnd;
        public event MoveDelegate MoveBegin;
        public event MoveDelegate Move;
        /// <summary>
        /// Raised just before Move with the same holder delta that Move carries in its
        /// MoveEventArgs.
        /// </summary>
        public event MoveCoordsDelegate MoveOffset;
        public event MoveDelegate MoveEnd;

        #endregion

        #region Public Functions

        public override void DisplayList()
		{
            DisplayList(0);
        }
        
		/// <summary>
		/// Stops all motion, places the holder so the block containing index sits at the view's
		/// leading edge, clamped to the scroll range, then rebuilds the items outward from there.
		/// The change notification compares against the index before the call.
		/// </summary>
		public void DisplayList(int index)
		{
            StopMoving();
            var lastDataIndex = GetDataIndex();

		    if (ItemCount == 0)
		    {
                firstItemIndex = dataIndex = 0;
                ClearItems();
                if (lastDataIndex != dataIndex) TriggerChange(lastDataIndex, dataIndex, false);
                return;
		    }

            // Clamps to the last item and rounds down to a block start: with 10 items and 3 per
            // block, 12 becomes 9, and 7 becomes 6.
            index = firstItemIndex = dataIndex = GetValidFirstBlockItemIndex(index);

            float overshoot;
		    // Only the clamped position is used here; the overshoot is ignored.
		    var position = GetPositionAtIndex(index, out overshoot);
				
            // Index 0 puts the holder at its origin directly rather than deriving it from the
            // tracker.
            if (index == 0)
            {
                HolderPosition = 0;
            }
		    else
		    {
		        SetPosition(position);
            }
            // The items are rebuilt after the holder has moved: AddToEnd fills forward from
            // firstItemIndex, then AddToBeginning fills backward until the out bounds are covered.
            ClearItems();
            index = AddToEnd();
            AddToBeginning();

            // Reset position to avoid empty areas after removing items.
            if (PositionRatio > 1)
            {
                // This assignment moves through MoveBy, which reports its own index change, so the
                // last index is re-read to avoid reporting that change twice.
                PositionRatio = 1;
                lastDataIndex = GetDataIndex();
            }

            // Gives ItemDistance handlers a zero-offset pass over the rebuilt items.
            DistanceCallback();

			if (lastDataIndex != dataIndex)
				TriggerChange(lastDataIndex, dataIndex, false);
            
        }

		/// <summary>
		/// Maps a live item to its data index; items not currently displayed give -1.
		/// </summary>
		public override int GetItemIndex(DisplayObject item)
		{
			if (items.IndexOf(item) == -1)
				return -1;

			return firstItemIndex + items.IndexOf(item);
		}

		/// <summary>
		/// ElementAtOrDefault returns null for data indices outside the live window on either side.
		/// </summary>
		public override DisplayObject GetItemByDataIndex(int index)
		{
			return items.ElementAtOrDefault(index - firstItemIndex);
		}

		/// <summary>
		/// Returns the live items in data order as a new array.
		/// </summary>
		public override DisplayObject[] GetDisplayedItems()
		{
			return items.ToArray();
		}

		/// <summary>
		/// Targets the clamped position plus its overshoot, which is the unclamped block position,
		/// so the private ScrollTo can rescale the duration and the final snap-back pulls the
		/// content into range.
		/// </summary>
		public void ScrollTo(int index, float durationMsec = Single.NaN)
		{
			float overshoot;
			var position = GetPositionAtIndex(index, out overshoot);

			ScrollTo(position + overshoot, durationMsec);
		}

        /// <summary>
        /// The index comes from the live window, so only displayed items resolve to a block.
        /// </summary>
        public void ScrollTo(DisplayObject item, float durationMsec = Single.NaN)
        {
            var index = GetItemIndex(item);

            ScrollTo(index, durationMsec);
        }

        /// <summary>
        /// Moves one block forward from the nearest block; past the end the target clamps to the
        /// last block start, so with 10 items and 3 per block, from 9 the result is 9 again.
        /// </summary>
        public int Next()
        {
            var currentIndex = GetDataIndex();
            var newIndex = GetValidFirstBlockItemIndex(currentIndex + indexIncrement);

            ScrollTo(newIndex);

            return newIndex;
        }

	    /// <summary>
	    /// Moves one block back from the nearest block and scrolls there with the default duration.
	    /// </summary>
	    public int Previous()
	    {
            var currentIndex = GetDataIndex();
            var newIndex = GetValidFirstBlockItemIndex(currentIndex - indexIncrement);

            ScrollTo(newIndex);

            return newIndex;
        }

	    /// <summary>
	    /// Ends the drag, then the scroll, then the overall move, dispatching End events only for
	    /// what was active; OnInputEnd is detached so a pending throw end no longer snaps
	    /// afterwards.
	    /// </summary>
	    public void StopMoving()
	    {
		    input.End -= OnInputEnd;

		    if (IsMoving) 
		    {
				if (IsDragging)
				{
                    input.Stop();
                    DispatchDragEnd();
                }

                if (IsScrolling)
                {
                    scrollTween?.Kill();
                    DispatchScrollEnd();
                }

			    isFollowingThrownTouch = false;

                DispatchMoveEnd();
			}

            // Lets touches reach other handlers again; OnMove sets this once a drag passes the tap
            // threshold.
            input.StopTouchEventsPropagation = false;
	    }

        #endregion

        #region Layout

        /// <summary>
        /// Derives the orientation, block spacing and items per block from the layout, fills in
        /// default anchors, then redisplays at the current data index. Only HorizontalLayout,
        /// VerticalLayout and GridLayout are accepted; any other UILayout throws
        /// NotSupportedException.
        /// </summary>
        internal override void CustomLayoutHandling()
        {
            layout = Layout as UILayout;
            if (layout == null)
                return;


            // We don't want the layout handling the ScrolingList children.
            if (layout.Container != null)
            {
                layout.Container = null;
            }

            var layoutType = layout.GetType();

            // Fraction of the secondary axis one grid cell takes; indexIncrement is its rounded
            // reciprocal, and non-grid layouts keep 1.
            var cellSize = 1f;

            blocksSpacing = 0;

            // Missing anchors default to Left and Top, since LayThisOut places blocks by these
            // anchors.
            if (layout.HAnchor == HorizontalAnchor.None)
            {
                layout.HAnchor = HorizontalAnchor.Left;
            }
            if (layout.VAnchor == VerticalAnchor.None)
            {
                layout.VAnchor = VerticalAnchor.Top;
            }

            if (layoutType == typeof(HorizontalLayout) || 
                (layoutType == typeof(GridLayout) && ((GridLayout)layout).Orientation == GridLayout.GridLayoutOrientation.Horizontal))
            {
                orientation = Orientation.Horizontal;
                boundsTracker.MainOrientation = BoundsTracker.Orientation.Horizontal;

                blocksSpacing = layout.HSpacing;

                if (layoutType == typeof(GridLayout))
                {
                    // A CellHeight above 1 is read as pixels and turned into a fraction of the
                    // inner height: 100 px cells in a 300 px area give 1/3, so 3 items per block.
                    // Values up to 1 are already fractions, and 0 becomes 1, one item per block.
                    if (((GridLayout)layout).CellHeight > 1)
                    {
                        cellSize = ((GridLayout)layout).CellHeight / GetInnerBounds(holder).Height;
                    }
                    else
                    {
                        if (((GridLayout)layout).CellHeight == 0)
                            ((GridLayout)layout).CellHeight = 1;
                        cellSize = ((GridLayout)layout).CellHeight;
                    }
                }
            }
            else if (layoutType == typeof(VerticalLayout) || 
                (layoutType == typeof(GridLayout) && ((GridLayout)layout).Orientation == GridLayout.GridLayoutOrientation.Vertical))
            {
                orientation = Orientation.Vertical;
                boundsTracker.MainOrientation = BoundsTracker.Orientation.Vertical;

                blocksSpacing = layout.VSpacing;

                if (layoutType == typeof(GridLayout))
                {
                    // Same conversion as the horizontal case, using CellWidth against the inner
                    // width.
                    if (((GridLayout)layout).CellWidth > 1)
                    {
                        cellSize = ((GridLayout)layout).CellWidth / GetInnerBounds(holder).Width;
                    }
                    else
                    {
                        if (((GridLayout)layout).CellWidth == 0)
                            ((GridLayout)layout).CellWidth = 1;
                        
                        cellSize = ((GridLayout)layout).CellWidth;
                    }
                }
            }
            else
            {
                throw new NotSupportedException( String.Format( "Layout of type {0} is not supported in {1}.", layout.GetType(), GetType() ) );
            }

		    // Locks the detector to the main axis so it only reports motion along it.
		    input.LockXAxis = orientation == Orientation.Vertical;
            input.LockYAxis = orientation == Orientation.Horizontal;

            // Rounded reciprocal, never below 1: a fraction of 0.3 gives round(3.33) = 3 items per
            // block.
            indexIncrement = System.Math.Max((int)System.Math.Round(1/cellSize), 1);
            
            // Redisplays at the current data index, so a layout change keeps the list's place.
            DisplayList(dataIndex);

        }

		public void Clear()
		{
			ItemCount = 0;
		}

		/// <summary>
		/// Unlike setting Value, jumps straight to the index without animating.
		/// </summary>
		public void SetInitValue( int value )
		{
			DisplayList( value );
		}

        /// <summary>
        /// Relays out a live item whose size changed and shifts every later block by the growth,
        /// keeping the list contiguous without a full rebuild. Items that are not displayed, or
        /// whose block has not been measured yet, are ignored.
        /// </summary>
        public void UpdateItemSize(DisplayObject item)
        {
            var index = GetItemIndex(item);
            if (index == -1) return;

            var block = GetBlockAt(index);

            var storedBounds = GetBlockStoredBounds(index);
            if(storedBounds == Rectangle.Invalid)
            {
                // Full content update is needed.
                return;
            }

            var startIndex = GetValidFirstBlockItemIndex(index);

            // The block is relaid from its stored leading edge, so only its trailing edge moves.
            var startingPos = 0f;
            if (block != null)
            {
                if (orientation == Orientation.Vertical)
                {
                    startingPos = storedBounds.Top;
                }
                else
                {
                    startingPos = storedBounds.Left;
                }
            }

            var newBounds = GetBlockRegionBounds(item, block, startingPos);

				// updateStoredBounds forces a fresh distribution of a multi-item block even though
				// its positions are already stored.
				LayThisOut(newBounds, item, block, true);

            var newBlockBounds = LayoutExtensions.GetAlignmentBounds(block, holder);

            // Update offset to get new item in correct position.
            var offset = 0f;
            if (orientation == Orientation.Vertical)
            {
                // The growth is the change of the trailing edge: a block stored with Bottom 200
                // that now ends at 230 gives an offset of 30.
                offset = newBlockBounds.Bottom - storedBounds.Bottom;
            }
            else
            {
                offset = newBlockBounds.Right - storedBounds.Right;
            }

            if(offset != 0)
            {
                // For the last known block nothing follows, so only the tracker's known content
                // end moves; otherwise later blocks and live items are shifted.
                if (startIndex + indexIncrement >= ItemCount && startIndex <= boundsTracker.LastKnownIndex ) // Last block.
                {
                    boundsTracker.KnownContentMaxEdge += offset;
                }
                else
                {
                    OffsetItems(startIndex + indexIncrement, offset);
                }
            }
        }

        /// <summary>
        /// Debug overlay: dims the holder, draws the inner bounds green, the outer bounds red and
        /// the known content bounds white, marks the holder origin and Position, draws a scroll
        /// bar, and keeps a quarter-size tracker view in a child sprite found or created by name.
        /// </summary>
        private void DrawBounds()
        {
            holder.Alpha = 0.25f;
            
            Graphics.Clear();
            Graphics.LineStyle(Color32.Green, 0.5f);
            Graphics.DrawRect(GetInnerBounds());
            Graphics.LineStyle(Color32.Red, 0.5f);
            Graphics.DrawRect(GetOuterBounds());
            Graphics.LineStyle(Color32.White, 3);
            Graphics.DrawRect(GlobalToLocal(holder.LocalToGlobal(boundsTracker.KnownContentBounds)));
            Graphics.LineStyle(Color32.White, 1);
            Graphics.DrawCircle(holder.X, holder.Y, 4);
            Graphics.LineStyle(Color32.Yellow, 1);
            if (orientation == Orientation.Vertical)
            {
                Graphics.DrawCircle(holder.X, Position, 8);
            }
            else
            {
                Graphics.DrawCircle(Position, holder.Y, 8);
            }

            Graphics.DrawRect(LocalViewport.Right - 10 , LocalViewport.Top, 10, LocalViewport.Height);
            Graphics.BeginFill(Color32.White);
            var viewPosText = LocalViewport.Height * ViewRatio;
            // The thumb is viewport height times ViewRatio, and its top travels the remaining
            // height by PositionRatio: a 400 px viewport with ViewRatio 0.25 gives a 100 px thumb,
            // whose top sits 150 px down at ratio 0.5.
            Graphics.DrawRect(LocalViewport.Right - 10, LocalViewport.Top + (LocalViewport.Height - viewPosText) * PositionRatio, 10, viewPosText);
            Graphics.EndFill();

            var miniDisplay = GetChildByName("debugBoundsMiniDisplay") as Sprite;
            if (miniDisplay == null)
            {
                miniDisplay = new Sprite();
                miniDisplay.MouseChildren = miniDisplay.MouseEnabled = false;
                miniDisplay.Name = "debugBoundsMiniDisplay";
                miniDisplay.ScaleX = miniDisplay.ScaleY = 0.25f;
                AddChild(miniDisplay);
            }
            boundsTracker.Draw(miniDisplay.Graphics);
        }

        #endregion
        #region Internal Functions
        #region Input

        /// <summary>
        /// Moves the four persistent handlers from the old detector to the new one and retargets
        /// both. End is not attached here; OnStartThrow attaches it only for the length of a throw.
        /// </summary>
        private void SetInput(GestureDetector value)
		{
			if (input == value)
				return;

			if (input != null)
			{
				input.Target = null;
				
				input.Begin -= OnStartDrag;
				input.Update -= OnMove;
				input.Throw -= OnStartThrow;
				input.End -= OnInputEnd;
                input.Swipe -= OnSwipe;
		   }

		   input = value;
		   
		   if (input != null)
		   {
				input.Target = this;

				input.Begin += OnStartDrag;
				input.Update += OnMove;
                input.Throw += OnStartThrow;
                input.Swipe += OnSwipe;
			}
		}

		#endregion
        
		private void OnCountSet(object sender, EventArgs e)
		{
            boundsTracker.BlocksCount = ItemCount;
		}

        #region Events

        /// <summary>
        /// A new touch interrupts any tween: if content was scrolling, ScrollEnd and MoveEnd close
        /// that motion before MoveBegin and DragBegin open the new one at the touch position. With
        /// dragging off, only OnInputEnd is detached.
        /// </summary>
        private void OnStartDrag(object sender, TransformInputEventArgs e)
        {
            input.End -= OnInputEnd;

                if (!allowDrag) return;
            if (IsScrolling)
            {
                DispatchScrollEnd(e.LocalPos.X, e.LocalPos.Y);
                DispatchMoveEnd(e.LocalPos.X, e.LocalPos.Y);
            }

            scrollTween?.Kill();

            DispatchMoveBegin(e.LocalPos.X, e.LocalPos.Y);
            DispatchDragBegin(e.LocalPos.X, e.LocalPos.Y);
        }

        /// <summary>
        /// Handles a release with velocity: ends the drag, predicts where inertia would carry the
        /// content, then either snaps to a block, tweens with ThrowEase, or lets the detector keep
        /// going.
        /// </summary>
        private void OnStartThrow(object sender, TransformInputEventArgs e)
        {
            input.StopTouchEventsPropagation = false;

                if (!AllowDrag) return;

            DispatchDragEnd(e.LocalPos.X, e.LocalPos.Y);

            // Removing before adding leaves exactly one subscription however many throws occur.
            input.End -= OnInputEnd;
            input.End += OnInputEnd;

            float seconds;
            var start = input.GetTranslationPosition(this);
            var predictedEnd = input.GetPredictedEndPosition(this, out seconds);

            if(seconds == 0) // Not enough data for prediction, do nothing.
            {
                DispatchMoveEnd(e.LocalPos.X, e.LocalPos.Y);
                return;
            }

            var position = Position;
            // Make a preliminar calculation to determine the index where scroll would end.
            var displacement = orientation == Orientation.Vertical ? predictedEnd.Y - start.Y : predictedEnd.X - start.X;
            
            position += displacement;
            
            var positionedAtIndex = 0;
            // The block whose midpoint that position has passed becomes the snap target (see
            // GetIndexAtPosition).
            positionedAtIndex = GetIndexAtPosition( position  );

            // With Snap, the detector's inertia is stopped and a tween lands on the block position
            // over the predicted time.
            if (Snap)
            {
                input.Stop();

                float overshoot;
                var newPosition = GetPositionAtIndex(positionedAtIndex, out overshoot);
                // Here the prediction time in seconds is converted to the milliseconds that
                // ScrollTo takes.
                ScrollTo(newPosition, seconds * 1000, ThrowEase);
            }
            else if (ThrowEase != null)
            {
                // Without Snap, a ThrowEase turns the inertia into a tween to the predicted
                // position over the predicted time.
                input.Stop();
                ScrollTo(position, seconds * 1000, ThrowEase);
            }
            else
            {
                // Otherwise the detector keeps sending Update events, which OnMove applies; until
                // OnInputEnd this counts as scrolling.
                DispatchScrollBegin();
                isFollowingThrownTouch = true;
            }
        }

        /// <summary>
        /// Runs when the thrown touch stops; unless a tween already owns the motion,
        /// SnapBackToEdges pulls stretched content back, aligns to a block with Snap, or closes the
        /// events.
        /// </summary>
        private void OnInputEnd(object sender = null, TransformInputEventArgs e = null)
        {
            input.StopTouchEventsPropagation = false;
            input.End -= OnInputEnd;
            if( !(scrollTween?.IsRunning() ?? false) )
                SnapBackToEdges();
            // Cleared only after SnapBackToEdges, so that call still sees the throw as scrolling
            // and dispatches ScrollEnd.
            isFollowingThrownTouch = false;
        }

        /// <summary>
        /// A swipe toward the start (up or left) shows the next block and one the other way shows
        /// the previous; swipes across the main axis do nothing.
        /// </summary>
        private void OnSwipe(object sender, GestureEventArgs e)
        {
            if (!AllowSwipe) return;

            if(orientation == Orientation.Vertical)
            {
                if(e.Direction == GestureEventArgs.SwipeDirection.Up)
                {
                    Next();
                }
                else if (e.Direction == GestureEventArgs.SwipeDirection.Down)
                {
                    Previous();
                }
            }
            else // Horizontal
            {
                if(e.Direction == GestureEventArgs.SwipeDirection.Left)
                {
                    Next();
                }
                else if (e.Direction == GestureEventArgs.SwipeDirection.Right)
                {
                    Previous();
                }
            }
        }

        /// <summary>
        /// Applies the detector's per-update delta on the main axis through MoveBy; once the touch
        /// has moved at least the tap displacement limit on either axis, propagation is stopped so
        /// the touch stops reaching other handlers.
        /// </summary>
        private void OnMove(object sender, TransformInputEventArgs e)
        {
            if (!allowDrag) return;

            var detector = sender as GestureDetector;

            if (System.Math.Abs(detector.Dx) >= detector.GestureConfiguration.Tap.DisplacementMax ||
                System.Math.Abs(detector.Dy) >= detector.GestureConfiguration.Tap.DisplacementMax)
            {
                if (!detector.StopTouchEventsPropagation)
                {
                    detector.StopTouchEventsPropagation = true;
                }
            }

            if (orientation == Orientation.Vertical)
            {
                MoveBy(detector.Dy);
                return;
            }
            
            MoveBy(detector.Dx);
        }

        #endregion

        /// <summary>
        /// The central move step: clamps the offset to the view plus stretch, shifts the holder,
        /// recycles items on both ends, refreshes dataIndex, and raises ItemDistance, OutOfBounds,
        /// Move and change notifications. With onlyEvaluateSizes it shifts and recycles without any
        /// notification.
        /// </summary>
        private void MoveBy(float offset, bool onlyEvaluateSizes = false)
        {
            var lastDataIndex = dataIndex;

			// Handle max offset
            if (System.Math.Abs(offset) > boundsTracker.ViewSize)
            {
                while (System.Math.Abs(offset) > boundsTracker.ViewSize)
                {
                    var newMove = boundsTracker.ViewSize;
                    if (offset < 0) newMove *= -1;

                    MoveBy(newMove, true);

                    offset -= newMove;
                }
            }

			var lastX = holder.X;
		    var lastY = holder.Y;
            var outOfBoundsOffset = 0f;

            if (offset != 0)
            {
                var shiftOffset = new Vector2( orientation == Orientation.Horizontal ? offset : 0, orientation == Orientation.Vertical ? offset : 0 );
                var contentBounds = boundsTracker.OffsettedContentBounds;
                // KeepInScrollingArea shrinks the shift so the content stays within the view
                // widened by stretchBorders.
                shiftOffset = contentBounds.KeepInScrollingArea(boundsTracker.ViewBounds, shiftOffset,
                    stretchBorders);
                offset = orientation == Orientation.Horizontal ? shiftOffset.X : shiftOffset.Y;

                // The out-of-bounds amount is only measured when it is used: to stop an active
                // scroll or to notify OutOfBounds.
                if(IsScrolling || OutOfBounds != null)
                {
                    var movementsBeyondEdgeLimits = contentBounds.GoingOutOfBounds(boundsTracker.ViewBounds, shiftOffset);

                    outOfBoundsOffset = orientation == Orientation.Horizontal ? movementsBeyondEdgeLimits.X : movementsBeyondEdgeLimits.Y;
                }

            }

            // An active scroll reaching an edge stops there: a negative amount sets the holder to
            // PositionAtEnd and a positive one to PositionAtBeginning if it has not yet passed it,
            // then SnapBackToEdges settles; dataIndex and later notifications are skipped.
            if( IsScrolling && outOfBoundsOffset != 0 )
            {
                if( (outOfBoundsOffset < 0) && (HolderPosition > boundsTracker.PositionAtEnd))
                {
                    HolderPosition = boundsTracker.PositionAtEnd;
                }
                else if ((outOfBoundsOffset > 0) && (HolderPosition < boundsTracker.PositionAtBeginning))
                {
                    HolderPosition = boundsTracker.PositionAtBeginning;
                }

                SnapBackToEdges();
                return;
            }
            else
            {
            HolderPosition += offset;

				// A negative offset moves toward the end, so the trailing side is filled before
				// the leading side is trimmed; a positive offset does the reverse.
				if (offset < 0) // Moving towards end.
				{
					AddToEnd();
					TrimFromBeginning();
				}
				else if (offset > 0) // Moving towards beginning.
				{
					AddToBeginning();
					TrimFromEnd();
				}

                if (!onlyEvaluateSizes)
                {
                    if (offset != 0 && ItemDistance != null)
				    DistanceCallback( offset );

                    if( outOfBoundsOffset != 0)
                    OutOfBounds?.Invoke( this, outOfBoundsOffset );
                }
            }
                // Refreshed even during silent steps, so the final step's TriggerChange compares
                // the index from before the whole move with the index after it.
                dataIndex = GetDataIndex();
            if (!onlyEvaluateSizes)
            {
				if (Move != null || MoveOffset != null)
				{
					// Move fires only when the holder actually moved, so a fully clamped offset
					// raises no Move event.
					if ((holder.X - lastX) != 0 || (holder.Y - lastY) != 0)
					{
						DispatchMove(Single.NaN, Single.NaN, holder.X - lastX, holder.Y - lastY );
					}
                }

                TriggerChange(lastDataIndex, dataIndex, false);

                if (DebugMode) DrawBounds();
            }

        }

        /// <summary>
        /// Shifts every block from fromIndex onward by offset, both in the tracker and in the
        /// stored positions of live items, so a size change or spacing fix pushes the rest of the
        /// list along; then trims pushed-out items or fills newly exposed space.
        /// </summary>
        private void OffsetItems(int fromIndex, float offset)
        {
            boundsTracker.OffsetBlocks(fromIndex, offset);

            var count = itemsPositions.Count();
            for(var i = fromIndex - firstItemIndex; i < count; i++)
            {
                var position = itemsPositions[i];
                if (orientation == Orientation.Vertical)
                {
                    position.Y += offset;
                }
                else
                {
                    position.X += offset;
                }
                itemsPositions[i] = position;

                // Currently this isn't a problem since we don't do this for items with DistanceCallback.
                if (ItemDistance == null)
                {
                    // The stored layout matrix is restored before the new translation is applied,
                    // and the result becomes the new stored matrix.
                    var item = items[i];
                    item.Matrix = itemsMatrices[i];
                    item.Translation = position;
                    itemsMatrices[i] = item.Matrix;
                }
            }

            if (offset > 0)
                TrimFromEnd();
            else if (offset < 0)
                AddToEnd();

            DistanceCallback();
        }
        
        #region Position and Scroll related functions

        /// <summary>
        /// Turns a block index into a Position value: the tracker's block offset plus the content
        /// and view min edges, clamped to the range widened by BoundsStretch. overshoot gives how
        /// far the unclamped value lay outside, so callers can aim past the edge.
        /// </summary>
        private float GetPositionAtIndex(int index, out float overshoot)
        {
                index = GetValidFirstBlockItemIndex(index);

			overshoot = 0;

            float localPosition = boundsTracker.GetPositionAtBlockIndex(index) +
                boundsTracker.ContentMinEdge + boundsTracker.ViewMinEdge;
            var actualPosition = localPosition;
            // With PositionAtBeginning 0, ContentMinEdge 0 and stretch 20 the limit is 20; an
            // actual value of 50 is clamped to 20 with overshoot 30.
            if (localPosition > boundsTracker.PositionAtBeginning + boundsTracker.ContentMinEdge + BoundsStretch)
            {
                localPosition = boundsTracker.PositionAtBeginning + boundsTracker.ContentMinEdge + BoundsStretch;
                overshoot = GetOvershootValue(actualPosition);
            }
            else if (localPosition < boundsTracker.PositionAtEnd + boundsTracker.ContentMinEdge - BoundsStretch)
            {
                localPosition = boundsTracker.PositionAtEnd + boundsTracker.ContentMinEdge - BoundsStretch;
                overshoot = GetOvershootValue(actualPosition);
			}

            return localPosition;
        }

        /// <summary>
        /// Inverse of GetPositionAtIndex: finds the block at the position, then steps one block
        /// forward when the position has scrolled past that block's midpoint, so throws settle on
        /// the nearer block. The result can pass the last item; GetPositionAtIndex clamps it.
        /// </summary>
        private int GetIndexAtPosition(float position)
        {
            float adjustedPosition = position - boundsTracker.ContentMinEdge - boundsTracker.ViewMinEdge;
            var index = boundsTracker.GetBlockIndexAtPosition(adjustedPosition);

            var itemBounds = boundsTracker.GetBlockBounds(index);
            if( itemBounds.IsValid )
            {
                var direction = 0f;
                if (orientation == Orientation.Vertical)
                {
                    direction = adjustedPosition * -1 - (itemBounds.Top + itemBounds.Height * .5f);// Top position is negative. Invert to get the absolute position.
                }
                else
                {
                    direction = adjustedPosition * -1 - (itemBounds.Left + itemBounds.Width * .5f);
                }

                // A block with Top 300 and Height 100 has its midpoint at 350; adjustedPosition
                // -370 gives 370 - 350 = 20, so the next block is chosen.
                if(direction > 0)
                {
                    index += indexIncrement;
                }   
            }

            return index;
        }

		/// <summary>
		/// Signed distance beyond the stretched range: positive past the beginning limit, negative
		/// past the end limit, 0 inside. An end limit of -600 and a position of -650 give -50.
		/// </summary>
		private float GetOvershootValue(float position)
		{
			var overshoot = 0f;

			var clampedPos = 0f;
			if (position > boundsTracker.PositionAtBeginning + boundsTracker.ContentMinEdge + BoundsStretch)
			{
				clampedPos = boundsTracker.PositionAtBeginning + boundsTracker.ContentMinEdge + BoundsStretch;
				overshoot = position - clampedPos;
			}
			else if (position < boundsTracker.PositionAtEnd + boundsTracker.ContentMinEdge - BoundsStretch)
			{
				clampedPos = boundsTracker.PositionAtEnd + boundsTracker.ContentMinEdge - BoundsStretch;
				overshoot = position - clampedPos;
			}

			return overshoot;
		}

        /// <summary>
        /// Starts a tween toward position, opening ScrollBegin if nothing is scrolling yet; it
        /// never dispatches MoveBegin. A tween's completion, or a move too short to tween, ends in
        /// SnapBackToEdges.
        /// </summary>
        private void ScrollTo(float position, float durationMsec = Single.NaN, Tween.EaseDelegate ease = null)
        {
			if(!IsScrolling)
				DispatchScrollBegin();

            if (float.IsNaN( durationMsec ))
                durationMsec = AutoScrollDuration;

            scrollTween?.Kill();

            var outOfBoundsOffset = GetOvershootValue(position);
            //Ignore not necessary scroll.
            if (position + outOfBoundsOffset - Position == 0 || position == Position)
            {
                // Ending events are still sent, so the ScrollBegin dispatched above is matched
                // even when nothing moves.
                DispatchScrollEnd();
                DispatchMoveEnd();

                return;
            }

            // Compensate onbounds duration for slower scrolling when moving out of bounds.
            if(outOfBoundsOffset > 0) // Moving towards beginning.
            {
                // Both branches scale by the same ratio: a target 300 px away with 100 px of
                // overshoot gives 300 / 400, so the duration becomes three quarters.
                durationMsec *= (position - Position) / (position + outOfBoundsOffset - Position );
            }
            else if(outOfBoundsOffset < 0) // Moving towards end.
            {
                durationMsec *= (position - Position) / (position + outOfBoundsOffset - Position);
            }

            // Avoid tiny movements
            if(durationMsec < 33 ) // 33 is about twice 60fps, and this is supposed to be called as a relative small animation...
            {
                // Short moves go through Position, and so through MoveBy's clamping and recycling,
                // and are settled at once with no tween.
                Position = position;
                SnapBackToEdges();
            }
            else
            {
                // On completion SnapBackToEdges pulls overshot content back into range or closes
                // the scroll events.
                scrollTween = Tween.To(this, durationMsec, new TweenProperties()
                {
                    Ease = ease ?? ScrollEase,
                    ToValues = new float[] { position },
                    OnComplete = SnapBackToEdges,
                });
            }
        }

        /// <summary>
        /// Settles the content after motion. At or beyond either end it stops all motion, then
        /// jumps to the edge when within 1 px or tweens there; inside the range, Snap scrolls to
        /// the nearest block, and otherwise the scroll and move events are closed.
        /// </summary>
        private void SnapBackToEdges(object obj = null)
        {
            bool scrollingBeforeMove = IsMoving;
            bool scrollingBeforeSnap = IsScrolling;
            
            // Both flags are also true for positions beyond the edge, not only on it.
            bool atBeginning = HolderPosition >= boundsTracker.PositionAtBeginning;
            bool atEnd = HolderPosition <= boundsTracker.PositionAtEnd;

            if (atBeginning || atEnd)
            {
                // ending is true within 1 px past the beginning edge and beginning within 1 px
                // past the end edge; either means the content is close enough to jump instead of
                // tween.
                var ending = (atBeginning && ((HolderPosition - boundsTracker.PositionAtBeginning) <= 1));
                var beginning = (atEnd && (boundsTracker.PositionAtEnd - HolderPosition) <= 1);

                scrollTween?.Kill();
                isFollowingThrownTouch = false;

                input.End -= OnInputEnd;
                input.Stop();

                // Adds ContentMinEdge so the holder edge becomes a Position value, matching the
                // Position getter.
                var edgePos = atBeginning ? boundsTracker.PositionAtBeginning + boundsTracker.ContentMinEdge : boundsTracker.PositionAtEnd + boundsTracker.ContentMinEdge;

                //Ignore not necessary scroll. With epsilon for floating point calculations.
                if (ending || beginning)
                {
                    Position = edgePos;
                    // Because we've made some snap to some internal point, some scroll may have ended.
                    if (scrollingBeforeMove)
                    {
                        if(scrollingBeforeSnap)
                            DispatchScrollEnd();
                        DispatchMoveEnd();
                    }
                }
                else
                {
                    // Farther away, a tween over AutoScrollDuration brings the content back and
                    // OnSnapBackComplete closes the events.
                    scrollTween = Tween.To(this, AutoScrollDuration, new TweenProperties() 
                    {
                        Ease = ScrollEase,
                        ToValues = new float[] { edgePos },
                        OnComplete = OnSnapBackComplete,
                    });
                }
            }
            else if (Snap)
            {
                // Inside the range with Snap, realigns to the nearest block through the index
                // ScrollTo; when already aligned, that call finds nothing to do and ends the
                // events itself.
                ScrollTo(GetDataIndex());
            }
            else
            {
                if (IsMoving)
                {
                    if(IsScrolling)
                        DispatchScrollEnd();
                    DispatchMoveEnd();
                }
            }
        }

        /// <summary>
        /// Closes whatever motion is still open once the snap-back tween has finished.
        /// </summary>
        private void OnSnapBackComplete(object obj)
        {
            if (IsMoving)
            {
                if (IsScrolling)
                    DispatchScrollEnd();
                DispatchMoveEnd();
            }
        }

        #endregion
        #region Data index calculations
        private int GetValidFirstBlockItemIndex(int index)
        {
            if (index >= ItemCount)
                index = ItemCount - 1;

            index = index - (index % indexIncrement);

            return index;
        }

        #endregion
        #region Get block bounds and objects

        /// <summary>
        /// Collects the live items of the block containing index; members outside the live window
        /// are dropped, so a partly shown block yields a shorter array. The last block can be short
        /// too: with 10 items, 3 per block and index 9, only 1 item.
        /// </summary>
        private DisplayObject[] GetBlockAt(int index)
        {
            index = GetValidFirstBlockItemIndex(index);

			var blockItemCount = System.Math.Min(indexIncrement, itemCount - index);
		    DisplayObject[] block = null;
            var notAllItems = false;
			if (blockItemCount > 0)
			{
                block = new DisplayObject[blockItemCount];
				for (int i = 0, count = blockItemCount; i < count; i++)
				{
                    if(GetItemByDataIndex(index + i) != null)
                    {
                        block[i] = GetItemByDataIndex(index + i);
                    }
                    else
                    {
                        notAllItems = true;
				    }
                }
            }

            if(notAllItems)
            {
                return block.Where(o => o != null).ToArray();
            }

			return block;
        }

        /// <summary>
        /// Union of the tracker's stored bounds for every item of the block; it returns Invalid as
        /// soon as any member has not been measured, which callers treat as needing a full
        /// relayout.
        /// </summary>
        private Rectangle GetBlockStoredBounds(int index)
        {
            index = GetValidFirstBlockItemIndex(index);

            var blockItemCount = System.Math.Min(indexIncrement, itemCount - index);
            Rectangle unionBounds = Rectangle.Invalid;
            if (blockItemCount > 0)
            {
                for (int i = 0, count = blockItemCount; i < count; i++)
                {
                    var item = boundsTracker.GetBlockBounds(index + i);
                    if(item == Rectangle.Invalid)// Item has not been registered yet.
                    {
                        return Rectangle.Invalid;
                    }

                    unionBounds.Left = System.Math.Min(item.Left, unionBounds.Left);
                    unionBounds.Top = System.Math.Min(item.Top, unionBounds.Top);
                    unionBounds.Right = System.Math.Max(item.Right, unionBounds.Right);
                    unionBounds.Bottom = System.Math.Max(item.Bottom, unionBounds.Bottom);
                }
            }

            return unionBounds;
        }

        #endregion

        /// <summary>
        /// Each item's stored translation is restored before its handler runs, so effects from the
        /// previous call do not build up.
        /// </summary>
        private void DistanceCallback(float offset = 0)
        {
            if (ItemDistance == null)
                return;

            for (int i = 0, count = items.Count; i < count; i++)
            {
                items[i].Translation = itemsPositions[i];
                float pixelsValue;
                ItemDistance?.Invoke(items[i], GetItemDistance(items[i], out pixelsValue), pixelsValue, offset);
            }
        }

        /// <summary>
        /// Measures how far an item sits outside the inner bounds on the main axis. Past the max
        /// edge: inner Right 400, outer Right 600 and item Left 450 give 50 / 200 = 0.25 and 50 px.
        /// Before the min edge: inner Left 0, outer Left -200 and item Right -50 give -0.25. Items
        /// touching the inner bounds give 0.
        /// </summary>
        private float GetItemDistance(DisplayObject displayObject, out float pixelsValue)
        {
            var bounds = GetItemBoundsInList(displayObject);
            pixelsValue = 0;
            if (orientation == Orientation.Horizontal)
            {
                if (bounds.Right < InnerBounds.Left)
                {
                    pixelsValue = InnerBounds.Left - bounds.Right;
                    return -(1 + (bounds.Right - OuterBounds.Left) / (OuterBounds.Left - InnerBounds.Left));
                }
                else if (bounds.Left > InnerBounds.Right)
                {
                    pixelsValue = bounds.Left - InnerBounds.Right;
                    return (bounds.Left - InnerBounds.Right) / (OuterBounds.Right - InnerBounds.Right);
                }
            }
            else if (orientation == Orientation.Vertical)
            {
                if (bounds.Bottom < InnerBounds.Top)
                {
                    pixelsValue = InnerBounds.Top - bounds.Bottom;
                    return -(1 + (bounds.Bottom - OuterBounds.Top) / (OuterBounds.Top - InnerBounds.Top));
                }
                else if (bounds.Top > InnerBounds.Bottom)
                {
                    pixelsValue = bounds.Top - InnerBounds.Bottom;
                    return (bounds.Top - InnerBounds.Bottom) / (OuterBounds.Bottom - InnerBounds.Bottom);
                }
            }
            return 0;
        }

        #endregion
		#region ItemManagement

		/// <summary>
		/// Adds the item at the front or back of the live list, records its current translation and
		/// matrix alongside, and inserts it into the holder in the same order, keeping the lists
		/// and holder children aligned.
		/// </summary>
		private void AddItem(DisplayObject item, bool toBeginning = false)
		{
			if (toBeginning)
			{
				items.Insert(0, item);
				    itemsPositions.Insert(0, item.Translation);
                    itemsMatrices.Insert(0, item.Matrix);
				holder.AddChildAt(item, 0);
			}
			else
			{
				items.Add(item);
				    itemsPositions.Add(item.Translation);
                    itemsMatrices.Add(item.Matrix);
				holder.AddChild(item);
				}
			}

		/// <summary>
		/// Restores the item's stored layout matrix before passing it to the base class, then drops
		/// its entries from all three lists. If only the item is given its index is looked up, and
		/// if only the index is given the item is.
		/// </summary>
		internal override void RemoveItem(DisplayObject item, int itemIndex = -1)
		{

			if (itemIndex == -1)
			{
				itemIndex = GetItemIndex(item);
			}
			else if(item == null)
			{
				item = GetItemByDataIndex(itemIndex);
			}

			var index = items.IndexOf(item);
			item.Matrix = itemsMatrices[index];
			items.Remove(item);
			base.RemoveItem(item, itemIndex);
			itemsPositions.RemoveAt(index);
			itemsMatrices.RemoveAt(index);

		}


        /// <summary>
        /// Builds a block's layout slot: the inner bounds in holder space on the secondary axis,
        /// and on the main axis a span of the block's measured size that starts at startingPos, or
        /// ends there when toBeginning (vertical slots end at startingPos + 1).
        /// </summary>
        private Rectangle GetBlockRegionBounds(DisplayObject obj = null, DisplayObject[] objs = null, float startingPos = 0, bool toBeginning = false )
        {
            var bounds = GetInnerBounds( holder );

            if (orientation == Orientation.Vertical)
            {
                if (toBeginning)
                {
                    bounds.Bottom = startingPos + 1;
                    if (objs != null)
                    {
                        bounds.Top = bounds.Bottom - LayoutExtensions.GetAlignmentBounds(objs, null).Height;
                    }
                    else
                    {
                        bounds.Top = bounds.Bottom - LayoutExtensions.GetAlignmentBounds(obj).Height;
                    }
                    
                }
                else
                {
                    bounds.Top = startingPos;
                    if (objs != null)
                    {
                        bounds.Height = LayoutExtensions.GetAlignmentBounds(objs, null).Height;
                    }
                    else
                    {
                        bounds.Height = LayoutExtensions.GetAlignmentBounds(obj).Height;
                    }
                }
            }
            else // Horizontal
            {
                if (toBeginning)
                {
                    bounds.Right = startingPos;
                    if (objs != null)
                    {
                        bounds.Left = bounds.Right - LayoutExtensions.GetAlignmentBounds(objs, null).Width;
                    }
                    else
                    {
                        bounds.Left = bounds.Right - LayoutExtensions.GetAlignmentBounds(obj).Width;
                    }
                }
                else
                {
                    bounds.Left = startingPos;
                    if (objs != null)
                    {
                        bounds.Width = LayoutExtensions.GetAlignmentBounds(objs, null).Width;
                    }
                    else
                    {
                        bounds.Width = LayoutExtensions.GetAlignmentBounds(obj).Width;
                    }
                }
            }

            return bounds;
        }

        /// <summary>
        /// Fills one side of the live window block by block while CanAdd finds the out bounds
        /// uncovered. Each block is created, registered, bound with SetItem, laid out past the
        /// current content edge plus spacing, and measured. Returns the index just past the last
        /// added item in the travel direction, or firstItemIndex when re-entered.
        /// </summary>
        private int Add(bool toBeginning = false)
        {
            if (isAlteringList) return firstItemIndex; // Do not enter this function recursively

            isAlteringList = true;

            DisplayObject itemAdded = null;

            // Candidate start: one block before the window when prepending, or the first index
            // after it when appending.
            int actualIndex = toBeginning ? firstItemIndex - indexIncrement : firstItemIndex + items.Count;
            var firstIndex = actualIndex;
            var lastIndex = actualIndex;
            bool matricesReset = false;
        
            while (CanAdd(toBeginning, actualIndex))
            {
                // Stored matrices are restored once, before the first new block, so the content
                // edges used for placement ignore changes applied to items elsewhere.
                if (!matricesReset)
                {
                    ResetMatrices();
                    matricesReset = true;
                }
                // Prepending creates items from the index just before the window backwards,
                // filling firstItemIndex - 1 down to firstItemIndex - indexIncrement.
                if (toBeginning) actualIndex = firstItemIndex - 1;
                var position = toBeginning ? GetVisibleContentMinEdge(holder) : GetVisibleContentMaxEdge(holder);
                var adder = toBeginning ? -1 * blocksSpacing : blocksSpacing;
                // Spacing separates the new block from existing content, except when appending
                // index 0, which has nothing before it.
                if (actualIndex > 0 || toBeginning) position += adder;

                DisplayObject[] insertedItems = null;
					// An appended final block takes only the items left: 10 items, 3 per block,
					// starting at 9 gives 1.
					int positionsToIncrement = toBeginning ? indexIncrement : System.Math.Min(indexIncrement, itemCount - actualIndex);
                // Single-item blocks are laid out as one object and larger blocks as an array.
                if (positionsToIncrement > 1)
                {
                    insertedItems = new DisplayObject[positionsToIncrement];
                }
                var incrementerAdder = toBeginning ? -1 : 1;

                firstIndex = actualIndex;
                while (toBeginning && (actualIndex > (firstIndex - positionsToIncrement)) ||
                    !toBeginning && (actualIndex < (firstIndex + positionsToIncrement)))
                {
                    itemAdded = AddDisplayItem(actualIndex);
                    itemAdded.X = itemAdded.Y = 0;
                    if (toBeginning) firstItemIndex--;
                    AddItem(itemAdded, toBeginning);
                    SetItem(itemAdded, actualIndex);
                    if (insertedItems != null)
                    {
                        if (toBeginning)
                        {
                            // Prepended items arrive back to front, so they fill the array from
                            // its last slot: with 3 per block and firstIndex 8, index 8 goes to
                            // slot 2, 7 to slot 1 and 6 to slot 0.
                            insertedItems[positionsToIncrement - (firstIndex - actualIndex) - 1] = itemAdded;
                        }
                        else
                        {
                            insertedItems[actualIndex - firstIndex] = itemAdded;
                        }
                    }
                    actualIndex += incrementerAdder;
                }
                lastIndex = actualIndex;

                Rectangle bounds;
					if (insertedItems != null)
					{
						bounds = GetBlockRegionBounds(null, insertedItems, position, toBeginning);

						LayThisOut(bounds, null, insertedItems);
					}
					else
					{
						bounds =  GetBlockRegionBounds(itemAdded, null, position, toBeginning);

						LayThisOut(bounds, itemAdded);
					}

                    if (DebugMode) holder.Graphics.Clear();

                    // The next candidate is recomputed from the window as it is after this block.
                    actualIndex = toBeginning ? firstItemIndex - positionsToIncrement : firstItemIndex + items.Count;

                if (DebugMode) DrawBounds();
                if (DebugMode) holder.Graphics.Clear();
                if (DebugMode) holder.Graphics.LineStyle(Color32.Yellow, .25f);
                if (DebugMode) holder.Graphics.DrawRect(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
            }

            isAlteringList = false;

            return lastIndex;
        }

        private int AddToBeginning() 
        {
            return Add(true);
        }

        private int AddToEnd() 
        {
            return Add();
        }

        /// <summary>
        /// More can be added while the index is in range and the live content's edge on that side
        /// has not yet reached the out-bounds edge.
        /// </summary>
        private bool CanAdd(bool toBeginning, int index)
        {
            if (toBeginning)
            {
                return index >= 0 && GetVisibleContentMinEdge() > boundsTracker.OutMinEdge;
            }

            return index < itemCount && GetVisibleContentMaxEdge() < boundsTracker.OutMaxEdge;
        }

        private bool CanAddToBeginning(int index)
        {
            return CanAdd(true, index);
        }

        private bool CanAddToEnd(int index)
        {
            return CanAdd(false, index);
        }

        /// <summary>
        /// Removes whole blocks from the front while the first live item lies completely outside
        /// the outer bounds; i is reset to 0 each pass, so the loop always inspects the new first
        /// item and stops at one that still fits or when the list is empty.
        /// </summary>
        private void TrimFromBeginning()
        {
            for (int i = 0; i < items.Count; i = 0) // We always take the first item.
			{
                if (boundsTracker.BlockFits(GetItemBoundsInList(items[i]), GetOuterBounds())) break;

                if (DebugMode) holder.Graphics.Clear();
                
                int positionsToRemove = 0;
                var itemsToRemove = System.Math.Min(indexIncrement, items.Count);
					for (int counter = positionsToRemove; counter < itemsToRemove && counter < items.Count; counter++)
					{
                    // Advanced before removal, so the removed item's data index is firstItemIndex
                    // - 1, passed explicitly.
                    firstItemIndex++;
                    RemoveItem(items[0], firstItemIndex - 1);
                }
            }
        }

        /// <summary>
        /// Removes blocks from the back while the last live item lies outside the outer bounds,
        /// each time enough items to end the window on a block boundary.
        /// </summary>
        private void TrimFromEnd()
        {
            if (items.Count > 0)
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    if (boundsTracker.BlockFits(GetItemBoundsInList(items[i]), GetOuterBounds())) break;

                    if (DebugMode) holder.Graphics.Clear();

                    // A window ending before index 10 with 3 per block removes 10 % 3 = 1 item,
                    // the partial last block; a window ending on a boundary removes a full block.
                    int positionsToRemove = (firstItemIndex + items.Count) % indexIncrement;
                    if (positionsToRemove == 0)
                        positionsToRemove = indexIncrement;

					for (int counter = 0; counter < positionsToRemove; counter++)
					{
                        if (items.Count > 0)
                            RemoveItem(items[items.Count - 1]);
                    }

                    // Restarts from the new last item once the loop's decrement runs.
                    i = items.Count;
                }
            }
        }

        /// <summary>
        /// Removes each holder child through RemoveItem, last to first, so the child indices still
        /// to visit stay valid.
        /// </summary>
        private void ClearItems()
        {
            for (int i = holder.NumChildren - 1; i >= 0; i--)
            {
                RemoveItem(holder.GetChildAt(i));
            }
        }

        /// <summary>
        /// Places a newly added or resized block. Blocks the tracker has already placed reuse their
        /// stored translation, so content coming back into view lands where it was; others are
        /// distributed and anchored in bounds. Every item's transform is then stored, and a block
        /// placed for the first time is checked against the previous block's gap.
        /// </summary>
        private void LayThisOut(Rectangle bounds, DisplayObject obj = null, DisplayObject[] objs = null, bool updateStoredBounds = false)
        {
            if (layout == null) return;

            var boundsAccepted = true;

            #region Top-Bottom layout function choice
            if (objs != null)
            {
                // We are changing horizontal anchor if the orientation is vertical, and viceversa. 
                // Otherwise, items positioned with anchor vertical top could run out of column space if the vertical layout has positive spacing, for instance.
                foreach (var item in objs)
                { 
                    var itemIndex = GetItemIndex(item);
                    if (boundsTracker.HasBlockPosition(itemIndex))
                    {
                        item.Translation = boundsTracker.GetBlockPosition(itemIndex);
                    }
                    else
                    {
                        boundsAccepted = false;
                        break;
                    }
                }
                if (!boundsAccepted || updateStoredBounds)
                {
                    // Distribute spreads the items along the secondary axis using that axis's
                    // anchor, then PositionRelativeTo aligns the block along the main axis within
                    // bounds.
                    objs.Distribute(bounds, (orientation == Orientation.Horizontal) ? layout.VAnchor : VerticalAnchor.None, layout.VSpacing, false, (orientation == Orientation.Vertical) ? layout.HAnchor : HorizontalAnchor.None, layout.HSpacing, false);
                    objs.PositionRelativeTo(bounds, (orientation == Orientation.Vertical) ? layout.VAnchor : VerticalAnchor.None, 0, true, (orientation == Orientation.Horizontal) ? layout.HAnchor : HorizontalAnchor.None, 0, true);
                }

                foreach (var item in objs)
				{
                        StoreItemTransform(item);
                    }

                if (!boundsAccepted)
                    {
                    var itemIndex = GetItemIndex(objs[0]);
                    // The real gap to the previous block is measured; with blocksSpacing 10, a
                    // previous Bottom of 200 and a new Top of 205, later blocks shift by 5 and the
                    // holder moves back 5. itemIndex >= indexIncrement ensures a previous block
                    // exists.
                    if (boundsAccepted != boundsTracker.HasBlockPosition(itemIndex) && itemIndex >= indexIncrement)
                    {
                        // First block after rebirthing from the dead.
                        // The last stored block bounds may be different from the actually definitive one we've calculated.
                        var tmpOffset = 0f;

                        if (orientation == Orientation.Vertical)
                        {
                            tmpOffset = GetBlockStoredBounds(itemIndex).Top - GetBlockStoredBounds(itemIndex - indexIncrement).Bottom;
                        }
                        else
                        {
                            tmpOffset = GetBlockStoredBounds(itemIndex).Left - GetBlockStoredBounds(itemIndex - indexIncrement).Right;
                        }
                        if (tmpOffset != blocksSpacing)
                        {
                    OffsetItems(itemIndex, blocksSpacing - tmpOffset);
                            HolderPosition -= blocksSpacing - tmpOffset;
                        }
                    }
				}
            }
            else if (obj != null)
            {
                var itemIndex = GetItemIndex(obj);

                boundsAccepted = boundsTracker.HasBlockPosition(itemIndex);
                if (boundsAccepted)
                {
                    obj.Translation = boundsTracker.GetBlockPosition(itemIndex);
                }
                else
                {
                 // An unplaced single item is anchored inside its slot by both layout anchors; the
                 // gap check below works like the block case, comparing with the item just before
                 // it.
                 obj.PositionRelativeTo(bounds, layout.VAnchor, 0, true, layout.HAnchor, 0, true);
                }
                StoreItemTransform(obj);
                if (boundsAccepted != boundsTracker.HasBlockPosition(itemIndex) && itemIndex > 0)
                {
                    var tmpOffset = 0f;

                    if (orientation == Orientation.Vertical)
                    {
                        tmpOffset = boundsTracker.GetBlockBounds(itemIndex).Top - boundsTracker.GetBlockBounds(itemIndex - 1).Bottom;
                }
                else
                {
                        tmpOffset = boundsTracker.GetBlockBounds(itemIndex).Left - boundsTracker.GetBlockBounds(itemIndex - 1).Right;
                    }

                    if( tmpOffset != blocksSpacing )
                    {
                        OffsetItems(itemIndex, blocksSpacing - tmpOffset);
                        HolderPosition -= blocksSpacing - tmpOffset;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Saves the item's translation and matrix as its layout state in the parallel lists and
        /// records its holder-space bounds and translation in the tracker under its data index,
        /// which LayThisOut later reuses.
        /// </summary>
        private void StoreItemTransform(DisplayObject item)
        {
            var itemBitIndex = items.IndexOf(item);

            // This could be a phisical overwritting or a position update.
            // If this is a position update, we need to keep actualized the item's *future* position.
            // The way to know the future position of an item is to store it at the moment of its creation.
            
            itemsPositions[itemBitIndex] = item.Translation;
            itemsMatrices[itemBitIndex] = item.Matrix;

            var itemIndex = GetItemIndex(item);
            boundsTracker.AddBlockBounds(LayoutExtensions.GetAlignmentBounds(item, holder), itemIndex);
            boundsTracker.AddBlockPosition(item.Translation, itemIndex);
        }

        /// <summary>
        /// Puts every live item back to its stored layout matrix.
        /// </summary>
        private void ResetMatrices()
        {
            foreach (var item in items)
            {
                item.Matrix = itemsMatrices[items.IndexOf(item)];
            }
        }

        /// <summary>
        /// Bounds in this control's space: the tracker's holder-space bounds shifted by the holder
        /// offset, or measured directly when the item has no stored bounds yet.
        /// </summary>
        private Rectangle GetItemBoundsInList(DisplayObject item)
        {
            var bounds = boundsTracker.GetBlockBounds(GetItemIndex(item));

            if (bounds == Rectangle.Invalid)
            {
                return LayoutExtensions.GetAlignmentBounds(item, this);
            }

            if (orientation == Orientation.Vertical)
            {
                bounds.Y += HolderPosition;
            }
            else
            {
                bounds.X += HolderPosition;
            }

            return bounds;
        }

        /// <summary>
        /// Falls back from the inner bounds to the outer bounds, AnchorBounds, the local viewport
        /// and finally a 600 by 600 box, and stores the first result as InnerBounds, which also
        /// updates the tracker. Any scope other than this converts through global space.
        /// </summary>
        private Rectangle GetInnerBounds(DisplayObject scope = null)
        {
            var bounds = innerBounds.IsValid ? innerBounds
                : OuterBounds.IsValid ? OuterBounds
                : AnchorBounds.IsValid ? AnchorBounds
                : LocalViewport.IsValid ? LocalViewport
                : new Rectangle(0, 0, 600, 600);

            if (!InnerBounds.IsValid)
            {
                InnerBounds = bounds;
            }

            if (scope == null || scope == this)
            {
                return bounds;
            }

            return scope.GlobalToLocal(LocalToGlobal(bounds));
        }

        /// <summary>
        /// Mirror of GetInnerBounds with the outer bounds preferred; the first result is stored as
        /// OuterBounds and so also reaches the tracker.
        /// </summary>
        private Rectangle GetOuterBounds(DisplayObject scope = null)
        {
            var bounds = OuterBounds.IsValid ? OuterBounds
                : innerBounds.IsValid ? innerBounds
                : AnchorBounds.IsValid ? AnchorBounds
                : LocalViewport.IsValid ? LocalViewport
                : new Rectangle(0, 0, 600, 600);

            if (!OuterBounds.IsValid)
            {
                OuterBounds = bounds;
            }

            if (scope == null || scope == this)
            {
                return bounds;
            }

            return scope.GlobalToLocal(LocalToGlobal(bounds));
        }

		/// <summary>
		/// Leading edge of the combined bounds of the holder's children in scope, or the inner
		/// bounds' leading edge when there are none; it also records the content's secondary-axis
		/// extent in the tracker.
		/// </summary>
		private float GetVisibleContentMinEdge(DisplayObject scope = null)
		{
			if (scope == null)
				scope = this;

            var bounds = LayoutExtensions.GetAlignmentBounds(holder.Children, scope);
            var containsBounds = bounds.IsValid && holder.NumChildren > 0;

            if (containsBounds)
            {
                if (orientation == Orientation.Vertical)
                {
                    boundsTracker.ContentSecondaryAxisMinEdge = bounds.Left;
                    boundsTracker.ContentSecondaryAxisMaxEdge = bounds.Right;
                }
                else
                {
                    boundsTracker.ContentSecondaryAxisMinEdge = bounds.Top;
                    boundsTracker.ContentSecondaryAxisMaxEdge = bounds.Bottom;
                }
            }

            if (orientation == Orientation.Vertical)
            {
                if (!containsBounds) return GetInnerBounds(scope).Y;
                return bounds.Top;
            }
            else
            {
                if (!containsBounds) return GetInnerBounds(scope).X;
                return bounds.Left;
            }

		}

		/// <summary>
		/// Trailing edge counterpart of GetVisibleContentMinEdge, with the same secondary-axis
		/// recording.
		/// </summary>
		private float GetVisibleContentMaxEdge(DisplayObject scope = null)
		{
			if (scope == null)
				scope = this;

            var bounds = LayoutExtensions.GetAlignmentBounds(holder.Children, scope);
            var containsBounds = bounds.IsValid && holder.NumChildren > 0;

            if (containsBounds)
            {
                if (orientation == Orientation.Vertical)
                {
                    boundsTracker.ContentSecondaryAxisMinEdge = bounds.Left;
                    boundsTracker.ContentSecondaryAxisMaxEdge = bounds.Right;
                }
                else
                {
                    boundsTracker.ContentSecondaryAxisMinEdge = bounds.Top;
                    boundsTracker.ContentSecondaryAxisMaxEdge = bounds.Bottom;
                }
            }

            if (orientation == Orientation.Vertical)
            {
                if (!containsBounds) return GetInnerBounds(scope).Y;
                return bounds.Bottom;
            }
            else
            {
                if (!containsBounds) return GetInnerBounds(scope).X;
                return bounds.Right;
            }
		}

        /// <summary>
        /// Inverse of the Position getter that writes the holder directly, without clamping,
        /// recycling or events.
        /// </summary>
        private void SetPosition(float position)
        {
            HolderPosition = position - boundsTracker.ContentMinEdge;
        }

        #endregion
        #region Event dispatch

        /// <summary>
        /// NaN touch coordinates fall back to the detector's current translation position.
        /// </summary>
        private MoveEventArgs GetMoveEventArgs(float touchPosX = Single.NaN, float touchPosY = Single.NaN, float offsetX = 0, float offsetY = 0)
        {
            var args = new MoveEventArgs(GetTouchPosition(touchPosX, touchPosY));

            args.ContentPosition = new Vector2(holder.Translation);
            args.Offset = new Vector2(offsetX, offsetY);

            return args;
        }

        private Vector2 GetTouchPosition(float touchPosX = Single.NaN, float touchPosY = Single.NaN)
        {
            if (Single.IsNaN(touchPosX) || Single.IsNaN(touchPosY))
            {
                return input.GetTranslationPosition();
            }
            return new Vector2(touchPosX, touchPosY);
        }

        private void DispatchDragBegin(float touchPosX = Single.NaN, float touchPosY = Single.NaN)
        {
            DragBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchDragEnd(float touchPosX = Single.NaN, float touchPosY = Single.NaN)
        {
            DragEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchScrollBegin(float touchPosX = Single.NaN, float touchPosY = Single.NaN)
        {
            ScrollBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchScrollEnd(float touchPosX = Single.NaN, float touchPosY = Single.NaN)
        {
            ScrollEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchMoveBegin(float touchPosX = Single.NaN, float touchPosY = Single.NaN)
        {
            MoveBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchMoveEnd(float touchPosX = Single.NaN, float touchPosY = Single.NaN)
        {
            MoveEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        /// <summary>
        /// MoveOffset receives the raw holder delta before Move receives it in the event args.
        /// </summary>
        private void DispatchMove(float touchPosX = Single.NaN, float touchPosY = Single.NaN, float offsetX = 0, float offsetY = 0)
        {
            MoveOffset?.Invoke(this, offsetX, offsetY);
            Move?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY, offsetX, offsetY));
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Picks the live item whose leading edge is nearest the inner bounds' leading edge and
        /// returns its block start: with firstItemIndex 6, 3 per block and the nearest item at list
        /// position 2, 8 rounds down to 6. With no live items IndexOf(null) is -1, so the result is
        /// based on firstItemIndex - 1.
        /// </summary>
        private int GetDataIndex()
        {
            DisplayObject closestItem = null;
            var closestDisplacement = float.MaxValue;
            foreach (var item in items)
            {
                var bounds = GetItemBoundsInList(item);

                var displacement = 0f;
                if (orientation == Orientation.Vertical)
                {
                    displacement = System.Math.Abs(bounds.Top - InnerBounds.Top);
                }
                else
                {
                    displacement = System.Math.Abs(bounds.Left - InnerBounds.Left);
                }

                if (displacement < closestDisplacement)
                {
                    closestItem = item;
                    closestDisplacement = displacement;
                }
            }

            var returnIndex = firstItemIndex + items.IndexOf(closestItem);
            return returnIndex - (returnIndex%indexIncrement);
        }

        #endregion
    }
}
