using System;
using System.IO;
using System.Xml;
using Se.AlteTec.Xml;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// Merges configuration into a web site's web.config.
	/// </summary>
	public class WebConfigurationUtil
	{
		/// <summary>
		/// The attributes that tell elements of one name apart, e.g. &lt;add key="..."&gt; in appSettings.
		/// </summary>
		private static readonly string[] IdentityAttributes = new string[] { "key", "name", "path", "verb" };

		private string _fileName;

		public WebConfigurationUtil(string fileName)
		{
			_fileName = fileName;
		}

		public string FileName
		{
			get { return _fileName; }
		}

		/// <summary>
		/// Merges the elements below data into the file's configuration element; see MergeXmlData(XmlElement, ElementInsertPosition).
		/// </summary>
		public void MergeXmlData(XmlElement data)
		{
			MergeXmlData(data, ElementInsertPosition.Default);
		}

		/// <summary>
		/// Merges the elements below data into the file's configuration element (the file is made if missing). An
		/// element that the file has (same name and identity attributes) gets the attributes and the elements of the
		/// new one; one that it lacks is added at position among its siblings, configSections always first.
		/// </summary>
		public void MergeXmlData(XmlElement data, ElementInsertPosition position)
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(_fileName))
			{
				doc.Load(_fileName);
			}
			else
			{
				// The save below then creates the file with this root.
				doc.LoadXml("<?xml version=\"1.0\"?><configuration />");
			}
			MergeChildren(doc.DocumentElement, data, position);
			doc.Save(_fileName);
		}

		private static void MergeChildren(XmlElement target, XmlElement source, ElementInsertPosition position)
		{
			XmlNode previous = null;
			foreach (XmlNode node in source.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
				{
					continue;
				}
				XmlElement match = FindElement(target, element);
				if (match != null)
				{
					foreach (XmlAttribute attribute in element.Attributes)
					{
						// Attributes are added or overwritten; attributes found only on the
						// existing element are kept.
						match.SetAttribute(attribute.LocalName, attribute.NamespaceURI, attribute.Value);
					}
					if (HasElements(element))
					{
						MergeChildren(match, element, position);
					}
					else if (element.InnerText.Length > 0)
					{
						match.InnerText = element.InnerText;
					}
				}
				else
				{
					// A deep import is needed because the source element belongs to another
					// document.
					XmlNode copy = target.OwnerDocument.ImportNode(element, true);
					if (element.LocalName == "configSections")
					{
						// configSections goes first because the .NET configuration system requires
						// it as the first child of configuration.
						target.PrependChild(copy);
					}
					else if (position == ElementInsertPosition.First)
					{
						// previous keeps First-position inserts in source order: the first goes
						// after configSections or at the top, and each later one goes after the
						// one before it.
						XmlNode after = previous != null ? previous : target["configSections"];
						if (after != null)
						{
							target.InsertAfter(copy, after);
						}
						else
						{
							target.PrependChild(copy);
						}
						previous = copy;
					}
					else
					{
						target.AppendChild(copy);
					}
				}
			}
		}

		private static XmlElement FindElement(XmlElement parent, XmlElement like)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null || element.LocalName != like.LocalName)
				{
					continue;
				}
				bool same = true;
				foreach (string name in IdentityAttributes)
				{
					// Only identity attributes present on the new element are compared. An element
					// with none of them matches the first sibling of the same name, and <add
					// key="a"/> matches <add key="a" value="x"/>.
					if (like.HasAttribute(name) && element.GetAttribute(name) != like.GetAttribute(name))
					{
						same = false;
					}
				}
				if (same)
				{
					return element;
				}
			}
			return null;
		}

		private static bool HasElements(XmlElement element)
		{
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node is XmlElement)
				{
					return true;
				}
			}
			return false;
		}
	}
}
