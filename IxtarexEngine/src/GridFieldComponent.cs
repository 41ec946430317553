using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A field of values over the XZ plane, one per square tile of TileSize (tile (x, y) covers
	/// [x, x + 1) * TileSize by [y, y + 1) * TileSize), painted in the editor with the values of
	/// Editables, each shown by its name and color.
	/// </summary>
	public abstract class GridFieldComponent<T> : Component
	{
		public float TileSize { get; set; } = 1;

		public GridField Field { get; } = new GridField();

		/// <summary>
		/// The values that the editor paints with.
		/// </summary>
		public abstract T[] Editables { get; }

		public abstract string GetValueName(T value);

		protected abstract T GetValueFromName(string name);

		public abstract Color GetValueColor(T value);

		/// <summary>
		/// Raised when the values that the editor paints with have changed.
		/// </summary>
		public event Action<GridFieldComponent<T>> EditablesChanged;

		protected virtual void OnRefreshClasses()
		{
			EditablesChanged?.Invoke(this);
		}

		/// <summary>
		/// The tiles that hold a value, with the bounds of their indexes; a tile never set holds
		/// the default value.
		/// </summary>
		public class GridField
		{
			private readonly Dictionary<(int, int), T> tiles = new Dictionary<(int, int), T>();

			public GridBounds Bounds { get; private set; }

			public T this[int x, int y]
			{
				get { return tiles.TryGetValue((x, y), out T value) ? value : default(T); }
				set
				{
					tiles[(x, y)] = value;
					Bounds = tiles.Count == 1 ? new GridBounds(x, y, x, y) : new GridBounds(System.Math.Min(Bounds.MinX, x), System.Math.Min(Bounds.MinY, y), System.Math.Max(Bounds.MaxX, x), System.Math.Max(Bounds.MaxY, y));
				}
			}
		}

		/// <summary>
		/// The smallest and largest tile indexes set, on each axis.
		/// </summary>
		public struct GridBounds
		{
			public GridBounds(int minX, int minY, int maxX, int maxY)
			{
				MinX = minX;
				MinY = minY;
				MaxX = maxX;
				MaxY = maxY;
			}

			public int MinX { get; private set; }

			public int MinY { get; private set; }

			public int MaxX { get; private set; }

			public int MaxY { get; private set; }
		}
	}
}
