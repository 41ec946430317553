/*
 * Defines a 4x4 float matrix made of four Row structs, used for 3D scale, rotation and translation
 * and for 2D affine transforms. Rows are laid out sequentially so the unsafe GetIndex helpers can
 * reach a row or an element by offset. Points are treated as column vectors with translation in
 * the W column, and operator* on two matrices computes right·left, so in A*B the transform A acts
 * on a point first. Helpers build scale, translation and rotation matrices. ToParams splits a
 * matrix back into those three parts, and To2dArray and the float[] constructor exchange the six
 * 2D affine entries.
 */
namespace Ixtarex.Engine.UI.Flash.Geom {
    using System;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using System.ComponentModel;

	[StructLayout (LayoutKind.Sequential), TypeConverter (typeof(ExpandableObjectConverter))]
	public partial struct Matrix {
		public Row r0, r1, r2, r3;

		[StructLayout (LayoutKind.Sequential)]
		[TypeConverter (typeof(ExpandableObjectConverter))]
		[DebuggerDisplay ("\\{X={this[0]}, Y={this[1]}, Z={this[2]} W={this[3]}\\}")]
		public partial struct Row {
			public float X, Y, Z, W;
			public float this [int idx] {
				get {
					return GetIndex (this,idx);
				}
				set {
					SetIndex (ref this,idx,value);
				}
			}
			/// <summary>
			/// Reads from a copy of the row through a float pointer. The index is not
			/// range-checked, so callers must keep it within 0..3.
			/// </summary>
			private static unsafe float GetIndex (Matrix.Row m, int index)
			{
				float* s = (float*)&m;
				return s [index];
			}
			public float[] ToArray ()
			{
				return new [] { X, Y, Z, W };
			}
			public Row (float x, float y, float z, float w)
			{
				this.X = x;
				this.Y = y;
				this.Z = z;
				this.W = w;
			}
			public static Row operator * (Row self, float s)
			{
				return new Row (self.X * s, self.Y * s, self.Z * s, self.W * s);
			}

			public static Row operator * (float s, Row self)
			{
				return self * s;
			}

			public static Row operator + (Row lhs, float rhs)
			{
				return new Row (lhs.X + rhs, lhs.Y + rhs, lhs.Z + rhs, lhs.W + rhs);
			}

			public static Row operator + (Row lhs, Row rhs)
			{
				return new Row (lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z, lhs.W + rhs.W);
			}

			public static Row operator - (Row lhs, Row rhs)
			{
				return new Row (lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z, lhs.W - rhs.W);
			}

			/// <summary>
			/// This is a component-wise product, not a dot product. Inverse uses it to combine its
			/// cofactor rows.
			/// </summary>
			public static Row operator * (Row lhs, Row rhs)
			{
				return new Row (lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z, lhs.W * rhs.W);
			}

			/// <summary>
			/// Multiplies by the reciprocal, so dividing by zero gives infinities or NaN rather
			/// than throwing.
			/// </summary>
			public static Row operator / (Row lhs, float s)
			{
				return lhs * (1 / s);
			}

			public float Dot (Row other)
			{
				return X * other.X + Y * other.Y + Z * other.Z + W * other.W;
			}

			public float Length ()
			{
				return (float)System.Math.Sqrt (Dot (this));
			}
		}
		public static readonly Matrix Identity = new Matrix (
			new Row (1, 0, 0, 0),
			new Row (0, 1, 0, 0),
			new Row (0, 0, 1, 0),
			new Row (0, 0, 0, 1));

		public Matrix (ref Row p0, ref Row p1, ref Row p2, ref Row p3)
		{
			r0 = p0;
			r1 = p1;
			r2 = p2;
			r3 = p3;
		}
		public Row this[int row] {
			get {
				return GetIndex (this,row);
			}
			set {
				SetIndex (ref this,row,value);
			}
		}

