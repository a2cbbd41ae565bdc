/*
 * Defines plain data carriers returned to AJAX callers: a file-information record, a base response
 * with specialised subclasses, and light copies of stored files and their metadata.
 * DataObjectListLight turns a DataObjectList into DataObjectLight entries. Each entry copies
 * display fields, HTML-encodes the album path, checks the user's album rights and builds thumbnail
 * and icon URLs. MetadataLightList does the same for metadata, HTML-encoding names and values.
 */
namespace ImageStoreNET.WS.Ajax
{
    #region FileInformation
    /// <summary>
    /// Holds file details as plain get/set properties with no validation.
    /// </summary>
    public class FileInformation
    {
        private bool _isImage;
        private int _iD;
        private string _title;
        private string _albumName;
        private string _altText;
        private string _originalFilename;
        private string _originalFileExtension;
        private bool _isNoneConvertable;
        private string _uRL;
        private string _iconURL;

        public bool IsImage
        {
            get { return _isImage; }
            set { _isImage = value;  }
        }
        public int ID
        {
            get { return _iD; }
            set { _iD = value;  }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value;  }
        }
        public string AlbumName
        {
            get { return _albumName; }
            set { _albumName = value;  }
        }
        public string AltText
        {
            get { return _altText; }
            set { _altText = value;  }
        }
        public string OriginalFilename
        {
            get { return _originalFilename; }
            set { _originalFilename = value;  }
        }
        public string OriginalFileExtension
        {
            get { return _originalFileExtension; }
            set { _originalFileExtension = value;  }
        }
        public bool IsNoneConvertable
        {
            get { return _isNoneConvertable; }
            set { _isNoneConvertable = value;  }
        }
        public string URL
        {
            get { return _uRL; }
            set { _uRL = value;  }
        }
        public string IconURL
        {
            get { return _iconURL; }
            set { _iconURL = value;  }
        }

