using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using static EPiServer.Global;
using EPiServer.Security;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using PageData=EPiServer.Core.PageData;

namespace ImageVault.EPiServer4
{
    public class PageImpl : IPage
    {
        public void SavePageNoAccess(PageData pd)
        {
            EPDataFactory.Save(pd, SaveAction.Save, AccessControlList.NoAccess);
        }

        public PageData GetPageNoAccess(PageReference pr)
        {
            return EPDataFactory.GetPage(pr, AccessControlList.NoAccess);
        }

        public int GetCurrentPageId(System.Web.UI.Page page)
        {
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;

            return pageData.PageLink.ID;
        }

        public int GetWorkPageId(System.Web.UI.Page page)
        {
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;

            return pageData.WorkPageID;
        }

        public int GetIntValue(System.Web.UI.Page page, string property)
        {
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;
            PropertyNumber val = pageData.Property[property] as PropertyNumber;

            if (val != null && val.Value != null)
            {
                return (int)val.Value;
            }

            return 0;
        }

        public int GetPageDefinitionID(System.Web.UI.Page page, string property)
        {
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;
            PropertyNumber val = pageData.Property[property] as PropertyNumber;

            return val==null?0:val.PageDefinitionID;


        }


        public string GetAlbumAndName(int fileId)
        {
            IVFileData fileData = IVDataFactory.GetFile(fileId, ImageStoreNET.Developer.Security.IVAccessLevel.IgnoreAccess);

            if(fileData != null)
            {
                return fileData.AlbumName + "/" + fileData.Title + " [" + fileData.Id + "]";
            }
            return null;
        }
    }
}
