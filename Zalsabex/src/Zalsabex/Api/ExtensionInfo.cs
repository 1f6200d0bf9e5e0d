/*
 * Holds the registration details sent with the core's register request. Validate throws a
 * FormatException naming the first required field that is null. It accepts Website only if it is
 * null or System.Uri can parse it as an absolute URI.
 */
using System;

namespace Zalsabex.Api
{
	public sealed class ExtensionInfo
	{
		public string ExtensionId { get; set; }
		public string DisplayName { get; set; }
		public string DisplayVersion { get; set; }
		public string Publisher { get; set; }
		public string Email { get; set; }

		public string Website { get; set; }

		public bool IsDev { get; set; }

		public void Validate()
		{
			if (ExtensionId == null)
				throw new FormatException("ExtensionInfo is missing ExtensionId");
			if (DisplayName == null)
				throw new FormatException("ExtensionInfo is missing DisplayName");
			if (DisplayVersion == null)
				throw new FormatException("ExtensionInfo is missing DisplayVersion");
			if (Publisher == null)
				throw new FormatException("ExtensionInfo is missing Publisher");
			if (Email == null)
				throw new FormatException("ExtensionInfo is missing Email");

			// The Uri constructor throws UriFormatException, a FormatException, for a relative or
			// malformed string such as "example".
			if (Website != null)
				new Uri(Website); // make sure its at least a URL that looks right
		}
	}
}
