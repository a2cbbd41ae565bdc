using System;
using System.Collections.Specialized;
using System.Web.UI.HtmlControls;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// A hidden input; the value that the browser posts back (changed by client script) replaces its value only if
	/// RememberValueBetweenPostbacks is set.
	/// </summary>
	public class HiddenField : HtmlInputHidden
	{
		bool _rememberValueBetweenPostbacks = false;

		public bool RememberValueBetweenPostbacks
		{
			get { return _rememberValueBetweenPostbacks; }
			set { _rememberValueBetweenPostbacks = value; }
		}

		protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			if (!_rememberValueBetweenPostbacks)
				return false;
			return base.LoadPostData(postDataKey, postCollection);
		}
	}
}
