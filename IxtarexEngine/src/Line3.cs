namespace Ixtarex.Engine
{
	/// <summary>
	/// A line through two points, as a pick ray from Start to End.
	/// </summary>
	public struct Line3
	{
		public Vector3 Start;

		public Vector3 End;

		public Line3(Vector3 start, Vector3 end)
		{
			Start = start;
			End = end;
		}
	}
}
