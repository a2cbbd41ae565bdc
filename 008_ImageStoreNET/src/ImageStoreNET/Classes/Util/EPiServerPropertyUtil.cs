/*
 * Finds the episerver:property tag for one property name in a page's template file and reads
 * attribute values from it. PropertyTag resolves PageUrl against the configured host and maps the
 * result to a server file path. It reads that file, using a per-thread cache keyed by the
 * lowercased path, and keeps the first tag whose propertyname matches. GetAttributeValue searches
 * that tag's text, and the Bool and Int variants parse its result. They return null when the tag,
 * the attribute or the parse is missing. Any failure while loading the template is logged and
 * gives an empty string.
 */
using ImageVaultOfficeData;
using log4net;
using System.Text.RegularExpressions;
using System.IO;
using System;
using System.Web;

namespace ImageStoreNET.Classes.Util
{
	public class EPiServerPropertyUtil
	{
		private static readonly ILog Log =
			LogManager.GetLogger(typeof(EPiServerPropertyUtil));
		/// <summary>
		/// Each thread gets its own cache, created on first use. Entries are never removed here, so
		/// a template that changes after its first read keeps its old text on that thread.
		/// </summary>
		[ThreadStatic]
		private static DictionaryWrapper<string, string> _contentCache;

		public EPiServerPropertyUtil(string propertyName, string pageUrl)
		{ 
			PropertyName = propertyName;
			PageUrl = pageUrl;
		}

		private string _propertyTag = null;

        /// <summary>
        /// [episerver:property]タグの文字列を返します。
        /// 取得に失敗したら、空文字を返します。
        /// </summary>
        public string PropertyTag
		{
			get
			{
				if (_propertyTag == null)
				{
					var content = GetTemplateContent();
					// PropertyName goes into the pattern as raw text. The \1 backreference makes
					// the closing quote match the opening one, or allows no quotes at all.
					var m = Regex.Match(content, @"<episerver:property\b[^>]*propertyname\s*=\s*(['""]?)" + PropertyName + @"\1[^>]*>", RegexOptions.IgnoreCase);
					// A missing tag is stored as an empty string rather than null, so the template
					// is searched only once per instance.
					_propertyTag = (m.Success) ? m.Value : string.Empty;
				}
				return _propertyTag;
			}
		}

        /// <summary>
        /// テンプレートを返します。
        /// 取得に失敗したら、空文字を返します。
        /// </summary>
        /// <returns>テンプレート全体の文字列</returns>
        private string GetTemplateContent()
        {
            // Empty results are not cached, so every call with an empty URL returns here.
            if (string.IsNullOrEmpty(PageUrl))
            {
                return string.Empty;
            }

            try
            {
				string host = ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.HostUrl();  
				Uri baseUri = new Uri(host);
                Uri uri = new Uri(baseUri, PageUrl);
                // MapPath needs a current request; outside one, HttpContext.Current is null and
                // the catch below returns an empty string.
                string path = HttpContext.Current.Server.MapPath(uri.AbsolutePath);
                // Lowercasing lets paths that differ only in case share one cache entry.
                string cacheKey = path.ToLower();
                if (_contentCache != null)
                {
                    if (_contentCache.ContainsKey(cacheKey))
                    {
                        return _contentCache[cacheKey];
                    }
                }
                // A missing file is not cached, so later calls check again.
                if (!File.Exists(path))
                {
                    return string.Empty;
                }
                string templateContent;
                using (StreamReader sr = new StreamReader(path))
                {
                    templateContent = sr.ReadToEnd();
                }
                if (_contentCache == null)
                {
                    _contentCache = new DictionaryWrapper<string, string>();
                }
                _contentCache.Add(cacheKey, templateContent);
                return templateContent;
            }
            catch (Exception e)
            {
                // This also covers an invalid host or page URL, which makes the Uri constructor
                // throw.
                Log.Info("faild to get template content. (" + e.Message + ")");
                return string.Empty;
            }
        }
        
		/// <summary>
		/// Get [episerver:property] tag's attribute-value as bool
		/// </summary>
		/// <param name="attributeName">e.g. visible,setting </param>
		/// <returns>true or false or null(cannot get attribute-value).</returns>
		public bool? GetAttributeValueAsBool(string attributeName)
		{
			var strValue = GetAttributeValue(attributeName);
			if (string.IsNullOrEmpty(strValue))
			{
				return null;
			}
			bool value;
			// Only "true" or "false" parse, in any case; a value such as "1" or "yes" gives null.
			if (bool.TryParse(strValue, out value))
			{
				return value;
			}
			return null;
		}
		/// <summary>
		/// Get [episerver:property] tag's attribute-value as int
		/// </summary>
		/// <param name="attributeName">e.g. visible,setting </param>
		/// <returns>int or null(cannot get attribute-value).</returns>
		public int? GetAttributeValueAsInt(string attributeName)
		{
			var strValue = GetAttributeValue(attributeName);
			if (string.IsNullOrEmpty(strValue))
			{
				return null;
			}
			int value;
			if (int.TryParse(strValue, out value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// [episerver:property]タグから、任意の属性値を求めます（属性名の指定が必要）。
		/// 取得に失敗したら null を返します。
		/// </summary>
		/// <param name="attributeName">取得したい属性名</param>
		/// <returns>属性値</returns>
		public string GetAttributeValue(string attributeName)
		{
			if (string.IsNullOrEmpty(PropertyTag))
			{
				return null;
			}

			// Group 2 is the value without quotes. Example: in visible="false", the greedy \S*
			// first takes false" and then backs off so that \1 can match the quote, which leaves
			// false.
			var m = Regex.Match(PropertyTag, @"\b" + attributeName + @"\s*=\s*([""']?)(\S*)\1", RegexOptions.IgnoreCase);
			if (!m.Success)
			{
				return null;
			}

			return m.Groups[2].Value;
		}

        /// <summary>
        /// [episerver:property]タグの、propertyname（属性名）を返します。
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Webページの、クエリパラメータとアンカーを除いたパス（パラメータから特定のファイルパスが取れない場合はnull）を返します。
        /// </summary>
        public string PageUrl { get; private set; }
    }
}
