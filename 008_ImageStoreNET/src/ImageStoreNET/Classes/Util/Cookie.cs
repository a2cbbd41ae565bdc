using System;
using System.Web;
using System.Collections.Specialized;

namespace ImageStoreNET.Classes.Util
{
	/// <summary>
	/// Provides functionality to create, save or get cookie data.
	/// </summary>
	public class Cookie
	{
		private string _cookieName;
		private HybridDictionary _data;

		/// <summary>
		/// Represent the contents of a cookie as name/value pair.
		/// </summary>
		public HybridDictionary CookieData
		{
			// Loads lazily. If the request has no such cookie, _data stays null and every read
			// retries GetCookie.
			get
			{
				// Check if the cookie already contain data.
				if (_data == null)
				{
					GetCookie();
				}

				return _data;
			}
			set 
			{
				_data = value;
			}
		}

		/// <summary>
		/// Captured at construction, so the instance stays tied to the request it was created in.
		/// </summary>
		private HttpContext ctx = HttpContext.Current;


		private Cookie(){}

		/// <summary>
		/// Create a instance of Cookie object.
		/// </summary>
		/// <param name="cookieName">Name of the cookie.</param>
		public Cookie(string cookieName)
		{
			_cookieName = cookieName;
		}

        public void SetValue(string Key, string Value)
        {
            if (_data == null)
            {
                _data = new HybridDictionary();
            }
            if (_data.Contains(Key))
            {
                _data[Key] = Value;
            }
            else
            {
                _data.Add(Key, Value);
            }
        }
        /// <summary>
        /// Does not trigger loading. It returns empty until CookieData is read or SetValue is
        /// called, and also for a missing key.
        /// </summary>
        public string GetValue(string Key)
        {
            string Result = string.Empty;

            if (_data != null)
            {
                if (_data[Key] != null)
                {
                    Result = _data[Key].ToString();
                }
            }
            return Result;
        }
        /// <summary>
        /// Save cookie name and data to cookies on the client machine.
        /// </summary>
		public void Save()
		{
			if (ctx.Request.Cookies[_cookieName] != null)
			{
				// Only drops the incoming copy from this request's collection. The client's cookie
				// is replaced by the appended one.
				ctx.Request.Cookies.Remove(_cookieName);
			}

			HttpCookie storeCookie = new HttpCookie(_cookieName);

			// Save the cookie if there is any data.
			if (_data != null && _data.Count > 0)
			{
				foreach(System.Collections.DictionaryEntry myEntry in _data)
				{
					storeCookie.Values.Add(myEntry.Key.ToString(), myEntry.Value.ToString());
				}
			}

			// Appended even with no data, so an empty cookie of the same name is sent.
			ctx.Response.AppendCookie(storeCookie);
		}

        /// <summary>
        /// Gets the data from a cookie.
        /// </summary>
		public void GetCookie()
		{
			if (ctx.Request.Cookies[_cookieName] != null)
			{
				NameValueCollection cookieCollection = ctx.Request.Cookies[_cookieName].Values;
        


				// An empty cookie leaves _data unset rather than an empty dictionary.
				if (cookieCollection.Count > 0)
				{
                    _data = new HybridDictionary(cookieCollection.Count);
					foreach(string key in cookieCollection.Keys)
					{
						_data.Add(key, cookieCollection[key]);
					}
				}
			}
		}

		/// <summary>
		/// Deletes the cookie with the given name.
		/// </summary>
		public void Delete()
		{
			if (ctx.Response.Cookies[_cookieName] != null)
			{
				ctx.Response.Cookies[_cookieName].Value = null;
				// An expiry a month in the past makes the browser discard the cookie.
				ctx.Response.Cookies[_cookieName].Expires = System.DateTime.Now.AddMonths(-1);
			}
		}
	}
}