		/// <summary>
		/// The getter copies the whole row and then indexes it. The setter addresses the element by
		/// its flat offset row*4 + col.
		/// </summary>
		public float this[int row, int col] {
			get {
				return GetIndex (this,row)[col];
			}
			set {
				SetIndex (ref this,row*4 + col,value);
			}
		}
		private static unsafe Matrix.Row GetIndex (Matrix m, int index)
		{
			Matrix.Row* s = (Matrix.Row*)&m;
			return s [index];
		}
		/// <summary>
		/// Starts from Identity and fills r0.X, r0.Y, r0.W, r1.X, r1.Y and r1.W in the order
		/// To2dArray writes them, so the two round-trip. data needs at least six elements, or
		/// indexing throws.
		/// </summary>
		public Matrix (float[] data)
		{
			this = Identity;
			int n = 0;
			r0.X = data [n++];
			r0.Y = data [n++];
			r0.W = data [n++];
			r1.X = data [n++];
			r1.Y = data [n++];
			r1.W = data [n++];
		}
		public Matrix (Vector3 S, Vector3 R, Vector3 T)
		{
			   // Given the product order of operator *, a point is scaled first, then rotated,
			   // then translated.
			   Matrix m =  ScaleMatrix (S) * RotationMatrix (R) * TranslationMatrix (T);
			   this.r0 = m.r0;
			   this.r1 = m.r1;
                           this.r2 = m.r2;
                           this.r3 = m.r3;
		}

		public static Matrix operator * (Matrix lhs, float s)
		{
			return new Matrix (lhs.r0 * s, lhs.r1 * s, lhs.r2 * s, lhs.r3 * s);
		}

