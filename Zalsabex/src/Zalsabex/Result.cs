/*
 * Pairs a Status with optional error text, and Result<T> adds a value that can be read only on
 * success. Success means Status equals Status.Success by string. Implicit conversions let a method
 * return a bare Status, or in Result<T> a bare value, and have it wrapped.
 */
namespace Zalsabex
{

	// Simple result type that has success/failure semantics.
	// Has an optional ErrorText, primarily for failures, but can be
	// used also for success.


	public class Result
	{
		public Status Status { get; private set; }
		public string ErrorText { get; private set; }

		public bool IsSuccess { get { return (Status == Status.Success); } }
		public bool IsFailure { get { return (Status != Status.Success); } }

		public Result(Result result)
			: this(result.Status, result.ErrorText)
		{
		}

		public Result(Status status)
			: this(status, null)
		{
		}

		public Result(Status status, string errortext)
		{
			Status = status;
			ErrorText = errortext;
		}

		public override string ToString()
		{
			if (ErrorText == null)
			{
				return string.Format("Result[Status={0}]", Status);
			}
			else
			{
				return string.Format("Result[Status={0}, ErrorText={1}]", Status, ErrorText);
			}
		}
		public static implicit operator Result(Status s)
		{
			return new Result(s);
		}
	}

	public class Result<T> : Result
	{
		private T _value;

		public Result(T val)
			: base(Status.Success, null)
		{
			_value = val;
		}
		/// <summary>
		/// Copies only Status and ErrorText; _value stays default(T), so a successful result built
		/// this way returns default(T) from Value.
		/// </summary>
		public Result(Result status)
			: base(status.Status, status.ErrorText)
		{
		}
		public Result(Status status)
			: base(status, null)
		{
		}
		public Result(Status status, string errortext)
			: base(status, errortext)
		{
		}
		public T Value
		{
			get
			{
				// Reading Value throws InvalidOperationException for any status other than
				// Success.
				if (!IsSuccess)
					throw new System.InvalidOperationException();

				return _value;
			}
		}

		public static implicit operator Result<T>(Status s)
		{
			return new Result<T>(s);
		}

		public static implicit operator Result<T>(T s)
		{
			return new Result<T>(s);
		}

	}

}
