/*
 * WCF service contract for managing the image URLs recorded against a site prefix and page
 * identity: adding them in bulk, replacing, listing, clearing or removing them. It also resolves a
 * URL for a given width and height. The operations are exposed under the contract name
 * UsedImagesService.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ImageVault.Services
{
    [ServiceContract(Name = "UsedImagesService", Namespace = "http://ImageVault.example/Services/Contract/v1")]
    public interface IUsedImagesService
    {

        [OperationContract]
        bool AddUsedImagesInfo(string sitePrefix,
                               Dictionary<string, IEnumerable<string>> usedImagesInfo);

        [OperationContract]
        bool UpdateUsedImagesInfo(string sitePrefix,
                                  string pageIdentity,
                                  IEnumerable<string> imageUrls);

        /// <summary>
        /// Returns string lists keyed by string, the same shape that AddUsedImagesInfo takes as
        /// input.
        /// </summary>
        [OperationContract]
        Dictionary<string, List<string>> GetUsedImages(string sitePrefix,
                                                       string pageIdentity);

        [OperationContract]
        bool ClearUsedImagesInfo(string sitePrefix, string pageIdentity);

        [OperationContract]
        bool RemoveUsedImagesInfo(string sitePrefix,
                                  string pageIdentity,
                                  IEnumerable<string> imageUrls);

        [OperationContract]
        string GetNewUrl(string url, int width, int height);
    }
}
