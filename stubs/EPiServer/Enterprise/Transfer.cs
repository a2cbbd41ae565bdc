// Stand-in for EPiServer CMS 4.6/5 (not the real product): page export and import (mirroring). The exporter
// copies a page tree, raises a property event for each property (where handlers may change the stored value
// and add files) and then Exporting; the importer saves such pages again under a new parent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer.Core.Transfer
{
	/// <summary>
	/// The export or import under way: the files it carries along.
	/// </summary>
	public interface IPageTransferContext
	{
		IList<string> Files { get; }
		void AddFile(string virtualPath);
	}

	public delegate void TransformPropertyEventHandler(object sender, TransformPropertyEventArgs e);

	/// <summary>
	/// A property on its way out or in: PropertySource is its stored form, which handlers may change.
	/// </summary>
	public class TransformPropertyEventArgs : EventArgs
	{
		private readonly RawProperty _propertySource;
		private readonly PageData _page;

		public TransformPropertyEventArgs(RawProperty propertySource, PageData page)
		{
			_propertySource = propertySource;
			_page = page;
		}

		public RawProperty PropertySource
		{
			get { return _propertySource; }
		}

		public PageData Page
		{
			get { return _page; }
		}
	}
}

namespace EPiServer.Core.Transfer.PropertyXhtmlTransform
{
	/// <summary>
	/// Carries the site's own files that links point at along with the transfer.
	/// </summary>
	public class LinkReplacer
	{
		private readonly IPageTransferContext _context;

		public LinkReplacer(IPageTransferContext context)
		{
			_context = context;
		}

		/// <summary>
		/// Adds the file a site-relative link points at (if it is one of the site's files) to the transfer;
		/// the link itself stays as it is.
		/// </summary>
		public string ExportLinksAndAddFiles(string link)
		{
			if (link != null && EPiServer.FileSystem.UnifiedFileSystem.GetFile(link, AccessLevel.NoAccess) != null)
			{
				int query = link.IndexOfAny(new char[] { '?', '#' });
				_context.AddFile(query >= 0 ? link.Substring(0, query) : link);
			}
			return link;
		}
	}
}

namespace EPiServer.SpecializedProperties
{
	/// <summary>
	/// The address of an image.
	/// </summary>
	[Serializable]
	public class PropertyImageUrl : PropertyString
	{
	}

	public delegate string LinkReplaceHandler(string link);

	/// <summary>
	/// HTML text (EPiServer 5).
	/// </summary>
	[Serializable]
	public class PropertyXhtmlString : PropertyLongString
	{
		private static readonly Regex Links = new Regex("(\\s(?:href|src)\\s*=\\s*)(\"[^\"]*\"|'[^']*')", RegexOptions.IgnoreCase);

		/// <summary>
		/// The HTML with each href and src value replaced by what the handler makes of it.
		/// </summary>
		public string ReplaceHtmlLinks(string html, LinkReplaceHandler handler)
		{
			if (String.IsNullOrEmpty(html))
			{
				return html;
			}
			return Links.Replace(html, delegate(Match match)
			{
				string quoted = match.Groups[2].Value;
				char quote = quoted[0];
				string link = System.Web.HttpUtility.HtmlDecode(quoted.Substring(1, quoted.Length - 2));
				string replaced = handler(link);
				return match.Groups[1].Value + quote + System.Web.HttpUtility.HtmlAttributeEncode(replaced) + quote;
			});
		}
	}
}

namespace EPiServer.Enterprise
{
	/// <summary>
	/// Exports a page and the pages below it: DestinationPages are copies whose properties handlers may change.
	/// </summary>
	public class DataExporter : IPageTransferContext
	{
		public static event EventHandler Exporting;
		public static event TransformPropertyEventHandler ExportingProperty;

		private readonly PageDataCollection _destinationPages = new PageDataCollection();
		private readonly List<string> _files = new List<string>();

		public PageDataCollection DestinationPages
		{
			get { return _destinationPages; }
		}

		public IList<string> Files
		{
			get { return _files; }
		}

		public void AddFile(string virtualPath)
		{
			if (!_files.Contains(virtualPath))
			{
				_files.Add(virtualPath);
			}
		}

		/// <summary>
		/// Copies the pages, raises ExportingProperty for each of their properties (a changed stored value is
		/// read back into the copy) and then Exporting.
		/// </summary>
		public void Export(PageReference root)
		{
			AddPage(root);
			foreach (PageData page in _destinationPages)
			{
				foreach (PropertyData property in page.Property)
				{
					if (!property.IsPropertyData || ExportingProperty == null)
					{
						continue;
					}
					RawProperty raw = property.ToRawProperty();
					ExportingProperty(this, new TransformPropertyEventArgs(raw, page));
					if (raw.Value != property.ToRawString())
					{
						property.ParseToSelf(raw.Value);
					}
				}
			}
			if (Exporting != null)
			{
				Exporting(this, EventArgs.Empty);
			}
		}

		private void AddPage(PageReference link)
		{
			_destinationPages.Add(DataFactory.Instance.GetPage(new PageReference(link.ID), AccessLevel.Read));
			foreach (PageData child in DataFactory.Instance.GetChildren(link))
			{
				AddPage(child.PageLink);
			}
		}
	}

	/// <summary>
	/// Imports exported pages as new pages below a parent; ImportingProperty lets handlers change each
	/// property's stored value first.
	/// </summary>
	public class DataImporter : IPageTransferContext
	{
		public static event TransformPropertyEventHandler ImportingProperty;

		private readonly List<string> _files = new List<string>();

		public IList<string> Files
		{
			get { return _files; }
		}

		public void AddFile(string virtualPath)
		{
			if (!_files.Contains(virtualPath))
			{
				_files.Add(virtualPath);
			}
		}

		/// <summary>
		/// Saves the pages (in export order: each after its parent) below the destination and publishes them.
		/// Returns the new reference of each.
		/// </summary>
		public PageReference[] Import(PageDataCollection pages, PageReference destination)
		{
			Dictionary<int, PageReference> newLinks = new Dictionary<int, PageReference>();
			List<PageReference> result = new List<PageReference>();
			foreach (PageData source in pages)
			{
				PageData page = source.Copy();
				PageReference parent;
				if (!newLinks.TryGetValue(source.ParentLink.ID, out parent))
				{
					parent = destination;
				}
				foreach (PropertyData property in page.Property)
				{
					if (!property.IsPropertyData || ImportingProperty == null)
					{
						continue;
					}
					RawProperty raw = property.ToRawProperty();
					ImportingProperty(this, new TransformPropertyEventArgs(raw, page));
					if (raw.Value != property.ToRawString())
					{
						property.ParseToSelf(raw.Value);
					}
				}
				page.PageLink = PageReference.EmptyReference;
				page.ParentLink = new PageReference(parent.ID);
				PageReference link = DataFactory.Instance.Save(page, SaveAction.Publish, AccessLevel.Create);
				newLinks[source.PageLink.ID] = link;
				result.Add(link);
			}
			return result.ToArray();
		}
	}
}
