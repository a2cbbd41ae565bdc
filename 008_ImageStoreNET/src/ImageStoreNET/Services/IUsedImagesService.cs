using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Services{
    /// <summary>
    /// Service interface for management of IS_UsedImages
    /// </summary>
    public interface IUsedImagesService{
        /// <summary>
        /// Inserts new used images in the IS_UsedImages table, preserving the links between the
        /// DataObjects and the Links, if such a link already exist. Also deletes old links not in the <code>imageUrls</code>
        /// parameter for the DataObject.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        /// <returns>Can return false if one or more of the urls can't be parsed to a <code>UrlBuilder</code> object.
        /// But will try to add the other images if possible.
        /// </returns>
        /// <seealso cref="UpdateUsedImagesInfo(string,string,UsedImageList)"/>
        bool UpdateUsedImagesInfo(string sitePrefix, string pageIdentity, IEnumerable<String> imageUrls);

        /// <summary>
        /// Inserts new used images in the IS_UsedImages table, preserving the links between the
        /// DataObjects and the Links, if such a link already exist. Also deletes old links not in the <code>imageUrls</code>
        /// parameter for the DataObject.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        /// <seealso cref="UpdateUsedImagesInfo(string,string,IEnumerable&lt;string&gt;)"/>
        bool UpdateUsedImagesInfo(string sitePrefix, string pageIdentity, UsedImageList usedImages);

        /// <summary>
        /// Remove all the used images registered for the DataObject from the IS_UsedImages table.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        bool ClearUsedImagesInfo(string sitePrefix, string pageIdentity);
        
        /// <summary>
        /// Removes the data object from the IS_UsedImages database table
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        bool RemoveUsedImagesInfo(int dataObjectId);

        /// <summary>
        /// Takes a whole UsedImageList rather than one DataObject id. Unlike RemoveUsedImagesInfo,
        /// it returns nothing, so callers cannot tell from the result whether the removal
        /// succeeded. Callers that need that outcome have to use the bool-returning members
        /// instead.
        /// </summary>
        void TryRemoveUsedImagesInfo(UsedImageList usedImages);

        /// <summary>
        /// Gets all the info about images on any page or news articles, that has the DataObject with id=dataObject_id, 
        /// compiled in UsedImage objects in the UsedImageList object usedImages.
        /// 
        /// <para>This function uses a database using the IS_UsedImages table.</para>
        /// </summary>
        /// <seealso cref="GetUsedImagesOnPage(string,string,UsedImageList)"/>
        /// <seealso cref="GetUsageOfImage(int,UsedImageList,UsedImageType)"/>
        bool GetUsageOfImage(int dataObject_id, UsedImageList usedImages);

        /// <summary>
        /// Gets all the info about images on any page or news articles, that has the DataObject with id=dataObject_id, 
        /// compiled in UsedImage objects in the UsedImageList object usedImages.
        /// 
        /// <para>This function uses a database using the IS_UsedImages table.</para>
        /// </summary>
        /// <seealso cref="GetUsedImagesOnPage(string,string,UsedImageList)"/>
        /// <seealso cref="GetUsageOfImage(int,UsedImageList)"/>
        bool GetUsageOfImage(int dataObject_id, UsedImageList usedImages, UsedImageType usedImageType);

        /// <summary>
        /// Checks compares the url built form the image id with the ones regestered in the IS_UsedImages database table.
        /// The <code>GetDataObject</code> will return null for <param name="dataObject_id"></param> if image is not used.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        /// <seealso cref="GetUsageOfImage(int,UsedImageList,UsedImageType)"/>
        bool IsImageInUse(int dataObject_id);

    }
}
