/*
 * Script-callable web service that builds image URLs for the browser. GetLink returns one URL for
 * one object, and the thumbnail methods wrap UrlFactory. GetImageLinks and GetThumbnailLinks load
 * the requested objects through GetImages. They pair each object with its target URL, alt text and
 * a second URL, all produced by UrlBuilder instances whose Id is changed per object.
 */
using System.ComponentModel;
using System.Linq;
using System.Web.Script.Services;
using System.Web.Services;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;

namespace ImageStoreNET.WS.Ajax
{
  [WebService(Namespace = "http://tempuri.org/")]
  [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
  [ToolboxItem(false)]
  [ScriptService]
  public class AjaxLinkService : AjaxBaseService
  {
    /// <summary>
    /// Cache filled by the first GetImages call on this service instance.
    /// </summary>
    private DataObjectList _images;

    [WebMethod]
    public string GetLink(int dataObjectId, int width, int height, int conversionFormatId, bool isDownload, ConversionFormatTypes type, ImageScopes scope)
    {
      // Single-link builder: every argument is set on a fresh UrlBuilder, and its string form is
      // the URL.
      UrlBuilder ub = UrlBuilder.Create();
      ub.Id = dataObjectId;
      ub.Width = StringUtil.ToInt32(width);
      ub.Height = StringUtil.ToInt32(height);
      ub.ConversionFormatId = StringUtil.ToInt32(conversionFormatId);
      ub.ConversionFormatType = type;
      ub.Download = isDownload;
      ub.AddImageScope(scope);
      return ub.ToString();
    }

    [WebMethod]
    public string GetSmallThumbnailImage(string url)
    {
      return UrlFactory.GetSmallThumbnailUrl(url);
    }

    [WebMethod]
    public string GetBigThumbnailImage(string url)
    {
      return UrlFactory.GetBigThumbnailUrl(url);
    }

    [WebMethod]
    public string GetSmallThumbnailImageById(int id)
    {
      return UrlFactory.GetSmallThumbnailUrl(id);
    }

    [WebMethod]
    public string GetBigThumbnailImageById(int id)
    {
      return UrlFactory.GetBigThumbnailUrl(id);
    }

    [WebMethod]
    public ImageLinks[] GetImageLinks(int[] dataObjectIds, int width, int height, int conversionFormatId, bool download)
    {
      // Creates return value objects, one per dataObjectId
      var retVal = new ImageLinks[dataObjectIds.Count()];

      // One builder is shared by all objects and only Id changes in the loop, so width, height,
      // format and download apply to every link.
      var ub = UrlBuilder.Create();
      ub.Width = width;
      ub.Height = height;
      ub.ConversionFormatId = conversionFormatId;
      ub.Download = download;

      // A second builder set to the link-icon scope gives each entry its icon URL.
      var linkIcon = UrlBuilder.Create();
      linkIcon.AddImageScope(ImageScopes.LinkIconImage);

      // Get all images and loop through them, creating an ImageLinks object for each one.
      int count = 0;
      // Objects that GetImages could not load are skipped, so results are packed at the front. Ids
      // [3, 7, 9] with 7 missing give [link 3, link 9, null].
      foreach (DataObject dataObject in GetImages(dataObjectIds))
      {
        ub.Id = dataObject.Id;
        linkIcon.Id = dataObject.Id;
        retVal[count] = new ImageLinks(ub.ToString(), dataObject.AltText, linkIcon.ToString());
        count++;
      }

      return retVal;
    }

    [WebMethod]
    public ImageLinks[] GetThumbnailLinks(int[] dataObjectIds, int thumbnailWidth, int thumbnailHeight, int thumbnailFormatId, int targetWidth, int targetHeight, int targetFormatId, bool targetDownload)
    {
      // Creates return value objects, one per dataObjectId
      var retVal = new ImageLinks[dataObjectIds.Count()];

      // Creats the target UrlBuilder object
      var targetUb = UrlBuilder.Create();
      targetUb.Width = StringUtil.ToInt32(targetWidth);
      targetUb.Height = StringUtil.ToInt32(targetHeight);
      targetUb.ConversionFormatId = StringUtil.ToInt32(targetFormatId);
      targetUb.Download = targetDownload;
      // Non-download targets are forced to the web-safe format type; download targets leave the
      // type unset here.
      if (!targetDownload) targetUb.ConversionFormatType = ConversionFormatTypes.WebSafe;

      // Creates thumbnail link builder
      var thumbnailUrlBuilder = UrlBuilder.Create();
      thumbnailUrlBuilder.Width = StringUtil.ToInt32(thumbnailWidth);
      thumbnailUrlBuilder.Height = StringUtil.ToInt32(thumbnailHeight);
      thumbnailUrlBuilder.ConversionFormatId = StringUtil.ToInt32(thumbnailFormatId);

      // this link should alway be a webimage
      thumbnailUrlBuilder.ConversionFormatType = ConversionFormatTypes.WebSafe;

      // Get all images and loop through them, creating an ImageLinks object for each one.
      int count = 0;
      // As in GetImageLinks, missing objects leave trailing null entries, and indices follow the
      // loaded order rather than input position.
      foreach (DataObject dataObject in GetImages(dataObjectIds))
      {
        targetUb.Id = dataObject.Id;
        thumbnailUrlBuilder.Id = dataObject.Id;
        retVal[count] = new ImageLinks(targetUb.ToString(), dataObject.AltText, thumbnailUrlBuilder.ToString());
        count++;
      }

      return retVal;
    }

    /// <summary>
    /// Loads each id through the data factory and keeps only objects that are found and non-null,
    /// in input order. The list is built once per instance, so later calls on the same instance
    /// return it unchanged whatever ids they pass.
    /// </summary>
    protected DataObjectList GetImages(int[] dataObjectIds)
    {
      if (_images == null)
      {
        _images = new DataObjectList();
        foreach (int dataObjectId in dataObjectIds)
        {
          DataObject dataObject;
          if (DataFactory.Instance.GetDataObject(dataObjectId, out dataObject))
          {
            if (dataObject != null) _images.Add(dataObject);
          }
        }
      }
      return _images;
    }

  }
}
