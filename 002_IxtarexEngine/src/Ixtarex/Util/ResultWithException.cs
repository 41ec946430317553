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
		public bool Success { get; private set; }

		public Exception Exception { get; private set; }

		public ResultWithException(bool success, Exception exception = null)
		{
			Success = success;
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
			return result != null && result.Success;
		}

		public override string ToString()
		{
			return Success ? "Success" : $"Failed: {Exception?.Message}";
		}
	}
}
