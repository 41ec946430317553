// Stand-in for Xamarin's Java.Lang.Integer, String, Float and Double: Java boxes of one value each. ToString
// gives the value as Java prints it, which is what the analytics stand-ins log.

using System.Globalization;

namespace Java.Lang
{
	public sealed class Integer : Object
	{
		private readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}

	public sealed class String : Object
	{
		private readonly string value;

		public String(string value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value;
		}
	}

	public sealed class Float : Object
	{
		private readonly float value;

		public Float(float value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}

	public sealed class Double : Object
	{
		private readonly double value;

		public Double(double value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
