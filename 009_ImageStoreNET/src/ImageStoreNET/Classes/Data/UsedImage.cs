/*
 * Records one use of an image on a page, keyed by page id and work page id, with a page definition
 * id, an original id and a URL. The page data object is built on first read and cached.
 * UsedImageList compares these same fields when it searches and removes duplicate pages.
 */
using Se.Beldavia.EPiServer.Data;
namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Represents a used image (on a EPiServer-page can be an image be used several times)
    /// </summary>
    public class UsedImage 
    {
        private int _pageId;
        private int _workPageId;
        private string _url;
        private EPiPageData _ePiPageData = null;

        public int UsedImageId;
        public int PageId
        {
            get
            {
                return this._pageId;
            }
            set
            {
                this._pageId = value;
            }
        }
        public int WorkPageId
        {
            get
            {
                return this._workPageId;
            }
            set
            {
                this._workPageId = value;
            }
        }
        public string Url
        {
            get
            {
                return this._url;
            }
        }
        /// <summary>
        /// Built on first read from the current PageId and WorkPageId and then cached, so changing
        /// those ids later does not rebuild it. If the constructor throws, the exception is dropped
        /// and null is returned, and the next read tries again.
        /// </summary>
        public EPiPageData EPiPageData
        { 
            get 
            {
                if ( _ePiPageData == null )
                {
                    try
                    {
                        _ePiPageData = new EPiPageData(this.PageId, this.WorkPageId);
                    }
                    catch
                    {
                    }
                }
                return _ePiPageData;
            } 
        }
        public int PageDefinitionId;

        /// <summary>
        /// Defaults to 0. UsedImageList.GetMatchingImage compares it only when the URL it is given
        /// is null or empty.
        /// </summary>
        public int OriginalId = 0;

        public UsedImage()
        {
        }

        public UsedImage(int usedImageId, int pageId, int workPageId, int pageDefinitionId, int originalId, string url)
        {
            this.UsedImageId = usedImageId;
            this.PageId = pageId;
            this.WorkPageId = workPageId;
            this.PageDefinitionId = pageDefinitionId;
            this.OriginalId = originalId;
            // Url has no setter, so this is the only place it is set; the parameterless
            // constructor leaves it null.
            this._url = url;
        }
    }
}
