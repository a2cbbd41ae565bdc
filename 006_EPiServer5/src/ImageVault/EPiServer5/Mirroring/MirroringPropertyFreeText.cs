/*
 * Handles free-text (XHTML) properties during page mirroring by reading and rewriting image and
 * link markup. Each method parses the raw HTML afresh and collects the img elements, then the a
 * elements. It sorts links into two kinds: local handler links, which contain
 * ImageVaultHandler.aspx without "?exp=", and links marked with an "?exp=" suffix. On export, the
 * local link yields its data object, file or conversion format, and SetImageFileName appends the
 * exp marker naming the mirrored file. On import, the marker supplies the file name and storage
 * type, and SetNewId and SetImportConversionFormat rewrite the link. The methods share no state,
 * and most act only on the first matching element.
 */
namespace ImageVault.EPiServer5.Mirroring
{
    using EPiServer.Core.Transfer;
    using EPiServer.Core.Transfer.PropertyXhtmlTransform;
    using EPiServer.SpecializedProperties;
    using ImageStoreNET.Classes.Data;
    using ImageStoreNET.Classes.Handlers;
    using ImageStoreNET.Classes.Util;
    using Se.AlteTec.Web.MILHtml;
    using System;
    using System.IO;
    using EPiServer.Core;
    using Se.AlteTec;

    internal class MirroringPropertyFreeText : IMirroringProperty
    {
        #region IMirroringProperty Members

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (MirroringPropertyFreeText));

