/*
 * Serves an HTML page that describes a stored image. It resolves the request path to a data object
 * id, loads the object, and writes its metadata, categories and IPTC values both into head meta
 * tags and into a table in the body. If no object is found, it returns a 404 with a short text.
 * Every value is HTML-encoded before it is written.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Handlers
{
	public class FileInfoHandler : IHttpHandler
	{
		public FileInfoHandler()
		{
		}

		#region IHttpHandler Members

		public void ProcessRequest(HttpContext context)
		{
			HttpResponse response = context.Response;
			
			string path = context.Request.FilePath;
			// Requests under the information handler name are rewritten to the
			// ImageVaultHandler.aspx name before parsing, so UrlBuilder.ParseUrl gets that form of
			// the path.
			if ( path != null && path.IndexOf("ImageVaultInformationHandler.aspx") > -1 )
			{
				path = path.Replace("ImageVaultInformationHandler.aspx", "ImageVaultHandler.aspx");
			}
			UrlBuilder urlBuilder = UrlBuilder.ParseUrl(path);			
			DataObject dataObject = null;

			// If the path cannot be parsed, dataObject stays null and the request falls through to
			// the 404 branch.
			if ( urlBuilder != null )
				DataFactory.Instance.GetDataObject(urlBuilder.Id, out dataObject);
			if ( dataObject != null )
			{
				StringBuilder message = new StringBuilder();
				message.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\" >");
				message.Append("\r\n<html>\r\n\t<head>\r\n\t\t<title>" + HtmlText(dataObject.OriginalFilename) + "</title>\r\n");
				message.Append("\t\t<meta name='Title' content='" + HtmlText(dataObject.MetaDataDefaultValue) + "'>");

				int descriptionMetadataId = -1;
				foreach(MetaData metaData in dataObject.MetaData)
				{
					// Uses only the first hidden (not DefaultShow) metadata named description or
					// subject, matched case-insensitively, with a non-empty value. Its id is saved
					// so the comments loop does not repeat it.
					if (!metaData.DefaultShow && (metaData.Name.ToLower().Equals("description") || metaData.Name.ToLower().Equals("subject")) && metaData.Value !=null && metaData.Value.Length > 0)
					{
						message.Append("\r\n\t\t<meta name='Subject' content='" + HtmlText(metaData.Value) + "'>");
						descriptionMetadataId = metaData.MetaDataId;
						break;
					}
				}


				StringList comments = new StringList();

				foreach(MetaData metaData in dataObject.MetaData)
				{
					// Comments gather the other hidden, non-empty metadata values, then every
					// category name, then each non-empty IPTC pair as "Key: Value". They are
					// joined with ", ", for example "Oslo, Travel, City: Oslo".
					if ( metaData.Value != null && metaData.Value.Length > 0 && metaData.MetaDataId != descriptionMetadataId && !metaData.DefaultShow) 
					{
						comments.Add(metaData.Value);
					}
				}

				foreach(Category category in dataObject.Categories)
				{
					comments.Add(category.Name);
				}

				foreach(IptcValue iptcValue in dataObject.IptcData)
				{
					if ( iptcValue.Value != null && iptcValue.Value.Length > 0 )
					{
						comments.Add(iptcValue.KeyName + ": " + iptcValue.Value);
					}
				}

				message.Append("\r\n\t\t<meta name='comments' content='");
				for (int i=0; i<comments.Count; i++ )
				{
					message.Append(HtmlText(comments[i]));
					if ( i+1 < comments.Count) message.Append(", ");
				}

				message.Append("'>\r\n\t</head>\r\n\t<body>");
				message.Append("\r\n\t\t<table>");
				message.Append("\r\n\t\t\t<tr bgcolor='#c8c8c8'><td colspan='2'>MetaData</td></tr>");
				// Unlike the meta tags, the table lists every non-empty metadata value, including
				// those marked DefaultShow.
				foreach(MetaData metaData in dataObject.MetaData)
				{
					if ( metaData.Value != null && metaData.Value.Length > 0 ) 
					{
						message.Append("\r\n\t\t\t<tr><td>" + HtmlText(metaData.Name) + "</td><td>" + HtmlText(metaData.Value) + "</td></tr>");
					}
				}
				message.Append("\r\n\t\t\t<tr bgcolor='#c8c8c8'><td colspan='2'>Categories</td></tr>");
				foreach(Category category in dataObject.Categories)
				{
					message.Append("\r\n\t\t\t<tr><td colspan='2'>" + HtmlText(category.Name) + "</td></tr>");
				}
				if ( dataObject.IptcData != null && dataObject.IptcData.Count > 0 )
				{
					message.Append("\r\n\t\t\t<tr bgcolor='#c8c8c8'><td colspan='2'>IPTC-data</td></tr>");
					foreach(IptcValue iptcValue in dataObject.IptcData)
					{
						message.Append("\r\n\t\t\t<tr><td>" + HtmlText(iptcValue.KeyName) + "</td><td>" + HtmlText(iptcValue.Value) + "</td></tr>");
					}
				}
				message.Append("\r\n\t\t</table>\r\n\t</body>\r\n</html>");
					
					
				
				// The fifteen line breaks are part of the body, so they are counted in the
				// Content-Length below.
				for ( int i=0; i<15; i++ ) message.Append(Environment.NewLine);

				
				response.Clear();
				response.ClearContent();
				response.ClearHeaders();

				response.ContentEncoding = Encoding.UTF8;

				response.StatusCode = 200;
				response.StatusDescription = "OK";
				response.ContentType = "text/html; charset=utf-8";
				// The length is counted in UTF-8 bytes rather than characters, to match
				// ContentEncoding. Non-ASCII metadata would otherwise give a header that is too
				// short.
				response.AppendHeader("Content-Length", Encoding.UTF8.GetByteCount(message.ToString()).ToString());
				response.Write(message.ToString());
							
				response.Flush();
				response.Close();
			}
			else
			{
				response.Clear();
				response.ClearContent();
				response.ClearHeaders();

				response.StatusCode = 404;
				response.StatusDescription = "File not found";
				response.ContentType = "text/html";
				StringBuilder message = new StringBuilder();
				message.Append("file not found...");
				// This text is ASCII, so its character count equals its byte count.
				response.AppendHeader("Content-Length", message.Length.ToString());
				response.Write(message.ToString());
							
				response.Flush();
				response.Close();
				return;
			}
		}

		/// <summary>
		/// Returning false makes ASP.NET create a new handler instance for each request.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns null for null input. The meta attributes are quoted with single quotes, so
		/// apostrophes are encoded as &amp;#39; to keep a value from ending its attribute early.
		/// </summary>
		private static string HtmlText(string value)
		{
			if ( value == null ) return null;
			return HttpUtility.HtmlEncode(value).Replace("'", "&#39;");
		}

		#endregion
	}
}
