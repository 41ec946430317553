namespace Ixtarex.Util
{
	public static class HashSum
	{
		/// <summary>
		/// The hash sum of the value (see HashSumExtension.GetHashSum); null for null.
		/// </summary>
		public static uint? FromObject(object value)
		{
			return value == null ? (uint?)null : value.GetHashSum();
		}

		/// <summary>
		/// The hash sum of the values in order (see HashSumExtension.GetHashSum).
		/// </summary>
		public static uint FromObjects(object[] values)
		{
			uint sum = 17;
			foreach (object value in values)
			{
				sum = sum * 31 + value.GetHashSum();
			}
			return sum;
		}
	}
}
