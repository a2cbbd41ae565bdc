/*
 * Public wrapper over UrlBuilder. Each property reads and writes straight through to one wrapped
 * builder, and ToString returns that builder's URL. Instances come from a new builder or from
 * ParseUrl, which wraps a parsed builder. GetDownloadUrl builds a one-off URL for a file id with
 * the download image scope.
 */
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Developer
{
    public class IVUrlBuilder
    {
        /// <summary>
        /// Set once in a constructor and never replaced, so all property changes build up on this
        /// one builder.
        /// </summary>
        private UrlBuilder _urlBuilder;

        public int Id
        {
            get { return this._urlBuilder.Id; }
            set { this._urlBuilder.Id = value; }
        }

        public int Width
        {
            get { return this._urlBuilder.Width; }
            set { this._urlBuilder.Width = value; }
        }

        public int Height
        {
            get { return this._urlBuilder.Height; }
            set { this._urlBuilder.Height = value; }
        }

        public bool PreserveAspectRatio
        {
            get { return this._urlBuilder.PreserveAspectRatio; }
            set { this._urlBuilder.PreserveAspectRatio = value; }
        }

        public bool UnsharpMask
        {
            get { return this._urlBuilder.UnsharpMask; }
            set { this._urlBuilder.UnsharpMask = value; }
        }

        public int CompressionQuality
        {
            get { return this._urlBuilder.CompressionQuality; }
            set { this._urlBuilder.CompressionQuality = value; }
        }

        public string Filename
        {
            get { return this._urlBuilder.Filename; }
            set { this._urlBuilder.Filename = value; }
        }

        public bool Download
        {
            get { return this._urlBuilder.Download; }
            set { this._urlBuilder.Download = value; }
        }

        public decimal AspectRatio
        {
            get { return this._urlBuilder.AspectRatio; }
            set { this._urlBuilder.AspectRatio = value; }
        }


        public IVUrlBuilder()
        {
            _urlBuilder = UrlBuilder.Create();
        }

        private IVUrlBuilder(UrlBuilder ub)
        {
            _urlBuilder = ub;
        }

        public override string ToString()
        {
            return this._urlBuilder.ToString();
        }

        public static IVUrlBuilder ParseUrl(string url)
        {
            UrlBuilder ub = UrlBuilder.ParseUrl(url);
            // When parsing gives null, null is returned rather than a wrapper over null, which
            // would fail on its first property access.
            if (ub == null)
            {
                return null;
            }

            return new IVUrlBuilder(ub);
        }

        /// <summary>
        /// Needs no wrapper: only the id and the download scope are set, and every other setting
        /// keeps whatever Create gives.
        /// </summary>
        public static string GetDownloadUrl(int fileId)
        {
            UrlBuilder downloadUrl = UrlBuilder.Create();
            downloadUrl.Id = fileId;
            downloadUrl.AddImageScope(ImageScopes.Download);
            return downloadUrl.ToString();
        }
    }
}
