/*
 * A string-backed status code: two Status values are equal exactly when their strings match by
 * ordinal comparison, so new Status("Success") equals Status.Success. Implicit conversions in both
 * directions, plus == and != overloads against plain strings, let reply names such as
 * "NotCompatible" be used as Status values and compared directly. The static fields list the
 * common codes, but any string is allowed.
 */
namespace Zalsabex
{
	public struct Status
	{
		/// <summary>
		/// Null for default(Status), which then equals any other default Status and hashes to 0.
		/// </summary>
		private string _str;

		public Status(string s)
		{
			_str = s;
		}

		public static implicit operator Status(string s)
		{
			return new Status(s);
		}

		public static implicit operator string(Status s)
		{
			return s._str;
		}

		public override string ToString()
		{
			return _str;
		}

		public override bool Equals(object other)
		{
			// Equals(object) only matches another Status, so Equals("Success") is false even
			// though == "Success" is true.
			if (other is Status)
				return ((Status)other)._str == _str;
			else
				return false;
		}

		public override int GetHashCode()
		{
			return _str == null ? 0 : _str.GetHashCode();
		}

		public static bool operator ==(Status a, Status b)
		{
			return a._str == b._str;
		}

		public static bool operator ==(string a, Status b)
		{
			return a == b._str;
		}

		public static bool operator ==(Status a, string b)
		{
			return a._str == b;
		}

		public static bool operator !=(Status a, Status b)
		{
			return a._str != b._str;
		}

		public static bool operator !=(string a, Status b)
		{
			return a != b._str;
		}

		public static bool operator !=(Status a, string b)
		{
			return a._str != b;
		}

		/// <summary>
		/// These are ordinary values; a Status built elsewhere from the same text compares equal to
		/// them.
		/// </summary>
		public static readonly Status Success = new Status("Success");
		public static readonly Status Duplicate = new Status("Duplicate");
		public static readonly Status NotFound = new Status("NotFound");
		public static readonly Status NotModified = new Status("NotModified");
		public static readonly Status NotImplemented = new Status("NotImplemented");
		public static readonly Status NotSupported = new Status("NotSupported");
		public static readonly Status NotLoggedIn = new Status("NotLoggedIn");
		public static readonly Status NetworkError = new Status("NetworkError");
		public static readonly Status InvalidArgument = new Status("InvalidArgument");
		public static readonly Status NetworkTimeout = new Status("NetworkTimeout");
		public static readonly Status Unauthorized = new Status("Unauthorized");
		public static readonly Status MissingMethod = new Status("MissingMethod");
		public static readonly Status NotAvailable = new Status("NotAvailable");
		public static readonly Status UnexpectedError = new Status("UnexpectedError");
		public static readonly Status Canceled = new Status("Canceled");
		public static readonly Status Pending = new Status("Pending");
		public static readonly Status InvalidProtocolVersion = new Status("InvalidProtocolVersion");
		public static readonly Status InvalidRequest = new Status("InvalidRequest");
		public static readonly Status InvalidRemoteData = new Status("InvalidRemoteData");
		public static readonly Status QuotaExceeded = new Status("QuotaExceeded");
	}
}
