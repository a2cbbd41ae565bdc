using System.Web;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Summary description for UsedImage.
    /// </summary>
    public class UsedImage
    {
        /// <summary>
        /// Identifies an entry in the database table IVS_UsedImages.
        /// This id is returned to the Remote Editor so it can be used to
        /// update the entry when the file is written back to the server.
        /// </summary>
        public int UsedImageId;
        /// <summary>
        /// Maps to the actual ID of the file that replaced the one referenced on
        /// page specified by PageIndentity. This id maps to the IV_d column for a
        /// Database storage or to an actual Filename in the directory poited to by
        /// VirtualIVStore.config if the images are physically stored on the server.
        /// </summary>
        public int OriginalId;
        /// <summary>
        /// The id of the page (usually a HTML-file) on which the file was used pointed
        /// to by Url can referecnes.
        /// </summary>
        public string PageIdentity;
        private string _url;

        /// <summary>
        /// Returns the Url used by an external application (pages, eWork, etc) to reference an
        /// image stored in ImageVault.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }
        private string _siteId;
        /// <summary>
        /// The 4-argument constructor takes this value from ISecurity.SitePrefix(), while the
        /// 5-argument one uses the caller's value. It is null after the parameterless constructor.
        /// </summary>
        public string SitePrefix
        {
            get
            {
                return _siteId;
            }
        }

        public UsedImage()
        {
        }

        /// <summary>
        /// Returns the PageIdentity of a property on a version of a CMS page.
        /// </summary>
        public static string GetPageIdentity(int pageId, int workPageId, int pageDefinitionId)
        {
            // For example, GetPageIdentity(12, 3, 7) returns "id=12&workid=3&pagedefinitionid=7".
            return "id=" + pageId + "&workid=" + workPageId + "&pagedefinitionid=" + pageDefinitionId;
        }

        public UsedImage(int usedImageId, string pageIdentity, int originalId, string url)
        {
            UsedImageId = usedImageId;
            PageIdentity = pageIdentity;
            OriginalId = originalId;
            // The site comes from the current security context, not from the stored row.
            _siteId = DataFactory.Instance.ISecurity.SitePrefix();
            _url = url;

        }

        public UsedImage(int usedImageId, string pageIdentity, int originalId, string url, string sitePrefix)
        {
            UsedImageId = usedImageId;
            PageIdentity = pageIdentity;
            OriginalId = originalId;
            _siteId = sitePrefix;
            _url = url;
        }
    }
}
