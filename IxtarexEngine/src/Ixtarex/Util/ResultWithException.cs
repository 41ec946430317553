using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// The outcome of an operation that reports its failure rather than throwing it: true, or
	/// false with the exception that made it fail. A bool or an exception converts to it, and it
	/// tests as true or false.
	/// </summary>
	public class ResultWithException
	{
		public bool Result { get; private set; }

		public Exception Exception { get; private set; }

		public ResultWithException(bool success, Exception exception = null)
		{
			Result = success;
			Exception = exception;
		}

		public static implicit operator ResultWithException(bool success)
		{
			return new ResultWithException(success);
		}

		public static implicit operator ResultWithException(Exception exception)
		{
			return new ResultWithException(false, exception);
		}

		public static implicit operator bool(ResultWithException result)
		{
			return result != null && result.Result;
		}

		public override string ToString()
		{
			return Result ? "Success" : $"Failed: {Exception?.Message}";
		}
	}
}
