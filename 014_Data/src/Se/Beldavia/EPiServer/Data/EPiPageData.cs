/*
 * Wraps an EPiServer PageData, either given directly or fetched by page and work ID. It exposes
 * the page's IDs, name and link, and its version status both as an enum and as translated text.
 */
using System;
using EPiServer.Core;
using static EPiServer.Global;

namespace Se.Beldavia.EPiServer.Data
{
    public class EPiPageData
    {
        private PageData _pageData;

        public PageData PageData
        {
            get { return _pageData; }
        }

        public int WorkPageId
        {
            get
            {
                return PageData.PageLink.WorkID;
            }
        }

        public int PageId
        {
            get
            {
                return PageData.PageLink.ID;
            }
        }

        public string PageName
        {
            get
            {
                return PageData.PageName;
            }
        }

        public string PageLinkUrl
        {
            get
            {
                return PageData.LinkURL;
            }
        }

        public VersionStatus VersionStatus
        {
            get
            {
                int versionStatusId = 0;
                // A missing or non-numeric PageWorkStatus property yields status 0.
                PropertyNumber versionStatusNumber = PageData.Property["PageWorkStatus"] as PropertyNumber;
                if (versionStatusNumber != null )
                {
                    versionStatusId = versionStatusNumber.Number; ;
                }
                return (VersionStatus)versionStatusId;
            }
        }

        public string VersionStatusTranslatedName
        {
            get
            {
                // The translation key is built from the lowercased enum name, so a status named X
                // looks up "/versionstatus/x".
                return EPLang.Translate("/versionstatus/" + VersionStatus.ToString().ToLower());
            }
        }

        public EPiPageData(PageData pageData)
        {
            this._pageData = pageData;
        }

        /// <summary>
        /// Loads the page through EPDataFactory using a PageReference built from both IDs; the
        /// other properties read PageData without a null check.
        /// </summary>
        public EPiPageData(int pageId, int workPageId)
        {
            PageReference currentPage = new PageReference(pageId, workPageId);
            _pageData = EPDataFactory.GetPage(currentPage);
        }
    }
}
