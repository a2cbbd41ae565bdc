/*
 * Declares page lookups used around image usage: whether a page is deleted or a system page, page
 * URLs from an int or string id, page name and id from a URL, file existence, and usage text or
 * HTML.
 */
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.CMS.EPiServerInterfaces {
    public interface IPage {
        bool IsPageDeleted(string pageIdentity);
        bool IsSystemPage(string pageIdentity);
        string GetParsedUsageInfo(UsedImage image, bool asHtml);
        UsedImageList SortUsedImages(UsedImageList list);
        string GetPageUrl(int pageId, string lang);
        string GetPageUrl(string pageId, string lang);
        bool UnifiedFileExists(string url);
        string GetPageNameFromUrl(string url);
        int GetPageIdFromUrl(string url);
        string GetFileManagerBrowserUrl(string pageID, string folderID, string parentID);
    }
}