        public bool IsSmallerThanOriginal { get; set; }
    }

    #endregion

    #region AjaxResponse

    /// <summary>
    /// Shared response fields kept as public fields; subclasses add fields for save, album,
    /// image-edit and list results.
    /// </summary>
    public class AjaxResponse
    {
        public int ParentID;

        public string HTML;

        public string ControlClientID;

        public string Name;

        public string DisplayName;

        public string LinkClientID;

        public int[] UsedIDs;
    }
    #endregion

    #region SaveFilePropertiesAjaxResponse

    public class SaveFilePropertiesAjaxResponse : AjaxResponse
    {
        public System.Collections.Generic.List<int> PreviousAlbumIDs;
    }

    #endregion

    #region AlbumAjaxResponse

    public class AlbumAjaxResponse : AjaxResponse
    {
        public bool HasVisibleChildren;
        public int AlbumID;
        public string ListItemID;
        public string ListItemContent;
    }

    #endregion

    #region EditImageAjaxResponse

    public class EditImageAjaxResponse : AjaxResponse
    {
        public Classes.Data.DataObjectFormatInformation InfoObject;
        public bool IsUndo;
        public string ClientSideCallback;
    }

    #endregion

    #region ImageListResponse
    public class ImageListResponse : AjaxResponse
    {
        public Classes.Data.Category[] Categories;
        public int TotalCount;
        public int LastStep;
        /// <summary>
        /// Starts as an empty string, so it is empty rather than null until assigned.
        /// </summary>
        public string Pagination = "";
        public DataObjectListLight Files;
        public int AlbumID;
        public bool useRights;
        public bool ChangeRights;
    }
    #endregion

    /// <summary>
    /// A reduced copy of a DataObject; the main constructor fills its fields with display-ready
    /// strings and URLs.
    /// </summary>
    public class DataObjectLight
    {
        public int Id;
        public string MetaDataDefaultValue;
        public string TranslatedAlbumName;
        public string UserName;
        public bool IsImage;
        public int Width;
        public int Height;
        public string Format;
        public string DateAdded;
        public string AlbumTranslatedPath;
        public string Categories;
        public MetadataLightList Metadata;
        public string AltText;
        public string SmallThumb;
        public string Icon;
        /// <summary>
        /// Stays true unless the constructor finds the lowest bit of the user's direct album rights
        /// unset.
        /// </summary>
        public bool UseRights = true;


        public DataObjectLight(Classes.Data.DataObject d, CMS.Data.User currentUser)
        {
            Id = d.Id;
            MetaDataDefaultValue = d.MetaDataDefaultValue;
            TranslatedAlbumName = d.TranslatedAlbumName;
            UserName = d.UserName;
            IsImage = d.IsImage;
            Width = d.Width;
            Height = d.Height;
            // Images use their Format, or an empty string when it is null. Other files use the
            // upper-cased original extension unless it is "unknown", which becomes empty; for
            // example, a non-image with extension pdf gives PDF.
            Format = d.IsImage ? d.Format ?? "" : (d.OriginalFileExtension != "unknown" ? d.OriginalFileExtension.ToUpper() : "");
            // Converted to local time, then written as year-month-day.
            DateAdded = d.DateAdded.ToLocalTime().ToString("yyyy-MM-dd");
            // The album path is HTML-encoded; a file without an album gets an empty path.
            if (d.Album != null)
                AlbumTranslatedPath = System.Web.HttpUtility.HtmlEncode(d.Album.AlbumTranslatedPath);
            else
                AlbumTranslatedPath = "";

            // Categories are joined with commas, or left empty when the file has none.
            if (d.Categories != null)
                Categories = d.Categories.ToString(",");
            else
                Categories = "";

            AltText = AjaxBaseService.GetFileToolTipLight(d);

            Metadata = new MetadataLightList(d.MetaData);

            // Only bit 1 of the direct rights matters here: rights 7 keep UseRights true, while
            // rights 6 gives 6 & 1 = 0 and clears it.
            int rights = Classes.Data.DataFactory.Instance.GetDirectUserRights(d.AlbumId, currentUser);
            if ((1 & rights) != 1)
                UseRights = false;

            // Each URL builder targets this file's id with one image scope, giving separate
            // small-thumbnail and icon addresses.
            Classes.Util.UrlBuilder smallThumbUrl = Classes.Util.UrlBuilder.Create();
            smallThumbUrl.Id = d.Id;
            smallThumbUrl.AddImageScope(Classes.Handlers.ImageScopes.SmallThumbnail);
            SmallThumb = smallThumbUrl.ToString();

            Classes.Util.UrlBuilder iconUrl = Classes.Util.UrlBuilder.Create();
            iconUrl.Id = d.Id;
            iconUrl.AddImageScope(Classes.Handlers.ImageScopes.IconThumbnail);
            Icon = iconUrl.ToString();
        }

        public DataObjectLight()
        {
        }
    }

    /// <summary>
    /// A list of DataObjectLight built eagerly from a DataObjectList for one user; the indexer
    /// returns null for an entry that is not a DataObjectLight.
    /// </summary>
    public class DataObjectListLight : System.Collections.CollectionBase
    {
        public DataObjectLight this[int i]
        {
            get
            {
                return this.List[i] as DataObjectLight;
            }
        }

        public DataObjectListLight(Classes.Data.DataObjectList list, CMS.Data.User currentUser)
        {
            foreach (Classes.Data.DataObject o in list)
                this.List.Add(new DataObjectLight(o, currentUser));
        }

        /// <summary>
        /// Returns the index at which the entry was stored.
        /// </summary>
        public int Add(DataObjectLight o)
        {
            return this.List.Add(o);
        }
    }

    /// <summary>
    /// Metadata name and value, both HTML-encoded for display.
    /// </summary>
    public class MetadataLight
    {
        public string Name;
        public string Value;

        public MetadataLight(Classes.Data.MetaData m)
        {
            Name = System.Web.HttpUtility.HtmlEncode(m.TranslatedName);

            // Long-text values are encoded first, so the inserted <br /> tags stay as markup.
            // Environment.NewLine is replaced before single \n and \r, so where it is \r\n a CRLF
            // pair yields one break rather than two.
            if (m.MetaDataType != null && m.MetaDataType.ValueType == Classes.Data.MetaDataTypeValueTypes.LongText && !string.IsNullOrEmpty(m.Value))
                Value = System.Web.HttpUtility.HtmlEncode(m.Value).Replace(System.Environment.NewLine, "<br />").Replace("\n", "<br />").Replace("\r", "<br />"); 
            else
                Value = System.Web.HttpUtility.HtmlEncode(m.Value);

        }

        public MetadataLight()
        {
        }
    }

    public class MetadataLightList : System.Collections.CollectionBase
    {
        public MetadataLight this[int i]
        {
            get
            {
                return this.List[i] as MetadataLight;
            }
        }

        /// <summary>
        /// A null metadata list yields an empty collection.
        /// </summary>
        public MetadataLightList(Classes.Data.MetaDataList ml)
        {
            if (ml != null)
            {
                foreach (Classes.Data.MetaData o in ml)
                    this.List.Add(new MetadataLight(o));
            }
        }

        public int Add(MetadataLight o)
        {
            return this.List.Add(o);
        }
    }

}
