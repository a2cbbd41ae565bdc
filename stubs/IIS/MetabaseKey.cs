// Stand-in for the IIS metabase (not the real product), which IIS keeps on Windows and ADSI reads as "IIS://<server>/W3SVC":
// the web service's keys, its sites (IIsWebServer), their bindings and virtual directories (IIsWebVirtualDir), kept in an
// XML file named by the environment variable IV_IIS_METABASE (default ~/.imagevault-iis.xml).
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace IIS.Metabase
{
	/// <summary>
	/// One key of the metabase, e.g. /LM/W3SVC/1/ROOT: its schema class and its properties. The file is read on each
	/// look-up and written on each change, as the metabase is shared by every program on the machine.
	/// </summary>
	public class MetabaseKey
	{
		public const string FileVariable = "IV_IIS_METABASE";

		private string _path;
		private string _schemaClassName;

		private MetabaseKey(string path, string schemaClassName)
		{
			_path = path;
			_schemaClassName = schemaClassName;
		}

		/// <summary>
		/// The file that holds the metabase.
		/// </summary>
		public static string FileName
		{
			get
			{
				string fileName = Environment.GetEnvironmentVariable(FileVariable);
				if (fileName == null || fileName.Length == 0)
				{
					fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".imagevault-iis.xml");
				}
				return fileName;
			}
		}

		/// <summary>
		/// Opens the key at path ("/LM/W3SVC/1"), or returns null if there is none.
		/// </summary>
		public static MetabaseKey Open(string path)
		{
			XmlElement element = Find(Load(), path);
			if (element == null)
			{
				return null;
			}
			return new MetabaseKey(path.TrimEnd('/'), element.LocalName);
		}

		public string Path
		{
			get { return _path; }
		}

		public string Name
		{
			get { return _path.Substring(_path.LastIndexOf('/') + 1); }
		}

		public string SchemaClassName
		{
			get { return _schemaClassName; }
		}

		/// <summary>
		/// A property of the key, null when it is not set.
		/// </summary>
		public string this[string property]
		{
			get
			{
				XmlAttribute attribute = Element(Load()).Attributes[property];
				return attribute == null ? null : attribute.Value;
			}
			set
			{
				XmlDocument doc = Load();
				if (value == null)
				{
					Element(doc).RemoveAttribute(property);
				}
				else
				{
					Element(doc).SetAttribute(property, value);
				}
				Save(doc);
			}
		}

		public MetabaseKey[] Children
		{
			get
			{
				ArrayList children = new ArrayList();
				foreach (XmlNode node in Element(Load()).ChildNodes)
				{
					if (node is XmlElement)
					{
						children.Add(new MetabaseKey(_path + "/" + ((XmlElement)node).GetAttribute("Name"), node.LocalName));
					}
				}
				return (MetabaseKey[])children.ToArray(typeof(MetabaseKey));
			}
		}

		/// <summary>
		/// Adds a key of the given schema class below this one.
		/// </summary>
		public MetabaseKey AddChild(string name, string schemaClassName)
		{
			if (name.IndexOf('/') != -1 || name.Length == 0)
			{
				throw new ArgumentException("Illegal key name " + name, "name");
			}
			XmlDocument doc = Load();
			if (Find(doc, _path + "/" + name) != null)
			{
				throw new InvalidOperationException("The key " + _path + "/" + name + " already exists");
			}
			XmlElement child = doc.CreateElement(schemaClassName);
			child.SetAttribute("Name", name);
			Element(doc).AppendChild(child);
			Save(doc);
			return new MetabaseKey(_path + "/" + name, schemaClassName);
		}

		private XmlElement Element(XmlDocument doc)
		{
			XmlElement element = Find(doc, _path);
			if (element == null)
			{
				throw new InvalidOperationException("The key " + _path + " has been removed");
			}
			return element;
		}

		private static XmlElement Find(XmlDocument doc, string path)
		{
			XmlElement element = doc.DocumentElement;
			foreach (string name in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				XmlElement found = null;
				foreach (XmlNode node in element.ChildNodes)
				{
					if (node is XmlElement && String.Compare(((XmlElement)node).GetAttribute("Name"), name, true) == 0)
					{
						found = (XmlElement)node;
						break;
					}
				}
				if (found == null)
				{
					return null;
				}
				element = found;
			}
			return element;
		}

		/// <summary>
		/// Reads the file; a machine without one has a web service without sites.
		/// </summary>
		private static XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(FileName))
			{
				doc.Load(FileName);
			}
			else
			{
				doc.LoadXml("<Metabase><IIsComputer Name=\"LM\"><IIsWebService Name=\"W3SVC\" /></IIsComputer></Metabase>");
			}
			return doc;
		}

		private static void Save(XmlDocument doc)
		{
			doc.Save(FileName);
		}
	}
}
