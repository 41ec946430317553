/*
 * A mutable float rectangle stored as an origin plus a size, with edge and corner views (Right,
 * Bottom, Top, Left, Min, Max) computed from those four fields. Setting Right, Bottom or Max
 * changes only the size, while setting Top or Left moves that edge and keeps the opposite edge in
 * place. Expand grows the rectangle to enclose points or another rectangle, and the comparison
 * operators test edge-wise containment. The static constructor registers RectangleTypeConverter at
 * runtime through TypeDescriptor.
 */
using System;
using System.ComponentModel;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public struct Rectangle
	{
		/// <summary>
		/// IsValid is false here because the size is negative. Right works out to about -1.7e38, so
		/// the first Expand(x, y) yields a zero-size rectangle at that point.
		/// </summary>
		public static readonly Rectangle Invalid = new Rectangle(1.7014117e+38f, 1.7014117e+38f, float.MinValue, float.MinValue);

		private float x;

		private float y;

		private float width;

		private float height;

		[Browsable(false)]
		public float X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		[Browsable(false)]
		public float Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public float Right
		{
			get
			{
				return x + width;
			}
			set
			{
				width = value - x;
			}
		}

		[Browsable(false)]
		[TemplateIgnore(true)]
		public float Bottom
		{
			get
			{
				return y + height;
			}
			set
			{
				height = value - y;
			}
		}

		[Browsable(false)]
		public float Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		[Browsable(false)]
		public float Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		[Browsable(false)]
		[TemplateIgnore(true)]
		public float Top
		{
			get
			{
				return Y;
			}
			set
			{
				// Bottom must be read before Y changes. With y=10 and height=20 (bottom 30),
				// setting Top=5 gives y=5 and height=25.
				float bottom = Bottom;
				Y = value;
				Bottom = bottom;
			}
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public float Left
		{
			get
			{
				return X;
			}
			set
			{
				// Same as Top: Right is read first so the right edge stays put and only the width
				// changes.
				float right = Right;
				X = value;
				Right = right;
			}
		}

		[TemplateIgnore(true)]
		public Vector2 Size
		{
			get
			{
				return new Vector2(width, height);
			}
			set
			{
				width = value.X;
				height = value.Y;
			}
		}

		[TemplateIgnore(true)]
		public Vector2 Min
		{
			get
			{
				return new Vector2(x, y);
			}
			set
			{
				x = value.X;
				y = value.Y;
			}
		}

		[TemplateIgnore(true)]
		public Vector2 Max
		{
			get
			{
				return new Vector2(Right, Bottom);
			}
			set
			{
				// The origin is untouched, so Max can be set below Min, which leaves a negative
				// width or height.
				Right = value.X;
				Bottom = value.Y;
			}
		}

		[TemplateIgnore(true)]
		public Vector2 Center => new Vector2(x + width / 2f, y + height / 2f);

		[TemplateIgnore(true)]
		[Browsable(false)]
		public bool IsValid => width > 0f && height > 0f;

		static Rectangle()
		{
			TypeDescriptor.AddAttributes(typeof(Rectangle), new TypeConverterAttribute(typeof(RectangleTypeConverter)));
		}

		public Rectangle(float x = 0f, float y = 0f, float width = 0f, float height = 0f)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public bool ContainsPoint(Vector2 pt)
		{
			// Edges are inclusive, so a point exactly on Right or Bottom is contained.
			return !(pt.X < x || pt.X > Right || pt.Y < y || pt.Y > Bottom);
		}

		public bool Intersects(Rectangle rect)
		{
			// Rectangles that only share an edge still count as intersecting.
			return !(Right < rect.Left || Left > rect.Right || Top > rect.Bottom || Bottom < rect.Top);
		}

		public void Expand(float x, float y)
		{
			float left = System.Math.Min(X, x);
			float top = System.Math.Min(Y, y);
			float right = System.Math.Max(Right, x);
			float bottom = System.Math.Max(Bottom, y);
			this.x = left;
			this.y = top;
			// When the point is already inside, left and top equal X and Y, so the size is
			// unchanged.
			width = right - left;
			height = bottom - top;
		}

		public void Expand(Rectangle rect)
		{
			Expand(rect.X, rect.Y);
			Expand(rect.Right, rect.Bottom);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Rectangle))
			{
				return false;
			}
			return this == (Rectangle)obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static bool operator ==(Rectangle r1, Rectangle r2)
		{
			// Exact float comparison of all four edges, with no tolerance.
			return r1.Left == r2.Left && r1.Right == r2.Right && r1.Top == r2.Top && r1.Bottom == r2.Bottom;
		}

		public static bool operator !=(Rectangle r1, Rectangle r2)
		{
			return !(r1 == r2);
		}

		public static bool operator >(Rectangle r1, Rectangle r2)
		{
			// Strict containment: r1 must extend past r2 on every side.
			return r1.Left < r2.Left && r1.Right > r2.Right && r1.Top < r2.Top && r1.Bottom > r2.Bottom;
		}

		public static bool operator >=(Rectangle r1, Rectangle r2)
		{
			return r1.Left <= r2.Left && r1.Right >= r2.Right && r1.Top <= r2.Top && r1.Bottom >= r2.Bottom;
		}

		public static bool operator <(Rectangle r1, Rectangle r2)
		{
			// The negation of >=, so this is true whenever r1 fails to enclose r2 on any side,
			// including when the two are disjoint.
			return !(r1 >= r2);
		}

		public static bool operator <=(Rectangle r1, Rectangle r2)
		{
			return !(r1 > r2);
		}
	}
}
