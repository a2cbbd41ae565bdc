/*
 * Web control that, when rendered, writes its Text after passing it through
 * TranslateClass.Translate.
 */
using System.Web.UI;

namespace ImageStoreNET.Classes.Web.UI
{
	public class Translate : Control
	{
		string text = "";
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
		public Translate()
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write(TranslateClass.Translate(text));
		}
	}
}
