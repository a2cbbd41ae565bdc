using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace Se.AlteTec
{
	/// <summary>
	/// A URL whose query parameters can be read, set, removed and merged before it is written back,
	/// e.g. new UriUtil("ShowImages.aspx?albumId=1")["albumId"] = "2".
	/// </summary>
	public class UriUtil
	{
		VirtualUrl _virtualUrl;
		NameValueCollection _parameters = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
		string _anchor = "";

		/// <summary>
		/// Parses the url; parameter names and values are URL decoded.
		/// </summary>
		public UriUtil(string url)
		{
			if (url == null)
				url = "";
			int index = url.IndexOf('#');
			if (index > -1)
			{
				_anchor = url.Substring(index);
				url = url.Substring(0, index);
			}
			index = url.IndexOf('?');
			_virtualUrl = new VirtualUrl(index < 0 ? url : url.Substring(0, index));
			if (index < 0)
				return;
			foreach (string pair in url.Substring(index + 1).Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int valueIndex = pair.IndexOf('=');
				string name = HttpUtility.UrlDecode(valueIndex < 0 ? pair : pair.Substring(0, valueIndex));
				_parameters.Add(name, HttpUtility.UrlDecode(valueIndex < 0 ? "" : pair.Substring(valueIndex + 1)));
			}
		}

		public VirtualUrl VirtualUrl
		{
			get { return _virtualUrl; }
		}

		/// <summary>
		/// Gets a parameter (null if it is not there) or sets it; setting null removes it.
		/// </summary>
		public string this[string name]
		{
			get { return _parameters[name]; }
			set
			{
				if (value == null)
					_parameters.Remove(name);
				else
					_parameters[name] = value;
			}
		}

		/// <summary>
		/// Copies the parameters of uri into this url; a parameter that is already here is replaced only if overwrite is set.
		/// </summary>
		public void MergeParameters(UriUtil uri, bool overwrite)
		{
			foreach (string name in uri._parameters.AllKeys)
			{
				if (overwrite || _parameters[name] == null)
					this[name] = uri[name];
			}
		}

		/// <summary>
		/// The url with its parameters URL encoded.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(_virtualUrl.Path);
			char separator = '?';
			foreach (string name in _parameters.AllKeys)
			{
				foreach (string value in _parameters.GetValues(name))
				{
					sb.Append(separator).Append(HttpUtility.UrlEncode(name)).Append('=').Append(HttpUtility.UrlEncode(value));
					separator = '&';
				}
			}
			return sb.Append(_anchor).ToString();
		}

		/// <summary>
		/// The path with a "/" at its end.
		/// </summary>
		public static string EnsureSlashAtEnd(string path)
		{
			if (path == null)
				return "/";
			return path.EndsWith("/") ? path : path + "/";
		}
	}
}