        /// <summary>
        /// Returns the data object for the first local handler link whose href (preferred) or src
        /// is root-relative and parses to an Id other than -1. Elements failing these checks are
        /// skipped, and null is returned when none qualifies.
        /// </summary>
        public DataObject GetDataObject(EPiServer.Core.RawProperty rawProperty)
        {
            var hnc = GetNodeList(rawProperty.Value);

            for (int i = 0; i < hnc.Count; i++)
            {
                HtmlElement h = hnc[i] as HtmlElement;
                // The marker test runs on the whole element's markup, not only on href or src, so
                // the text may sit in any attribute.
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx") && !h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    HtmlAttribute attribute = null;
                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }

                    // Only root-relative values starting with "/" are parsed; absolute or relative
                    // URLs are passed over.
                    if (attribute != null && attribute.Value.StartsWith("/"))
                    {
                        UrlBuilder ub = UrlBuilder.ParseUrl(attribute.Value);
                        if (ub != null && ub.Id != -1)
                        {
                            DataObject c;
                            DataFactory.Instance.GetDataObject(ub.Id, out c);

                            return c;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the file for the first local handler link that is root-relative. That link
        /// decides the result, even when resolving it yields null.
        /// </summary>
        public FileInfo GetExportingFile(EPiServer.Core.RawProperty rawProperty)
        {
            var hnc = GetNodeList(rawProperty.Value);

            for (int i = 0; i < hnc.Count; i++)
            {
                HtmlElement h = hnc[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx") && !h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    HtmlAttribute attribute = null;
                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }

                    if (attribute != null && attribute.Value.StartsWith("/"))
                    {
                        UrlBuilder ub = UrlBuilder.ParseUrl(attribute.Value);

                        FileInfo tempFI;
                        // For a stored image with a positive Id, a new builder carrying only that
                        // Id is used, which drops the other values parsed from the link. External
                        // or id-less links are passed on as parsed.
                        if (ub.Id > 0 && ub.StorageType != ImageStorageTypes.External)
                        {
                            UrlBuilder newUb = UrlBuilder.Create();
                            newUb.Id = ub.Id;

                            var iii = ImageStoreNET.PluginStartup.ParseUrlAndGetImage(newUb.ToString());
                            tempFI = iii;
                        }
                        else
                        {
                            var iii = ImageStoreNET.PluginStartup.ParseUrlAndGetImage(ub.ToString());
                            tempFI = iii;
                        }

                        return tempFI;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the mirrored file name from the first element with an exp marker. The name is the
        /// text after the last "exp=" (4 characters), so a link ending in "?exp=/Mirror/a.jpg"
        /// gives "/Mirror/a.jpg". Returns null when no element has the marker in href or src.
        /// </summary>
        public string GetVirtualFilename(EPiServer.Core.RawProperty rawProperty)
        {
            var hnc = GetNodeList(rawProperty.Value);

            for (int i = 0; i < hnc.Count; i++)
            {
                HtmlElement h = hnc[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    // Imported image.

                    HtmlAttribute attribute = null;
                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }

                    if (attribute != null)
                    {
                        return attribute.Value.Substring(attribute.Value.LastIndexOf("exp=") + 4);
                    }
                }
            }

            return null;
        }

        public RawProperty SetNewId(EPiServer.Core.RawProperty rawProperty, string newId)
        {
            // Guarded so the raw HTML is only concatenated when debug logging is on.
            if (Log.IsDebugEnabled)
                Log.Debug(rawProperty.Value + ", " + newId);

            HtmlParser parser = new HtmlDomainTreeParser(false, false);
            HtmlDocument document = parser.Parse(rawProperty.Value);

            // Same img-then-a collection as GetNodeList, but the document is kept so the edited
            // attribute can be serialized back.
            HtmlNodeCollection imageNodes = document.Nodes.FindByName("img");
            imageNodes.Add(document.Nodes.FindByName("a", true));

            for (int i = 0; i < imageNodes.Count; i++)
            {
                HtmlElement h = imageNodes[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    // Imported image.

                    HtmlAttribute attribute = null;
                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }

                    // The marker may be in some attribute other than the chosen one; such elements
                    // are skipped and the scan continues.
                    if (attribute != null && attribute.Value.IndexOf("?exp=") < 0)
                    {
                        continue;
                    }

                    if (attribute != null)
                    {
                        // Everything from "?exp=" on is cut off so UrlBuilder parses only the
                        // handler URL.
                        attribute.Value = attribute.Value.Substring(0, attribute.Value.IndexOf("?exp="));
                        UrlBuilder ub = UrlBuilder.ParseUrl(attribute.Value);
                        // External links keep their storage type and take newId as the file name
                        // with Id -1. Any other link becomes Original with an empty file name and
                        // newId as its Id, or -1 when newId is not an integer, e.g. "42" gives Id
                        // 42 and "a.jpg" gives -1.
                        if (ub.StorageType == ImageStorageTypes.External)
                        {
                            ub.Filename = newId;
                            ub.Id = -1;

                        }
                        else
                        {
                            ub.StorageType = ImageStorageTypes.Original;
                            ub.Filename = "";
                            try
                            {
                                ub.Id = int.Parse(newId);
                            }
                            catch
                            {
                                ub.Id = -1;
                            }
                        }
                        attribute.Value = ub.ToString();

                        // Only the first marked link is rewritten per call.
                        break;
                    }
                    else
                    {
                        // Reached when the element's markup contains the marker but it has neither
                        // href nor src.
                        throw new NullReferenceException("Invalid ImageVault reference in the free text editor (" + rawProperty.DisplayName + ")");
                    }
                }
            }

            // The document is serialized back even when no link was changed.
            rawProperty.Value = document.HTML;

            if (Log.IsDebugEnabled)
                Log.Debug("Done : " + rawProperty.Value);

            return rawProperty;
        }

        /// <summary>
        /// Returns false as soon as any img or a element contains an exp-marked handler link, and
        /// true otherwise, including for empty content.
        /// </summary>
        public bool IsImported(EPiServer.Core.RawProperty rawProperty)
        {
            var hnc = GetNodeList(rawProperty.Value);

            for (int i = 0; i < hnc.Count; i++)
            {
                HtmlElement h = hnc[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    if (Log.IsDebugEnabled)
                        Log.Debug("IsImported = false, " + rawProperty.Value);

                    return false;
                }
            }

            if (Log.IsDebugEnabled)
                Log.Debug("IsImported = true, " + rawProperty.Value);

            return true;
        }

        /// <summary>
        /// Returns false while any local, unmarked handler link remains, and true once every
        /// handler link carries the marker or none exists.
        /// </summary>
        public bool IsExported(EPiServer.Core.RawProperty rawProperty)
        {
            var hnc = GetNodeList(rawProperty.Value);

            for (int i = 0; i < hnc.Count; i++)
            {
                HtmlElement h = hnc[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx") && !h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    // If text editor has references to local images.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Marks the first local handler link with the mirrored file name, the marker the other
        /// methods look for. With a mirroring path "/Mirror" and filename "a.jpg",
        /// "...?exp=/Mirror/a.jpg" is appended, because EnsureSlashAtEnd supplies the separating
        /// slash. The property is returned unchanged when no local link with href or src exists.
        /// </summary>
        public RawProperty SetImageFileName(EPiServer.Core.RawProperty rawProperty, string filename)
        {
            HtmlParser parser = new HtmlDomainTreeParser(false, false);
            HtmlDocument document = parser.Parse(rawProperty.Value);

            HtmlNodeCollection imageNodes = document.Nodes.FindByName("img");
            imageNodes.Add(document.Nodes.FindByName("a", true));

            for (int i = 0; i < imageNodes.Count; i++)
            {
                HtmlElement h = imageNodes[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx") && !h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    // Not imported image.

                    HtmlAttribute attribute = null;
                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }

                    if (attribute != null)
                    {
                        attribute.Value = attribute.Value + "?exp=" + Se.AlteTec.UriUtil.EnsureSlashAtEnd(DataFactory.Instance.MirroringVirtualPath) + filename;
                        rawProperty.Value = document.HTML;

                        return rawProperty;
                    }
                }
            }

            return rawProperty;
        }

        /// <summary>
        /// Reports the storage type of the first exp-marked link: External when the trimmed URL
        /// parses as external, otherwise Original. Original is also returned when there is no
        /// marked link or that link has neither href nor src. The trimmed value exists only in this
        /// call's parsed copy and is not written back.
        /// </summary>
        public ImageStorageTypes GetImportImageStorageTypes(EPiServer.Core.RawProperty rawProperty)
        {
            var hnc = GetNodeList(rawProperty.Value);

            for (int i = 0; i < hnc.Count; i++)
            {
                HtmlElement h = hnc[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    // Imported image.

                    HtmlAttribute attribute = null;
                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }

                    if (attribute == null)
                    {
                        break;
                    }

                    attribute.Value = attribute.Value.Substring(0, attribute.Value.IndexOf("?exp="));
                    UrlBuilder ub = UrlBuilder.ParseUrl(attribute.Value);
                    if (ub.StorageType == ImageStorageTypes.External)
                    {
                        return ub.StorageType;
                    }
                    else
                    {
                        return ImageStorageTypes.Original;
                    }
                }
            }

            return ImageStorageTypes.Original;
        }

        /// <summary>
        /// For the first local link with href or src, looks up the conversion format named in the
        /// URL. The data object is loaded by Id, and its album's formats are searched for a
        /// matching ConversionFormatId.
        /// </summary>
        public ConversionFormat GetExportConversionFormat(EPiServer.Core.RawProperty rawProperty)
        {
            var hnc = GetNodeList(rawProperty.Value);

            for (int i = 0; i < hnc.Count; i++)
            {
                HtmlElement h = hnc[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx") && !h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                {
                    // Not imported image.

                    HtmlAttribute attribute = null;
                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }


                    if (attribute != null)
                    {

                        UrlBuilder ub = UrlBuilder.ParseUrl(attribute.Value);

                        // A format id of 0, or one not found in the album, moves the scan on to
                        // the next element.
                        if (ub.ConversionFormatId > 0)
                        {
                            DataObject o;
                            DataFactory.Instance.GetDataObject(ub.Id, out o);
                            foreach (ConversionFormat f in o.Album.ConversionFormats)
                            {
                                if (f.ConversionFormatId == ub.ConversionFormatId)
                                {
                                    return f;
                                }
                            }
                        }
                    }
                    else
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the conversion format id in a local handler link with formatId and serializes
        /// the document. Links whose format id is not positive are left unchanged.
        /// </summary>
        public RawProperty SetImportConversionFormat(EPiServer.Core.RawProperty rawProperty, int formatId)
        {
            HtmlParser parser = new HtmlDomainTreeParser(false, false);
            HtmlDocument document = parser.Parse(rawProperty.Value);

            HtmlNodeCollection imageNodes = document.Nodes.FindByName("img");
            imageNodes.Add(document.Nodes.FindByName("a", true));

            // Declared outside the loop, so the last local link with href or src that comes before
            // any marked link is the one edited.
            HtmlAttribute attribute = null;
            for (int i = 0; i < imageNodes.Count; i++)
            {
                HtmlElement h = imageNodes[i] as HtmlElement;
                if (h != null && h.ToString().Contains("ImageVaultHandler.aspx"))
                {
                    if (h.ToString().Contains("ImageVaultHandler.aspx?exp="))
                    {
                        // The first exp-marked element stops the scan; local links after it are
                        // not considered.
                        break;
                    }

                    if (h.Attributes["href"] != null && h.Attributes["href"].Value != null)
                    {
                        attribute = h.Attributes["href"];
                    }
                    else if (h.Attributes["src"] != null && h.Attributes["src"].Value != null)
                    {
                        attribute = h.Attributes["src"];
                    }
                }
            }

            if (attribute != null)
            {

                UrlBuilder ub = UrlBuilder.ParseUrl(attribute.Value);
                if (ub.ConversionFormatId > 0)
                {
                    ub.ConversionFormatId = formatId;
                    attribute.Value = ub.ToString();
                    rawProperty.Value = document.HTML;
                    return rawProperty;
                }
            }

            return rawProperty;
        }

        /// <summary>
        /// When the sender is a page transfer context, every link in the value is passed through
        /// LinkReplacer.ExportLinksAndAddFiles and the result is stored back. Otherwise the value
        /// is left untouched; either way the same property source object is returned.
        /// </summary>
        public RawProperty Initialize(object sender, TransformPropertyEventArgs e)
        {
            if (Log.IsDebugEnabled)
                Log.Debug(e.PropertySource.Value);

            PropertyXhtmlString pls = new PropertyXhtmlString();
            IPageTransferContext ipageTransferCtx = sender as IPageTransferContext;
            if (ipageTransferCtx != null)
            {
                LinkReplacer linkReplacer = new LinkReplacer(ipageTransferCtx);
                e.PropertySource.Value = pls.ReplaceHtmlLinks(e.PropertySource.Value, linkReplacer.ExportLinksAndAddFiles);
                if (Log.IsDebugEnabled)
                    Log.Debug("ReplaceHtmlLinks done! " + e.PropertySource.Value);
            }
            return e.PropertySource;
        }

        /// <summary>
        /// Parses the HTML and returns all img elements followed by all a elements. Because of this
        /// order, "first match" in the other methods means the first img when one qualifies.
        /// </summary>
        private static HtmlNodeCollection GetNodeList(string html)
        {
            HtmlParser parser = new HtmlDomainTreeParser(false, false);
            HtmlDocument document = parser.Parse(html);
            HtmlNodeCollection imageNodes = document.Nodes.FindByName("img");
            imageNodes.Add(document.Nodes.FindByName("a", true));

            return imageNodes;
        }

        #endregion IMirroringProperty Members
    }
}