		public static Matrix operator * (float s, Matrix lhs)
		{
			return lhs * s;
		}
		public static Matrix operator / (Matrix m, float s)
		{
			return m * (1.0f / s);
		}
		/// <summary>
		/// Element [i][j] is the sum over k of right[i][k]*left[k][j], the conventional product
		/// right·left, so lhs acts on a point first. For example,
		/// ScaleMatrix(2,1,1)*TranslationMatrix(5,0,0) maps x to 2x+5.
		/// </summary>
		public static Matrix operator * (Matrix left, Matrix right)
		{
			Matrix result = new Matrix();
			result.r0.X = right.r0.X * left.r0.X + right.r0.Y * left.r1.X + right.r0.Z * left.r2.X + right.r0.W * left.r3.X;
			result.r0.Y = right.r0.X * left.r0.Y + right.r0.Y * left.r1.Y + right.r0.Z * left.r2.Y + right.r0.W * left.r3.Y;
			result.r0.Z = right.r0.X * left.r0.Z + right.r0.Y * left.r1.Z + right.r0.Z * left.r2.Z + right.r0.W * left.r3.Z;
			result.r0.W = right.r0.X * left.r0.W + right.r0.Y * left.r1.W + right.r0.Z * left.r2.W + right.r0.W * left.r3.W;
			result.r1.X = right.r1.X * left.r0.X + right.r1.Y * left.r1.X + right.r1.Z * left.r2.X + right.r1.W * left.r3.X;
			result.r1.Y = right.r1.X * left.r0.Y + right.r1.Y * left.r1.Y + right.r1.Z * left.r2.Y + right.r1.W * left.r3.Y;
			result.r1.Z = right.r1.X * left.r0.Z + right.r1.Y * left.r1.Z + right.r1.Z * left.r2.Z + right.r1.W * left.r3.Z;
			result.r1.W = right.r1.X * left.r0.W + right.r1.Y * left.r1.W + right.r1.Z * left.r2.W + right.r1.W * left.r3.W;
			result.r2.X = right.r2.X * left.r0.X + right.r2.Y * left.r1.X + right.r2.Z * left.r2.X + right.r2.W * left.r3.X;
			result.r2.Y = right.r2.X * left.r0.Y + right.r2.Y * left.r1.Y + right.r2.Z * left.r2.Y + right.r2.W * left.r3.Y;
			result.r2.Z = right.r2.X * left.r0.Z + right.r2.Y * left.r1.Z + right.r2.Z * left.r2.Z + right.r2.W * left.r3.Z;
			result.r2.W = right.r2.X * left.r0.W + right.r2.Y * left.r1.W + right.r2.Z * left.r2.W + right.r2.W * left.r3.W;
			result.r3.X = right.r3.X * left.r0.X + right.r3.Y * left.r1.X + right.r3.Z * left.r2.X + right.r3.W * left.r3.X;
			result.r3.Y = right.r3.X * left.r0.Y + right.r3.Y * left.r1.Y + right.r3.Z * left.r2.Y + right.r3.W * left.r3.Y;
			result.r3.Z = right.r3.X * left.r0.Z + right.r3.Y * left.r1.Z + right.r3.Z * left.r2.Z + right.r3.W * left.r3.Z;
			result.r3.W = right.r3.X * left.r0.W + right.r3.Y * left.r1.W + right.r3.Z * left.r2.W + right.r3.W * left.r3.W;
			return result;
		}
		public Matrix Transposed()
		{
			Row a = new Row(this[0,0],this[1,0],this[2,0],this[3,0]);
			Row b = new Row(this[0,1],this[1,1],this[2,1],this[3,1]);
			Row c = new Row(this[0,2],this[1,2],this[2,2],this[3,2]);
			Row d = new Row(this[0,3],this[1,3],this[2,3],this[3,3]);
			return new Matrix(a,b,c,d);
		}
		/// <summary>
		/// Cofactor expansion along row 0. v0..v5 are the 2x2 minors of rows 2 and 3, and c holds
		/// the signed 3x3 cofactors of row 0's four elements.
		/// </summary>
		public float Determinant()
		{
			float v0 = this[2,2]*this[3,3] - this[3,2]*this[2,3];
			float v1 = this[2,1]*this[3,3] - this[3,1]*this[2,3];
			float v2 = this[2,1]*this[3,2] - this[3,1]*this[2,2];
			float v3 = this[2,0]*this[3,3] - this[3,0]*this[2,3];
			float v4 = this[2,0]*this[3,2] - this[3,0]*this[2,2];
			float v5 = this[2,0]*this[3,1] - this[3,0]*this[2,1];
			Row c = new Row(this[1,1]*v0 - this[1,2]*v1 + this[1,3]*v2,
			-(this[1,0]*v0 - this[1,2]*v3 + this[1,3]*v4),
			 this[1,0]*v1 - this[1,1]*v3 + this[1,3]*v5,
			-(this[1,0]*v2 - this[1,1]*v4 + this[1,2]*v5));
			return this[0,0]*c[0] + this[0,1]*c[1] + this[0,2]*c[2] + this[0,3]*c[3];
		}
		public Matrix Inverse()
		{
			return Inverse(this);
		}
		/// <summary>
		/// Builds the adjugate from the 2x2 minors Fac0..Fac17 and applies the alternating cofactor
		/// signs through SigA and SigB. The determinant is the dot of row 0 with the first column
		/// of that result, and the adjugate is scaled by its reciprocal. A singular matrix
		/// therefore yields infinite or NaN entries rather than an exception.
		/// </summary>
		private static Matrix Inverse(Matrix m)
		{
			float Fac0 = m.r2.Z * m.r3.W - m.r3.Z * m.r2.W;
			float Fac1 = m.r1.Z * m.r3.W - m.r3.Z * m.r1.W;
			float Fac2 = m.r1.Z * m.r2.W - m.r2.Z * m.r1.W;
			float Fac3 = m.r2.Y * m.r3.W - m.r3.Y * m.r2.W;
			float Fac4 = m.r1.Y * m.r3.W - m.r3.Y * m.r1.W;
			float Fac5 = m.r1.Y * m.r2.W - m.r2.Y * m.r1.W;
			float Fac6 = m.r2.Y * m.r3.Z - m.r3.Y * m.r2.Z;
			float Fac7 = m.r1.Y * m.r3.Z - m.r3.Y * m.r1.Z;
			float Fac8 = m.r1.Y * m.r2.Z - m.r2.Y * m.r1.Z;
			float Fac9 = m.r2.X * m.r3.W - m.r3.X * m.r2.W;
			float Fac10 = m.r1.X * m.r3.W - m.r3.X * m.r1.W;
			float Fac11 = m.r1.X * m.r2.W - m.r2.X * m.r1.W;
			float Fac12 = m.r2.X * m.r3.Z - m.r3.X * m.r2.Z;
			float Fac13 = m.r1.X * m.r3.Z - m.r3.X * m.r1.Z;
			float Fac14 = m.r1.X * m.r2.Z - m.r2.X * m.r1.Z;
			float Fac15 = m.r2.X * m.r3.Y - m.r3.X * m.r2.Y;
			float Fac16 = m.r1.X * m.r3.Y - m.r3.X * m.r1.Y;
			float Fac17 = m.r1.X * m.r2.Y - m.r2.X * m.r1.Y;
			Row row0 = new Row(+(Fac0), +(Fac0), +(Fac1), +(Fac2));
			Row row1 = new Row(+(Fac3), +(Fac3), +(Fac4), +(Fac5));
			Row row2 = new Row(+(Fac6), +(Fac6), +(Fac7), +(Fac8));
			Row row3 = new Row(+(Fac9), +(Fac9), +(Fac10), +(Fac11));
			Row row4 = new Row(+(Fac12), +(Fac12), +(Fac13), +(Fac14));
			Row row5 = new Row(+(Fac15), +(Fac15), +(Fac16), +(Fac17));
			Row row6 = new Row(+m.r1.X, +m.r0.X, +m.r0.X, +m.r0.X);
			Row row7 = new Row(+m.r1.Y, +m.r0.Y, +m.r0.Y, +m.r0.Y);
			Row row8 = new Row(+m.r1.Z, +m.r0.Z, +m.r0.Z, +m.r0.Z);
			Row row9 = new Row(+m.r1.W, +m.r0.W, +m.r0.W, +m.r0.W);
			Row SignA = row7 * row0 - row8 * row1 + row9 * row2; // vec4(+, -, +, -);
			Row SignB = row6 * row0 - row8 * row3 + row9 * row4; // vec4(-, +, -, +);
			Row SignC = row6 * row1 - row7 * row3 + row9 * row5; // vec4(+, -, +, -);
			Row SignD = row6 * row2 - row7 * row4 + row8 * row5; // vec4(-, +, -, +);
			Row SigA = new Row(+1, -1, +1, -1);
			Row SigB = new Row(-1, +1, -1, +1);
			Matrix Inverse = new Matrix(SignA * SigA, SignB * SigB, SignC * SigA, SignD * SigB);
			Row Row0 = new Row(Inverse.r0.X, Inverse.r1.X, Inverse.r2.X, Inverse.r3.X);
			Row Dot0 = m.r0 * Row0;
			float Dot1 = (Dot0.X + Dot0.Y)+(Dot0.Z + Dot0.W);
			float OneOverDeterminant = 1.0f / Dot1;
			return Inverse * OneOverDeterminant;
		}
		public static Matrix ScaleMatrix(Vector3 S)
		{
			Matrix R = Matrix.Identity;
			R[0, 0] = S[0];
			R[1, 1] = S[1];
			R[2, 2] = S[2];
			return R;
		}
		/// <summary>
		/// Offsets go in the W column, which the Vector2 and Vector3 operators add after the linear
		/// part.
		/// </summary>
		public static Matrix TranslationMatrix(Vector3 T)
		{
			Matrix R = Matrix.Identity;
			R[0, 3] = T[0];
			R[1, 3] = T[1];
			R[2, 3] = T[2];
			return R;
		}
		public static Matrix RotationX(float ang)
		{
			Matrix R = Matrix.Identity;
			float s = (float)System.Math.Sin(ang);
			float c = (float)System.Math.Cos(ang);
			R[1,1] = c;
			R[1,2] = -s;
			R[2,1] = s;
			R[2,2] = c;
			return R;
		}
		public static Matrix RotationY(float ang)
		{
			Matrix R = Matrix.Identity;
			float s = (float)System.Math.Sin(ang);
			float c = (float)System.Math.Cos(ang);
			R[0,0] = c;
			R[0,2] = s;
			R[2,0] = -s;
			R[2,2] = c;
			return R;
		}
		/// <summary>
		/// Angles are in radians. Under the column-vector transform, an angle of π/2 maps (1,0) to
		/// about (0,1).
		/// </summary>
		public static Matrix RotationZ(float ang)
		{
			Matrix R = Matrix.Identity;
			float s = (float)System.Math.Sin(ang);
			float c = (float)System.Math.Cos(ang);
			R[0,0] = c;
			R[0,1] = -s;
			R[1,0] = s;
			R[1,1] = c;
			return R;
		}
		/// <summary>
		/// Following the product order at operator *, RotationZ acts on a point first, then
		/// RotationY, then RotationX.
		/// </summary>
		public static Matrix RotationMatrix(Vector3 R)
		{
			return RotationZ(R[2])*RotationY(R[1])*RotationX(R[0]);
		}
		public static float Deg2Rad(float deg)
		{
			return deg / 180.0f * (float)System.Math.PI;
		}
		public static float Rad2Deg(float rad)
		{
			return rad / (float)System.Math.PI * 180.0f;
		}
		public static Vector3 Deg2Rad(Vector3 deg)
		{
			return deg / 180.0f * (float)System.Math.PI;
		}
		public static Vector3 Rad2Deg(Vector3 rad)
		{
			return rad / (float)System.Math.PI * 180.0f;
		}
		/// <summary>
		/// Each column of the upper 3x3 is built as Row0..Row2, and its length becomes the scale on
		/// that axis. All three scales take the determinant's sign, so a zero determinant makes
		/// every scale 0 and the divisions then give infinities or NaN. The normalised columns
		/// become rows 0-2 of r, which ExtractRotations reads, while the translation is copied from
		/// the W column.
		/// </summary>
		public void ToParams(out Vector3 S, out Vector3 R, out Vector3 T)
		{
			S = new Vector3();
			R = new Vector3();
			T = new Vector3();
			Matrix r;
			r = new Matrix();
			float SignX = System.Math.Sign(Determinant());
			Row Row0 = new Row(this[0, 0], this[1, 0], this[2, 0], 0);
			S[0] = SignX * Row0.Length();
			r[0] = Row0 / S[0];
			Row Row1 = new Row(this[0, 1], this[1, 1], this[2, 1], 0);
			S[1] = SignX * Row1.Length();
			r[1] = Row1 / S[1];
			Row Row2 = new Row(this[0, 2], this[1, 2], this[2, 2], 0);
			S[2] = SignX * Row2.Length();
			r[2] = Row2 / S[2];
			T[0] = this[0, 3];
			T[1] = this[1, 3];
			T[2] = this[2, 3];
			R = r.ExtractRotations();
		}
		public Vector3 GetScale()
		{
			Vector3 s,r,t;
			ToParams(out s,out r,out t);
			return s;
		}
		public Vector3 GetRotation()
		{
			Vector3 s,r,t;
			ToParams(out s,out r,out t);
			return r;
		}
		public Vector3 GetTranslation()
		{
			Vector3 s,r,t;
			ToParams(out s,out r,out t);
			return t;
		}
		/// <summary>
		/// Ignores the W column, so a TranslationMatrix leaves v unchanged.
		/// </summary>
		public Vector3 TransformNoTranslate(Vector3 v)
		{
			return new Vector3
			{
				X = this.r0.X * v.X + this.r0.Y * v.Y + this.r0.Z * v.Z,
				Y = this.r1.X * v.X + this.r1.Y * v.Y + this.r1.Z * v.Z,
				Z = this.r2.X * v.X + this.r2.Y * v.Y + this.r2.Z * v.Z,
			};
		}
		/// <summary>
		/// Row-major: element [row,col] lands at index row*4 + col, matching the flat offset used
		/// by the two-index setter.
		/// </summary>
		public float[] ToArray()
		{
			return new float[]
			{
				this.r0.X, this.r0.Y, this.r0.Z, this.r0.W,
				this.r1.X, this.r1.Y, this.r1.Z, this.r1.W,
				this.r2.X, this.r2.Y, this.r2.Z, this.r2.W,
				this.r3.X, this.r3.Y, this.r3.Z, this.r3.W
			};
		}
		/// <summary>
		/// The 2D affine part as a, b, tx, c, d, ty, taken from rows 0 and 1 at columns 0, 1 and 3.
		/// The Z column is skipped.
		/// </summary>
		public float[] To2dArray()
		{
			return new float[]
			{
				this[0, 0], this[0, 1], this[0, 3],
				this[1, 0], this[1, 1], this[1, 3],
			};
		}
		/// <summary>
		/// Reads Euler angles in radians with atan2, from row 2 and from elements [1,0] and [0,0].
		/// The Z angle is negated.
		/// </summary>
		private Vector3 ExtractRotations()
		{
			return new Vector3
			{
				[0] = (float)System.Math.Atan2(this[2, 1], this[2, 2]),
				[1] = (float)System.Math.Atan2(-this[2, 0], System.Math.Sqrt(this[2, 1] * this[2, 1] + this[2, 2] * this[2, 2])),
				[2] = -(float)System.Math.Atan2(this[1, 0], this[0, 0])
			};
		}
		/// <summary>
		/// A 2D affine transform that uses only the X, Y and W entries of rows 0 and 1, so Z
		/// entries have no effect.
		/// </summary>
		public static Vector2 operator * (Matrix m, Vector2 v)
		{
			return new Vector2
			{
				X = m.r0.X * v.X + m.r0.Y * v.Y + m.r0.W,
				Y = m.r1.X * v.X + m.r1.Y * v.Y + m.r1.W,
			};
		}

