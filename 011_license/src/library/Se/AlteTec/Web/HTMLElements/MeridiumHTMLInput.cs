/*
 * Writes an input start tag whose type attribute is the InputTypes name in lower case, text or
 * checkbox. Name and Value live in Attributes, while Checked is kept apart and written as
 * checked="checked" after the style.
 */
using System;
using System.Text;

namespace Se.AlteTec.Web.HTMLElements
{
	/// <summary>
	/// An input element written as text.
	/// </summary>
	public class MeridiumHTMLInput : HTMLElement
	{
		bool _checked = false;

		public MeridiumHTMLInput(InputTypes type) : base("input")
		{
			Attributes["type"] = type.ToString().ToLower();
		}

		public string Name
		{
			get { return Attributes["name"]; }
			set { Attributes["name"] = value; }
		}

		public string Value
		{
			get { return Attributes["value"]; }
			set { Attributes["value"] = value; }
		}

		public bool Checked
		{
			get { return _checked; }
			set { _checked = value; }
		}

		protected override void AppendExtraAttributes(StringBuilder sb)
		{
			if (_checked)
				AppendAttribute(sb, "checked", "checked");
		}
	}
}
