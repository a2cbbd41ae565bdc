using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// A text input for a date that may be empty; the date is written with FormatString and read back from the post.
	/// </summary>
	public class DatePicker : WebControl, IPostBackDataHandler
	{
		NullableDateTime _date = new NullableDateTime();
		string _name;
		string _formatString = "yyyy-MM-dd";
		bool _readOnly = false;

		public DatePicker() : base(HtmlTextWriterTag.Input)
		{}

		/// <summary>
		/// The date; setting null empties it.
		/// </summary>
		public NullableDateTime Date
		{
			get { return _date; }
			set { _date = value == null ? new NullableDateTime() : value; }
		}

		/// <summary>
		/// The name the input is posted under; UniqueID if not set.
		/// </summary>
		public string Name
		{
			get { return _name == null ? UniqueID : _name; }
			set { _name = value; }
		}

		public string FormatString
		{
			get { return _formatString; }
			set { _formatString = value; }
		}

		public bool ReadOnly
		{
			get { return _readOnly; }
			set { _readOnly = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!_readOnly)
				Page.RegisterRequiresPostBack(this);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, Name);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, _date.ToString(_formatString));
			if (_readOnly)
				writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string text = postCollection[Name];
			if (text == null || text == _date.ToString(_formatString))
				return false;
			_date = new NullableDateTime(text);
			return true;
		}

		public void RaisePostDataChangedEvent()
		{}
	}
}