		public static Vector3 operator * (Matrix m, Vector3 v)
		{
			return new Vector3
			{
				X = m.r0.X * v.X + m.r0.Y * v.Y + m.r0.Z * v.Z + m.r0.W,
				Y = m.r1.X * v.X + m.r1.Y * v.Y + m.r1.Z * v.Z + m.r1.W,
				Z = m.r2.X * v.X + m.r2.Y * v.Y + m.r2.Z * v.Z + m.r2.W,
			};
		}
		/// <summary>
		/// Transforms all four corners and returns their axis-aligned bounds. RotationZ(π/2)
		/// applied to (0,0,2,1) moves the corners to (0,0), (0,2), (-1,0) and (-1,2), giving about
		/// (-1,0,1,2).
		/// </summary>
		public static Rectangle operator * (Matrix m, Rectangle rect)
		{
			var tl = m * new Vector2(rect.X, rect.Y);
			var tr = m * new Vector2(rect.X + rect.Width, rect.Y);
			var bl = m * new Vector2(rect.X, rect.Y + rect.Height);
			var br = m * new Vector2(rect.X + rect.Width, rect.Y + rect.Height);
		
			var newx = System.Math.Min(tl.X,System.Math.Min(tr.X,System.Math.Min(bl.X,br.X)));
			var newy = System.Math.Min(tl.Y,System.Math.Min(tr.Y,System.Math.Min(bl.Y,br.Y)));
			var newright = System.Math.Max(tl.X,System.Math.Max(tr.X,System.Math.Max(bl.X,br.X)));
			var newbottom = System.Math.Max(tl.Y,System.Math.Max(tr.Y,System.Math.Max(bl.Y,br.Y)));
			return new Rectangle(newx,newy,newright-newx,newbottom-newy);
		}

		private Matrix(Row a, Row b, Row c, Row d)
		{
			this.r0 = a;
			this.r1 = b;
			this.r2 = c;
			this.r3 = d;
		}
	}
}
