using System;

namespace Se.AlteTec.Web.HTMLElements
{
	/// <summary>
	/// An img element written as text.
	/// </summary>
	public class BeldaviaHTMLImage : HTMLElement
	{
		public BeldaviaHTMLImage() : base("img")
		{}

		public string Src
		{
			get { return Attributes["src"]; }
			set { Attributes["src"] = value; }
		}

		public string Alt
		{
			get { return Attributes["alt"]; }
			set { Attributes["alt"] = value; }
		}
	}
}
