/*
 * Result item returned to script callers: the target URL, the alt text and a second URL, exposed
 * under these field names.
 */
namespace ImageStoreNET.WS.Ajax
{
  public class ImageLinks
  {
    public string Url;
    public string alt;
    public string linkIconUrl;

    public ImageLinks(string url, string alt, string linkIconUrl)
    {
      Url = url;
      this.alt = alt;
      this.linkIconUrl = linkIconUrl;
    }
  }
}
