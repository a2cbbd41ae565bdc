using System.Web;
using System.Web.UI;

namespace ImageStoreNET.Classes.Web.UI
{
	/// <summary>
	/// The control should be used whenever the strings must be translated.
	/// </summary>
	public class Translate : Control
	{
		private string text = "";

		#region Properties
		/// <summary>
		/// The text to translate
		/// </summary>
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Renders the translated text
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Text is translated only at render time, so any value set before rendering is the one
			// used.
			writer.Write(TranslateClass.Translate(this.text));
		}
		#endregion
	}
}
