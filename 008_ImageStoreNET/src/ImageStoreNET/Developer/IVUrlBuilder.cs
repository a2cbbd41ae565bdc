using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Developer
{
	/// <summary>
	/// Use this class to build and parse Image Store URLs
	/// </summary>
	public class IVUrlBuilder
	{
		/// <summary>
		/// Every property reads and writes through this instance; this class keeps no state of its
		/// own.
		/// </summary>
		UrlBuilder _urlBuilder;

		/// <summary>
		/// Id of the file to retrieve
		/// </summary>
		public int Id
		{
			get
			{
				return _urlBuilder.Id;
			}
			set
			{
				_urlBuilder.Id = value;
			}
		}
		
		/// <summary>
		/// Width in pixels
		/// </summary>
		public int Width
		{
			get
			{
				return _urlBuilder.Width;
			}
			set
			{
				_urlBuilder.Width = value;
			}
		}

		/// <summary>
		/// Height in pixels
		/// </summary>
		public int Height
		{
			get
			{
				return _urlBuilder.Height;
			}
			set
			{
				_urlBuilder.Height = value;
			}
		}

		/// <summary>
		/// Whether to preserve the aspect ratio
		/// </summary>
		public bool PreserveAspectRatio
		{
			get
			{
				return _urlBuilder.PreserveAspectRatio;
			}
			set
			{
				_urlBuilder.PreserveAspectRatio = value;
			}
		}

		/// <summary>
		/// The compression quality
		/// </summary>
		public int CompressionQuality
		{
			get
			{
				return _urlBuilder.CompressionQuality;
			}
			set
			{
				_urlBuilder.CompressionQuality = value;
			}
		}
		
		/// <summary>
		/// The filename (without extension) to copy the image to
		/// </summary>
		public string Filename
		{
			get
			{
				return _urlBuilder.Filename;
			}
			set
			{
				_urlBuilder.Filename = value;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public IVUrlBuilder()
		{
			_urlBuilder = new UrlBuilder();
		}

		/// <summary>
		/// Wraps an already parsed builder, so ParseUrl keeps the parsed values instead of the
		/// defaults of a new UrlBuilder.
		/// </summary>
		private IVUrlBuilder(UrlBuilder ub)
		{
			_urlBuilder = ub;
		}

		/// <summary>
		/// Returns the url
		/// </summary>
		/// <returns>The url</returns>
		public override string ToString()
		{
			return _urlBuilder.ToString();
		}

		/// <summary>
		/// Tries to parse an URL into a UrlBuilder object
		/// </summary>
		/// <param name="url">The URL to parse</param>
		/// <returns>A new IVUrlBuilder object, or null if the URL could not be parsed</returns>
		public static IVUrlBuilder ParseUrl(string url)
		{
			UrlBuilder ub = UrlBuilder.ParseUrl(url);
			// An unparseable URL is returned as null rather than as an empty wrapper.
			if (ub == null)
				return null;
			return new IVUrlBuilder(ub);
		}

		/// <summary>
		/// Returns an URL that can be used to download the specified file
		/// </summary>
		/// <param name="fileId">Id of the file to download</param>
		/// <returns>The download url</returns>
		public static string GetDownloadUrl(int fileId)
		{
			UrlBuilder ub = new UrlBuilder();
			// Only the id and the Download scope are set; all other values stay at the defaults of
			// a new UrlBuilder.
			ub.Id = fileId;
			ub.AddImageScope(Classes.Handlers.ImageScopes.Download);
			return ub.ToString();
		}
	}
}
