using System;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// Parses HTML text into an HtmlDocument.
	/// </summary>
	public abstract class HtmlParser
	{
		public abstract HtmlDocument Parse(string html);
	}
}
