namespace Ixtarex.Engine.UI.Layout
{
	using Flash.Display;
	using Flash.Geom;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Class dedicated to handling the bounds relevant to scrollers and scrollables.
	/// </summary>
	internal class BoundsTracker
	{
		/// <summary>
		/// Bounds along the main axis are read through MainOrientation: any value other than
		/// Vertical is treated as horizontal, including None.
		/// </summary>
		private Rectangle contentBounds;
		private Rectangle viewBounds;
		private Rectangle outBounds;
		private Vector3 contentOffset;
		/// <summary>
		/// Setting BlocksCount wipes every recorded block, resets LastKnownIndex to -1 and
		/// invalidates the known content bounds, so it must be set before any AddBlockBounds call.
		/// </summary>
		private int blocksCount;

		public Rectangle KnownContentBounds
		{
			get
			{
				return knownContentBounds;
			}
			set
			{
				knownContentBounds = value;
				// Ensure content bounds reflect the correct content size.
				UpdateContentBounds();
			}
		}
		public Rectangle ContentBounds
		{
			get
			{
				return contentBounds;
			}
			set
			{
				contentBounds = value;
			}
		}
		public Rectangle OffsettedContentBounds
		{
			get
			{
				return new Rectangle(contentBounds.X + contentOffset.X, contentBounds.Y + contentOffset.Y, contentBounds.Width, contentBounds.Height);
			}
		}
		public Rectangle ViewBounds
		{
			get
			{
				return viewBounds;
			}
			set
			{
				viewBounds = value;
			}
		}
		public Rectangle OutBounds
		{
			get
			{
				return outBounds;
			}
			set
			{
				outBounds = value;
			}
		}
		public Vector3 ContentOffset
		{
			get
			{
				return contentOffset;
			}
			set
			{
				contentOffset = value;
			}
		}
		public float ContentMainAxisOffset
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? contentOffset.Y : contentOffset.X;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					contentOffset.Y = value;
				else
					contentOffset.X = value;
			}
		}
		public DisplayObject CoordinateSpace { get; set; } = null;
		public Dictionary<int, Rectangle> BlocksBounds { get; set; } = new Dictionary<int, Rectangle>();
		public Dictionary<int, Vector3> BlocksPositions { get; set; } = new Dictionary<int, Vector3>();
		/// <summary>
		/// Highest index of the unbroken run of blocks starting at 0; blocks above it are stored
		/// but ignored by GetBlockBounds and HasBlockPosition.
		/// </summary>
		public int LastKnownIndex { get; set; } = -1;
		public int BlocksCount
		{
			get
			{
				return blocksCount;
			}
			set
			{
				blocksCount = value;
				BlocksBounds.Clear();
				BlocksPositions.Clear();
				LastKnownIndex = -1;
				knownContentBounds = Rectangle.Invalid;
			}
		}
		public Orientation MainOrientation { get; set; } = Orientation.None;
		public float ContentMinEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? contentBounds.Top : contentBounds.Left;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					contentBounds.Top = value;
				else
					contentBounds.Left = value;
			}
		}
		public float ContentMaxEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? contentBounds.Bottom : contentBounds.Right;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					contentBounds.Bottom = value;
				else
					contentBounds.Right = value;
			}
		}

		public float ContentSize
		{
			get
			{
				return ContentMaxEdge - ContentMinEdge;
			}
			set
			{
				ContentMaxEdge = ContentMinEdge + value;
			}
		}

		public float KnownContentMinEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? knownContentBounds.Top : knownContentBounds.Left;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					knownContentBounds.Top = value;
				else
					knownContentBounds.Left = value;

				UpdateContentBounds();
			}
		}

		public float KnownContentMaxEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? knownContentBounds.Bottom : knownContentBounds.Right;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					knownContentBounds.Bottom = value;
				else
					knownContentBounds.Right = value;

				UpdateContentBounds();
			}
		}

		public float KnownContentSize
		{
			get
			{
				return KnownContentMaxEdge - KnownContentMinEdge;
			}
			set
			{
				KnownContentMaxEdge = KnownContentMinEdge + value;
			}
		}

		public float ContentSecondaryAxisMinEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? ContentBounds.Left : ContentBounds.Top;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					contentBounds.Left = value;
				else
					contentBounds.Top = value;
			}
		}

		public float ContentSecondaryAxisMaxEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? ContentBounds.Right : ContentBounds.Bottom;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					contentBounds.Right = value;
				else
					contentBounds.Bottom = value;
			}
		}

		public float ViewMinEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? viewBounds.Top : viewBounds.Left;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					viewBounds.Top = value;
				else
					viewBounds.Left = value;
			}
		}

		public float ViewMaxEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? viewBounds.Bottom : viewBounds.Right;
			}
			set
			{
				if (MainOrientation == Orientation.Vertical)
					viewBounds.Bottom = value;
				else
					viewBounds.Right = value;
			}
		}

		public float ViewSize
		{
			get
			{
				return ViewMaxEdge - ViewMinEdge;
			}
		}

		/// <summary>
		/// Divides by ContentSize without a guard, so it yields infinity or NaN while the content
		/// size is zero.
		/// </summary>
		public float ViewRatio
		{
			get
			{
				return ViewSize / ContentSize;
			}
		}

		public float OutMinEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? outBounds.Top : outBounds.Left;
			}
		}

		public float OutMaxEdge
		{
			get
			{
				return MainOrientation == Orientation.Vertical ? outBounds.Bottom : outBounds.Right;
			}
		}

		/// <summary>
		/// When the content fits inside the view, the end position is the same as the beginning, so
		/// there is nothing to scroll.
		/// </summary>
		public float PositionAtEnd
		{
			get
			{
				return ContentSize > ViewSize ? ViewMaxEdge - ContentMaxEdge : PositionAtBeginning;
			}
		}

		public float PositionAtBeginning
		{
			get
			{
				return ViewMinEdge - ContentMinEdge;
			}
		}

		/// <summary>
		/// Returns 1 for empty content instead of dividing by zero; TravelRange can still be zero
		/// when ContentSize equals ViewMaxEdge.
		/// </summary>
		public float PositionRatio
		{
			get
			{
				if (ContentSize == 0f)
					return 1f;

				float position = ContentMainAxisOffset + ContentSize - ViewMaxEdge;
				return 1 - (position / TravelRange);
			}
		}

		/// <summary>
		/// Measured against ViewMaxEdge rather than ViewSize, so it matches ViewSize only while the
		/// view starts at 0.
		/// </summary>
		public float TravelRange
		{
			get
			{
				return ContentSize - ViewMaxEdge;
			}
		}

		public enum Orientation
		{
			None,
			Horizontal,
			Vertical
		}

		private Rectangle knownContentBounds = Rectangle.Invalid;

		/// <summary>
		/// Reports the bounds of a block given its index in the virtualized list.
		/// Use this in order to ensure the ContentBounds reflects the actual total size of your content.
		/// UpdateContentBounds() is automatically called in this function, no need to do it manually.
		/// If you do not have access to all indices (index is -1), the best way is to provide a rough estimate.
		/// You can also set the KnownContentBounds property manually as well, this will also call UpdateContentBounds.
		/// </summary>
		public void AddBlockBounds(Rectangle bounds, int index)
		{
			// Only the next contiguous index grows the known bounds; an out-of-order block is
			// stored but does not extend them until the gap is filled.
			if (index == LastKnownIndex + 1)
			{
				// We must keep track of contiguous indexes
				LastKnownIndex = index;

				// Let's estimate the content size in term of what we know hasn't changed
				bool noChange = true;
				if (MainOrientation == Orientation.Vertical)
				{
					// Use this block's bounds to estimate the content bounds
					if (bounds.Top < KnownContentMinEdge)
					{
						KnownContentMinEdge = bounds.Top;
						noChange = false;
					}
					if (bounds.Bottom > KnownContentMaxEdge)
					{
						KnownContentMaxEdge = bounds.Bottom;
						noChange = false;
					}
				}
				else // Horizontal
				{
					// Use this block's bounds to estimate the content bounds
					if (bounds.Left < KnownContentMinEdge)
					{
						KnownContentMinEdge = bounds.Left;
						noChange = false;
					}
					if (bounds.Right > KnownContentMaxEdge)
					{
						KnownContentMaxEdge = bounds.Right;
						noChange = false;
					}
				}

				// If there has been no change in bounds, we can just update the content bounds, since the known content bounds will stay valid.
				// Otherwise setting the knownContentBounds property will also update the content bounds automatically and it would be safe to skip this call.
				// NOTE TO PROGRAMMERS: this code assumes that bounds provided have the correct size but might have an offset due to the scrolling element's current spot.
				if (noChange)
					UpdateContentBounds();
			}
			// Stored for every index, contiguous or not, overwriting any earlier bounds for that
			// index.
			BlocksBounds[index] = bounds;
		}

		/// <summary>
		/// Shifts every block from startIndex onward along the main axis, plus the known max edge;
		/// it does nothing when no contiguous block reaches startIndex.
		/// </summary>
		public void OffsetBlocks(int startIndex, float offset)
		{
			if (offset == 0 || LastKnownIndex < startIndex)
				return;

			// Loop through all blocks and make them reflect this change
			// Also store their positions3D!
			foreach(KeyValuePair<int, Rectangle> kvp in BlocksBounds.Where(kvp => kvp.Key >= startIndex).ToArray())
			{
				var block = kvp.Value;
				int index = kvp.Key;
				// Throws if a block has bounds but no recorded position, so AddBlockPosition must
				// accompany AddBlockBounds.
				Vector3 blockPosition = BlocksPositions[index];
				if (MainOrientation == Orientation.Vertical)
				{
					block.Y += offset;
					blockPosition.Y += offset;
				}
				else
				{
					block.X += offset;
					blockPosition.X += offset;
				}
				// Re-adding only updates the stored bounds here, since index is not LastKnownIndex
				// + 1; the known max edge is moved once after the loop.
				AddBlockBounds(block, index);
				AddBlockPosition(blockPosition, index);
			}

			KnownContentMaxEdge += offset;
		}

		/// <summary>
		/// Reports the bounds of a block given its index. This function only acts on blocks that have registered bounds before.
		/// Correct usage: Use this function in subclasses to check the bounds of indexes that they want to place. If the bounds are invalid, you can estimate the bounds instead.
		/// Once some of these bounds are known, use AddBlockBounds() to let the BoundsTracker know so that it sees the content as being updated.
		/// </summary>
		public Rectangle GetBlockBounds(int index)
		{
			// We return empty rectangles if the index is negative or the block isn't registered
			if (BlocksBounds.ContainsKey(index) && index <= LastKnownIndex)
				return BlocksBounds[index];

			return Rectangle.Invalid;
		}

		public void AddBlockPosition(Vector3 translation, int index)
		{
			BlocksPositions[index] = translation;
		}

		public Vector3 GetBlockPosition(int index)
		{
			if (HasBlockPosition(index))
				return BlocksPositions[index];

			return Vector3.NaN;
		}

		/// <summary>
		/// Returns true of the index has a position assigned and it is smaller than or equal to LastKnownIndex
		/// </summary>
		public bool HasBlockPosition(int index)
		{
			return BlocksPositions.ContainsKey(index) && index <= LastKnownIndex;
		}

		/// <summary>
		/// By default, the BoundsTracker estimates the position required to bring a certain index of the scrollable element to the top (or left) of view based on the number of indexes known to be existing.
		/// Once AddBlockBounds has been called for an index, the position of that block's bounds is used instead.
		/// </summary>
		public float GetPositionAtBlockIndex(int index)
		{
			Rectangle bounds = GetBlockBounds(index);
			// Begin by checking the bounds at index and work with these if they are valid
			if (!bounds.IsValid)
				return -(ViewMinEdge + index * ContentSize / blocksCount);

			// Negated because scrolling moves the content opposite to the view: bringing a block
			// at top 300 into view needs offset -300.
			return (MainOrientation == Orientation.Vertical ? bounds.Top : bounds.Left) * -1;
		}


		/// <summary>
		/// Once a position is obtained, this function gives the index of the block at this position.
		/// Correct use : If you know about the bounds of certain blocks, implement them with AddBlockBounds, so that this function
		/// can use the information to get a pretty exact index.
		/// </summary>
		public int GetBlockIndexAtPosition(float position)
		{
			int result = -1;

			// Positions are content offsets, which are negative as the content scrolls forward, so
			// the sign is flipped to look up blocks.
			position *= -1f;

			// If we find exact block bounds, use these
			IEnumerable<int> blockIndexes;
			if (MainOrientation == Orientation.Vertical)
				blockIndexes = from kvp in BlocksBounds where kvp.Value.Top <= position && kvp.Value.Bottom >= position select kvp.Key;
			else
				blockIndexes = from kvp in BlocksBounds where kvp.Value.Left <= position && kvp.Value.Right >= position select kvp.Key;

			if (blockIndexes.Count() > 0)
			{
				// Blocks sharing an edge both match; whichever the dictionary enumerates first
				// wins.
				result = blockIndexes.First();
			}
			else
			{
				// Falls back to proportional estimation: position 250 over size 1000 with 20
				// blocks gives index 5.
				result = (int) System.Math.Round(position / ContentSize * blocksCount);
			}

			return result;
		}

		public bool BlockFits(Rectangle block, Rectangle containerBounds)
		{
			if (MainOrientation == Orientation.Vertical)
				return block.Top < containerBounds.Bottom && block.Bottom > containerBounds.Top;
			if (MainOrientation == Orientation.Horizontal)
				return block.Left < containerBounds.Right && block.Right > containerBounds.Left;

			// With no main orientation, both axes must overlap.
			return block.Intersects(containerBounds);
		}

		public Rectangle GetRectangleInCoordinateSpace(Rectangle rectangle, DisplayObject from, DisplayObject to)
		{
			return to.GlobalToLocal(from.LocalToGlobal(rectangle));
		}

		public Rectangle GetRectangleInCoordinateSpace(Rectangle rectangle, DisplayObject coordSpace)
		{
			// Depends on CoordinateSpace having been set; it starts as null.
			return coordSpace.GlobalToLocal(CoordinateSpace.LocalToGlobal(rectangle));
		}

		public void Draw(Flash.Display.Graphics graphics)
		{
			graphics.Clear();

			// Draw the bounds of outBounds
			graphics.LineStyle(Color32.Red, 1f);
			graphics.DrawRect(OutBounds);

			// Draw the bounds of viewBounds
			graphics.LineStyle(Color32.Green, 1f);
			graphics.DrawRect(ViewBounds);

			// Draw the bounds of contentBounds
			Rectangle contentRect = ContentBounds;
			// The content rectangle is drawn at the offset itself, dropping its own origin, while
			// blocks below are drawn at their origin plus the offset.
			contentRect.X = ContentOffset.X;
			contentRect.Y = ContentOffset.Y;
			graphics.LineStyle(Color32.DarkGray, 1f);
			graphics.DrawRect(contentRect);

			graphics.LineStyle(Color32.White, 1f);
			foreach (KeyValuePair<int, Rectangle> kvp in BlocksBounds)
			{
				Rectangle blockRect = kvp.Value;
				blockRect.X += ContentOffset.X;
				blockRect.Y += ContentOffset.Y;
				graphics.LineStyle(BlockFits(blockRect, viewBounds) ? Color32.White : (BlockFits(blockRect, outBounds) ? Color32.Gray : Color32.DarkGray), 1f);
				graphics.DrawRect(blockRect);
			}

			// Draw a sidebar that indicates how far we are from the top/beginning of the scrollable element
			float width = MainOrientation == Orientation.Vertical ? 10f : OutBounds.Width;
			float height = MainOrientation == Orientation.Vertical ? OutBounds.Height : 10f;
			Rectangle backRect = new Rectangle(0, 0, width, height);
			Rectangle barRect = new Rectangle(0, 0, width, height);
			if (MainOrientation == Orientation.Vertical)
			{
				// Leaves a gap one bar thickness wide between the out bounds and the sidebar.
				backRect.X = OutBounds.Right + backRect.Width;

				// Sidebar height will change congruently to the view ratio (length of viewbox relative to scrollListcontainer size)
				barRect.Height = backRect.Height * ViewRatio;

				// Sidebar positionning will reflect the position ratio across the scrollings
				barRect.Y = backRect.Y + (backRect.Height - barRect.Height) * PositionRatio;
				barRect.X = backRect.X;
			}
			else
			{
				backRect.Y = OutBounds.Bottom + backRect.Height;

				// Sidebar width will change congruently to the view ratio (length of viewbox relative to scrollListcontainer size)
				barRect.Width = backRect.Width * ViewRatio;

				// Sidebar positionning will reflect the position ratio across the scrollings
				barRect.X = backRect.X + (backRect.Width - barRect.Width) * PositionRatio;
				barRect.Y = backRect.Y;
			}

			graphics.LineStyle(Color32.White, 1f);
			graphics.DrawRect(backRect);

			graphics.BeginFill(Color32.White);
			graphics.DrawRect(barRect);
			graphics.EndFill();
		}

		private void UpdateContentBounds()
		{
			// With no block count the content collapses to zero size, which PositionRatio turns
			// into a ratio of 1.
			if (BlocksCount == 0) // The BlocksCount is unknown
			{
				ContentMaxEdge = ContentMinEdge;
				return;
			}

			// Are all indexes known?
			int knownIndexesCount = LastKnownIndex + 1;
			// LastKnownIndex of -1 makes knownIndexesCount 0, so the known bounds are taken as the
			// whole estimate; KnownContentSize of invalid bounds is also not meaningful here.
			int missingIndexesCount = BlocksCount - knownIndexesCount;

			// Assume all missing indexes will have a bound size equal to the average size we know so far
			float averageBoundSize = knownIndexesCount > 0 ? KnownContentSize / knownIndexesCount : 0f;

			// Computed estimated content size
			float estimatedContentSize = KnownContentSize + missingIndexesCount * averageBoundSize;

			ContentMinEdge = KnownContentMinEdge;
			ContentMaxEdge = ContentMinEdge + estimatedContentSize;
		}
	}
}
