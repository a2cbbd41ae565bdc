// Stand-in for EPiServer CMS 4.6/5 (not the real product): the plug-in attributes and a locator that finds the
// classes carrying them in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EPiServer.PlugIn
{
	/// <summary>
	/// The base of the plug-in attributes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public abstract class PlugInAttribute : Attribute
	{
		public string DisplayName { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Where the translated display name and description are in the language files
		/// (LanguagePath + "/displayname", + "/description").
		/// </summary>
		public string LanguagePath { get; set; }
	}

	[Flags]
	public enum PlugInArea
	{
		None = 0,
		EditPanel = 1,
		AdminMenu = 2,
		ActionWindow = 4
	}

	/// <summary>
	/// A user control or page shown in edit or admin mode.
	/// </summary>
	public class GuiPlugInAttribute : PlugInAttribute
	{
		public string Url { get; set; }

		public PlugInArea Area { get; set; }
	}

	/// <summary>
	/// A class whose static Execute() the scheduler runs.
	/// </summary>
	public class ScheduledPlugInAttribute : PlugInAttribute
	{
	}

	/// <summary>
	/// A property type that page types can use.
	/// </summary>
	public class PageDefinitionTypePlugInAttribute : PlugInAttribute
	{
	}

	/// <summary>
	/// A class found by the locator, and the attribute it carries.
	/// </summary>
	public class PlugInDescriptor
	{
		private readonly Type _plugInType;
		private readonly PlugInAttribute _attribute;

		public PlugInDescriptor(Type plugInType, PlugInAttribute attribute)
		{
			_plugInType = plugInType;
			_attribute = attribute;
		}

		public Type PlugInType
		{
			get { return _plugInType; }
		}

		public PlugInAttribute Attribute
		{
			get { return _attribute; }
		}
	}

	public class PlugInLocator
	{
		/// <summary>
		/// The classes of the loaded assemblies that carry the attribute type (or one derived from it).
		/// </summary>
		public static PlugInDescriptor[] Search(Type attributeType)
		{
			List<PlugInDescriptor> found = new List<PlugInDescriptor>();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				catch (Exception)
				{
					continue;
				}
				foreach (Type type in types)
				{
					if (type == null || !type.IsClass)
					{
						continue;
					}
					object[] attributes;
					try
					{
						attributes = type.GetCustomAttributes(attributeType, false);
					}
					catch (Exception)
					{
						continue;
					}
					foreach (object attribute in attributes)
					{
						found.Add(new PlugInDescriptor(type, (PlugInAttribute)attribute));
					}
				}
			}
			return found.ToArray();
		}
	}
}
