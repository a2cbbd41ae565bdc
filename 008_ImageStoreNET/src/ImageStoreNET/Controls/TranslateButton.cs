/*
 * Button whose caption is set just before rendering, by translating TranslatePath through the
 * hosting page.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ImageStoreNET.Controls
{
	public class TranslateButton : Button
	{
		private string _translatePath;
		private string _defaultValue;

		[Category("Data")]
		public string TranslatePath
		{
			get
			{
				return this._translatePath;
			}
			set
			{
				this._translatePath = value;
			}
		}

		[Category("Data")]
		public string DefaultValue
		{
			get
			{
				return this._defaultValue;
			}
			set
			{
				this._defaultValue = value;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The page must derive from BaseForm or the cast throws. DefaultValue, or the path
			// itself when DefaultValue is null, is passed as the fallback. Any Text set in markup
			// is overwritten here.
			Text = ((BaseForm)Page).Translate(TranslatePath, this.DefaultValue ?? this.TranslatePath);

			base.Render(writer);
		}

	}
}
