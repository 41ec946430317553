namespace Ixtarex.Engine.UI.Flash.Geom
{
	public partial struct Matrix
	{
		public partial struct Row
		{
			/// <summary>
			/// Writes through a pointer like GetIndex; the index must be 0 to 3.
			/// </summary>
			private static unsafe void SetIndex (ref Matrix.Row m, int index, float value)
			{
				fixed (Matrix.Row* p = &m) {
					((float*)p) [index] = value;
				}
			}
		}

		private static unsafe void SetIndex (ref Matrix m, int index, Matrix.Row value)
		{
			fixed (Matrix* p = &m) {
				((Matrix.Row*)p) [index] = value;
			}
		}

		/// <summary>
		/// The index counts floats, row by row: row * 4 + column.
		/// </summary>
		private static unsafe void SetIndex (ref Matrix m, int index, float value)
		{
			fixed (Matrix* p = &m) {
				((float*)p) [index] = value;
			}
		}
	}
}
