/*
 * Serves an HTML information page for one stored file. The request path is parsed into an id, the
 * matching data object is loaded, and its title, metadata, categories and IPTC values are written
 * both as head meta tags and as a body table. When no object is found, a short 404 reply is sent
 * instead. Every value written into the page goes through Encode. Both branches clear the
 * response, write the whole body with an explicit Content-Length, then flush and close.
 */
using System;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using System.Text;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Handlers
{
    public class FileInfoHandler : System.Web.IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(System.Web.HttpContext context)
        {
            System.Web.HttpResponse response = context.Response;
            string path = context.Request.FilePath;			
			// Requests arriving under the information handler name are rewritten to the main
			// handler name, so UrlBuilder.ParseUrl sees the same path shape for both.
			if (path != null && path.IndexOf("ImageVaultInformationHandler.aspx") > -1)
				path = path.Replace("ImageVaultInformationHandler.aspx", "ImageVaultHandler.aspx");
			UrlBuilder builder = UrlBuilder.ParseUrl(path);
            DataObject dataObject = null;
            // If the path cannot be parsed, dataObject stays null and the 404 branch runs.
            if (builder != null)
            {
                DataFactory.Instance.GetDataObject(builder.Id, out dataObject);
            }
            if (dataObject != null)
            {
                StringBuilder infoBuilder = new StringBuilder();
                infoBuilder.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\" >");
                infoBuilder.Append("\r\n<html>\r\n\t<head>\r\n\t\t<title>");
                infoBuilder.Append(Encode(dataObject.OriginalFilename));
                infoBuilder.Append("</title>\r\n\t\t<meta name='Title' content='");
                infoBuilder.Append(Encode(Convert.ToString(dataObject.MetaDataDefaultValue)));
                infoBuilder.Append("'>");

				// Picks the first metadata field not shown by default whose name is "description"
				// or "subject" (any case) and whose value is non-empty. Its id is kept so the
				// comments list below does not repeat it; -1 means none was found.
				int descriptionMetaDataId = -1;
				foreach (MetaData md in dataObject.MetaData)
				{
					if (!md.DefaultShow)
					{
						if (md.Name.ToLower().Equals("description") || md.Name.ToLower().Equals("subject"))
						{
							if (md.Value != null && md.Value.Length > 0)
							{
								infoBuilder.Append("\r\n\t\t<meta name='Subject' content='" + Encode(md.Value) + "'>");
								descriptionMetaDataId = md.MetaDataId;
								break;
							}
						}
					}
				}

				
				// Comments gather the remaining non-default metadata values, every category name
				// and each non-empty IPTC pair as "Key: Value", joined with ", ". For example,
				// values "sea" and "Boats" give content='sea, Boats'.
				StringList comments = new StringList();
                foreach (MetaData md in dataObject.MetaData)
                {
					if (md.Value != null && md.Value.Length > 0 && md.MetaDataId != descriptionMetaDataId && !md.DefaultShow)
                    {
                        comments.Add(md.Value);
                    }
                }
                foreach (Category cat in dataObject.Categories)
                {
                    comments.Add(cat.Name);
                }
                foreach (IptcValue iptc in dataObject.IptcData)
                {
                    if (iptc.Value != null && iptc.Value.Length > 0)
                    comments.Add(iptc.KeyName + ": " + iptc.Value);
                }
                infoBuilder.Append("\r\n\t\t<meta name='comments' content='");
                for (int c=0;c<comments.Count; c++)
                {
                    infoBuilder.Append(Encode(comments[c]));
                    if (c + 1 < comments.Count)
                        infoBuilder.Append(", ");
                }
                infoBuilder.Append("'>\r\n\t</head>\r\n\t<body>\r\n\t\t<table>\r\n\t\t\t<tr bgcolor='#c8c8c8'><td colspan='2'>MetaData</td></tr>");
                // Unlike the comments, the table lists every metadata field with a value,
                // including default-shown ones and the Subject field.
                foreach (MetaData md in dataObject.MetaData)
                {
                    if (md.Value != null && md.Value.Length > 0)
                    {
                        infoBuilder.Append("\r\n\t\t\t<tr><td>" + Encode(md.Name) + "</td><td>" + Encode(md.Value) + "</td></tr>");
                    }
                }

                infoBuilder.Append("\r\n\t\t\t<tr bgcolor='#c8c8c8'><td colspan='2'>Categories</td></tr>");
                foreach (Category cat in dataObject.Categories)
                {
                    infoBuilder.Append("\r\n\t\t\t<tr><td colspan='2'>" + Encode(Convert.ToString(cat.Name)) + "</td></tr>");
                }
                // The IPTC heading is only written when there is at least one entry.
                if (dataObject.IptcData != null && dataObject.IptcData.Count > 0)
                {
                    infoBuilder.Append("\r\n\t\t\t<tr bgcolor='#c8c8c8'><td colspan='2'>IPTC-data</td></tr>");
                    foreach (IptcValue iptc in dataObject.IptcData)
                    {
                        infoBuilder.Append("\r\n\t\t\t<tr><td>" + Encode(Convert.ToString(iptc.KeyName)) + "</td><td>" + Encode(iptc.Value) + "</td></tr>");
                    }
                }
                infoBuilder.Append("\r\n\t\t</table>\r\n\t</body>\r\n</html>");
                // The 15 trailing newlines are appended before the length is measured, so they are
                // included in Content-Length.
                for (int c = 0; c < 15; c++)
                {
                    infoBuilder.Append(System.Environment.NewLine);
                }
                response.Clear();
                response.ClearContent();
                response.ClearHeaders();

                response.ContentEncoding = Encoding.UTF8;
                response.StatusCode = 200;
                response.StatusDescription = "OK";

                response.ContentType = "text/html; charset=utf-8";
                // Length is counted in UTF-8 bytes rather than characters because it must match
                // the encoded body; for example, "é" is one char but two bytes.
                response.AppendHeader("Content-Length", Encoding.UTF8.GetByteCount(infoBuilder.ToString()).ToString());

                response.Write(infoBuilder.ToString());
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

                StringBuilder data = new StringBuilder();
                data.Append("file not found...");

                // Here the character count serves as the byte count, which holds because the
                // message is plain ASCII.
                response.AppendHeader("Content-Length", data.Length.ToString());

                response.Write(data.ToString());
                response.Flush();
                response.Close();

            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request rather than
        /// reusing one.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Null becomes an empty string. After HTML encoding, single quotes are also replaced with
        /// &amp;#39; because the meta content attributes here are delimited by single quotes, so a
        /// title like O'Neil cannot end the attribute early.
        /// </summary>
        private static string Encode(string value)
        {
            if (value == null)
                return string.Empty;
            return System.Web.HttpUtility.HtmlEncode(value).Replace("'", "&#39;");
        }

        #endregion
    }
}
