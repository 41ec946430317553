namespace Ixtarex.Engine.UI.Layout
{
	using System;
	using System.ComponentModel;
	using Flash.Geom;

	/// <summary>
	/// The GridLayout class allows elements to fill into a vertical or horizontal buffer, limited by a grid of cells. Each cell size is set either in pixels, or as a ratio
	/// of the reference bounds.
	/// </summary>
	public class GridLayout : UILayout
	{
		private GridLayoutOrientation orientation;
		private float cellWidth;
		private float cellHeight;

		[Browsable(false)]
		public override float HSpacing { get { return base.HSpacing; } set { base.HSpacing = value; } }
		[Browsable(false)]
		public override float VSpacing { get { return base.VSpacing; } set { base.VSpacing = value; } }
		[Browsable(false)]
		public override bool AutoHSpacing { get { return base.AutoHSpacing; } set { base.AutoHSpacing = value; } }
		[Browsable(false)]
		public override bool AutoVSpacing { get { return base.AutoVSpacing; } set { base.AutoVSpacing = value; } }

		public GridLayoutOrientation Orientation
		{
			get
			{
				return orientation;
			}
			set
			{
				if (orientation == value)
					return;

				orientation = value;
				TryUpdateLayout();
			}
		}

		/// <summary>
		/// Width of each cell in the grid. Values above 1 are pixels; values up to 1 are a ratio of the reference bounds' width.
		/// </summary>
		public float CellWidth
		{
			get
			{
				return cellWidth;
			}
			set
			{
				if (cellWidth == value)
					return;

				cellWidth = value;
				TryUpdateLayout();
			}
		}

		/// <summary>
		/// Height of each cell in the grid. Values above 1 are pixels; values up to 1 are a ratio of the reference bounds' height.
		/// </summary>
		public float CellHeight
		{
			get
			{
				return cellHeight;
			}
			set
			{
				if (cellHeight == value)
					return;

				cellHeight = value;
				TryUpdateLayout();
			}
		}

		public GridLayout()
		{
			VAnchor = VerticalAnchor.Top;
			HAnchor = HorizontalAnchor.Left;
		}

		public override void UpdateLayout()
		{
			base.UpdateLayout();

			if (Container == null)
				return;

			var objectsToAlign = GetObjectsToAlign();


			// Retrieve reference bounds/////////////////////////////////////////
			Rectangle refBounds = GetReferenceBounds(Container);
			if (!refBounds.IsValid)
				throw new Exception("Invalid reference bounds in GridLayout, exiting UpdateLayout()");
			///////////////////////////////////////////////////////////////////////

			////////////// VARS USED IN ARRANGEMENT
			int col = 0;
			int row = 0;
			int i = 0;

			float cellW = CellWidth;
			float cellH = CellHeight;
			// A value of exactly 1 counts as a ratio, giving the full reference width rather than
			// one pixel.
			if (cellW <= 1f) cellW *= refBounds.Width;
			if (cellH <= 1f) cellH *= refBounds.Height;
			
			// A cell width of zero divides to infinity; the cast then yields an undefined count
			// before the clamp to at least 1.
			int maxCols = (int)System.Math.Floor(refBounds.Width / cellW);
			int maxRows = (int)System.Math.Floor(refBounds.Height / cellH);
			// At least one column and row, so cells larger than the bounds still get laid out and
			// the modulo never divides by zero.
			maxCols = System.Math.Max(1, maxCols);
			maxRows = System.Math.Max(1, maxRows);
			/////////////////////////////////////

			Rectangle anchorRect = new Rectangle();

			foreach(var objectToAlign in objectsToAlign)
			{
				// Determine cell position (col & row)
				if (Orientation == GridLayoutOrientation.Vertical)
				{
					row = i % maxRows;
					col = (int)System.Math.Floor((float)i / maxRows);
				}
				else
				{
					// Horizontal fills rows left to right; items beyond maxRows overflow below the
					// reference bounds.
					col = i % maxCols;
					row = (int)System.Math.Floor((float)i / maxCols);
				}

				// Determine child coordinate
				anchorRect.X = col * cellW;
				anchorRect.Y = row * cellH;

				// Determine child size
				anchorRect.Width = cellW;
				anchorRect.Height = cellH;

				// Align child in cell
				Align(objectToAlign, anchorRect, VAnchor, HAnchor);

				++i;
			}
		}

		public enum GridLayoutOrientation
		{
			Horizontal, Vertical
		}
	}
}
