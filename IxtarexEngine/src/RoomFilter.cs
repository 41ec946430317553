namespace Ixtarex.Engine
{
	/// <summary>
	/// A condition on a room property for the matchmaker's room search: the value and how the
	/// room's value compares with it.
	/// </summary>
	public class RoomFilter
	{
		public enum OperatorEnum
		{
			Equal,
			NotEqual,
			Greater,
			GreaterOrEqual,
			Less,
			LessOrEqual
		}

		public RoomFilter(string value, OperatorEnum op)
		{
			Value = value;
			Operator = op;
		}

		public string Value { get; private set; }

		public OperatorEnum Operator { get; private set; }

		public override string ToString()
		{
			return $"{Operator}:{Value}";
		}
	}
}
