using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ImageStoreNET.Controls
{
    /// <summary>
    /// Localizes the text rendered by the label by using the Translate() function found on every page.
    /// </summary>
    public class TranslateLabel : Label
    {
        private string _translatePath;
        private string _defaultValue;

        [Category("Data")]
        public string TranslatePath
        {
            get { return _translatePath; }
            set { _translatePath = value; }
        }

        [Category("Data")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Text is overwritten on every render, so a Text set in markup or code is never shown.
            // The page must derive from BaseForm or the cast throws. A null DefaultValue falls
            // back to TranslatePath.
            Text = ((BaseForm)this.Page).Translate(TranslatePath, DefaultValue ?? TranslatePath);
            base.Render(writer);
        }
    }
}
