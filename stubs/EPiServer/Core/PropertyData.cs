// Stand-in for EPiServer CMS 4.6/5 (not the real product): the property types of pages (value, raw string form,
// parsing) and the controls they make for view and edit mode, the EPiServer 4 way (CreateChildControls with a
// render type) and the EPiServer 5 way (CreatePropertyControl).
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Web.PropertyControls;
using EPiServer.Web.WebControls;

namespace EPiServer.Core
{
	/// <summary>
	/// How a property is shown: EPiServer 4 passes the strings EDIT/DEFAULT, EPiServer 5 the objects Edit/Default.
	/// </summary>
	public sealed class RenderType
	{
		public const string EDIT = "edit";
		public const string DEFAULT = "default";

		public static readonly RenderType Default = new RenderType(DEFAULT);
		public static readonly RenderType Edit = new RenderType(EDIT);

		private readonly string _name;

		private RenderType(string name)
		{
			_name = name;
		}

		public override string ToString()
		{
			return _name;
		}
	}

	public enum TableRowLayout
	{
		Default,
		Wide,
		DoubleColumn,
		Horizontally
	}

	/// <summary>
	/// A property that tells the edit form how to lay out its row.
	/// </summary>
	public interface IPropertyFormLayout
	{
		TableRowLayout RowLayout { get; }
	}

	/// <summary>
	/// The control that shows or edits a property (EPiServer 5).
	/// </summary>
	public interface IPropertyControl
	{
		PropertyData PropertyData { get; set; }
		RenderType RenderType { get; set; }
		void ApplyChanges();
	}

	/// <summary>
	/// A property in its stored form: the value as a string and the name of its type.
	/// </summary>
	[Serializable]
	public class RawProperty
	{
		private string _name;
		private string _value;
		private int _pageDefinitionID;
		private bool _isNull;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string DisplayName { get; set; }

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public string TypeName { get; set; }

		public string AssemblyName { get; set; }

		public int PageDefinitionID
		{
			get { return _pageDefinitionID; }
			set { _pageDefinitionID = value; }
		}

		public bool IsNull
		{
			get { return _isNull; }
			set { _isNull = value; }
		}
	}

	/// <summary>
	/// The base of all page properties.
	/// </summary>
	[Serializable]
	public abstract class PropertyData
	{
		/// <summary>
		/// The render type of edit mode, for switch statements in CreateChildControls.
		/// </summary>
		protected const string EditMode = RenderType.EDIT;

		private string _name;
		private int _pageDefinitionID;
		internal bool IsBuiltIn;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public int PageDefinitionID
		{
			get { return _pageDefinitionID; }
			set { _pageDefinitionID = value; }
		}

		public abstract object Value { get; set; }

		public virtual bool IsNull
		{
			get { return Value == null; }
		}

		/// <summary>
		/// True for the page's own properties, false for the built-in ones (PageLink, PageName, ...).
		/// </summary>
		public bool IsPropertyData
		{
			get { return !IsBuiltIn; }
		}

		/// <summary>
		/// Reads the stored form of a value; throws FormatException when the text is no value of this type.
		/// </summary>
		public virtual object ParseToObject(string value)
		{
			return String.IsNullOrEmpty(value) ? null : value;
		}

		public virtual void ParseToSelf(string value)
		{
			Value = ParseToObject(value);
		}

		public virtual string ToRawString()
		{
			return IsNull ? null : Convert.ToString(Value, CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			return IsNull ? String.Empty : Convert.ToString(Value, CultureInfo.CurrentCulture);
		}

		public RawProperty ToRawProperty()
		{
			RawProperty raw = new RawProperty();
			raw.Name = Name;
			raw.DisplayName = Name;
			raw.Value = ToRawString();
			raw.IsNull = IsNull;
			raw.TypeName = GetType().FullName;
			raw.AssemblyName = GetType().Assembly.GetName().Name;
			raw.PageDefinitionID = PageDefinitionID;
			return raw;
		}

		public virtual PropertyData Copy()
		{
			return (PropertyData)MemberwiseClone();
		}

		/// <summary>
		/// Called before the property is shown, with the site settings and the other properties of the page.
		/// </summary>
		public virtual void InitializeData(ApplicationConfiguration config, PropertyDataCollection properties)
		{
		}

		/// <summary>
		/// EPiServer 4: adds the controls that show the property (or edit it, for RenderType.EDIT) to the container.
		/// Edit mode gives a text box named after the property, checked and read back by a parse validator.
		/// </summary>
		public virtual void CreateChildControls(string renderType, Control container)
		{
			if (renderType == EditMode)
			{
				TextBox edit = new TextBox();
				edit.ID = Name;
				edit.Text = ToRawString();
				CopyWebAttributes(container, edit);
				container.Controls.Add(edit);
				container.Controls.Add(CreateParseValidator(edit));
			}
			else
			{
				container.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(ToString())));
			}
		}

		/// <summary>
		/// EPiServer 5: the control that shows or edits the property.
		/// </summary>
		public virtual IPropertyControl CreatePropertyControl()
		{
			return new PropertyDataControl();
		}

		/// <summary>
		/// A validator for the edit control: a posted text that parses becomes the value of this property.
		/// </summary>
		protected Control CreateParseValidator(Control control)
		{
			ParseValidator validator = new ParseValidator(this);
			validator.ID = control.ID + "_parse";
			validator.ControlToValidate = control.ID;
			validator.Display = ValidatorDisplay.Dynamic;
			validator.Text = "*";
			return validator;
		}

		/// <summary>
		/// Copies the css class, style and attributes of the container (a web control) onto the target.
		/// </summary>
		protected void CopyWebAttributes(Control container, Control target)
		{
			CopyAttributes(container, target);
		}

		internal static void CopyAttributes(Control from, Control target)
		{
			WebControl source = from as WebControl;
			IAttributeAccessor accessor = target as IAttributeAccessor;
			if (source == null || accessor == null)
			{
				return;
			}
			WebControl webTarget = target as WebControl;
			if (webTarget != null)
			{
				if (source.CssClass.Length > 0)
				{
					webTarget.CssClass = source.CssClass;
				}
				foreach (string key in source.Style.Keys)
				{
					webTarget.Style[key] = source.Style[key];
				}
			}
			foreach (string key in source.Attributes.Keys)
			{
				accessor.SetAttribute(key, source.Attributes[key]);
			}
		}

		public static string Translate(string key)
		{
			return LanguageManager.Instance.Translate(key);
		}

		/// <summary>
		/// A new property fit for the value (for PageData[name] = value on a name the page lacks).
		/// </summary>
		internal static PropertyData CreateFor(object value)
		{
			if (value is int)
			{
				return new PropertyNumber();
			}
			if (value is bool)
			{
				return new PropertyBoolean();
			}
			if (value is PageReference)
			{
				return new PropertyPageReference();
			}
			string text = value as string;
			if (text != null && text.Length > 255)
			{
				return new PropertyLongString();
			}
			return new PropertyString();
		}
	}

	[Serializable]
	public class PropertyString : PropertyData
	{
		private string _value;

		public PropertyString()
		{
		}

		public PropertyString(string value)
		{
			_value = value;
		}

		public string String
		{
			get { return _value; }
			set { _value = String.IsNullOrEmpty(value) ? null : value; }
		}

		public override object Value
		{
			get { return _value; }
			set { String = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture); }
		}

		public override IPropertyControl CreatePropertyControl()
		{
			return new PropertyStringControl();
		}
	}

	[Serializable]
	public class PropertyLongString : PropertyData
	{
		private string _value;

		public PropertyLongString()
		{
		}

		public PropertyLongString(string value)
		{
			_value = value;
		}

		public string LongString
		{
			get { return _value; }
			set { _value = String.IsNullOrEmpty(value) ? null : value; }
		}

		public override object Value
		{
			get { return _value; }
			set { LongString = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture); }
		}

		public override void CreateChildControls(string renderType, Control container)
		{
			base.CreateChildControls(renderType, container);
			if (renderType == EditMode)
			{
				foreach (Control control in container.Controls)
				{
					TextBox edit = control as TextBox;
					if (edit != null && edit.ID == Name)
					{
						edit.TextMode = TextBoxMode.MultiLine;
						edit.Rows = 8;
					}
				}
			}
		}

		public override IPropertyControl CreatePropertyControl()
		{
			return new PropertyStringControl();
		}
	}

	[Serializable]
	public class PropertyNumber : PropertyData
	{
		private int _number;
		private bool _isNull = true;

		public PropertyNumber()
		{
		}

		public PropertyNumber(int number)
		{
			Number = number;
		}

		/// <summary>
		/// The number (0 when the property is empty); setting it fills the property.
		/// </summary>
		public int Number
		{
			get { return _number; }
			set
			{
				_number = value;
				_isNull = false;
			}
		}

		public override bool IsNull
		{
			get { return _isNull; }
		}

		public override object Value
		{
			get { return _isNull ? null : (object)_number; }
			set
			{
				if (value == null || (value is string && ((string)value).Trim().Length == 0))
				{
					_number = 0;
					_isNull = true;
				}
				else if (value is string)
				{
					Number = (int)ParseToObject((string)value);
				}
				else
				{
					Number = Convert.ToInt32(value, CultureInfo.InvariantCulture);
				}
			}
		}

		public override object ParseToObject(string value)
		{
			if (String.IsNullOrEmpty(value) || value.Trim().Length == 0)
			{
				return null;
			}
			return Int32.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public override IPropertyControl CreatePropertyControl()
		{
			return new PropertyNumberControl();
		}
	}

	[Serializable]
	public class PropertyBoolean : PropertyData
	{
		private bool _value;

		public PropertyBoolean()
		{
		}

		public PropertyBoolean(bool value)
		{
			_value = value;
		}

		public bool Boolean
		{
			get { return _value; }
			set { _value = value; }
		}

		public override bool IsNull
		{
			get { return !_value; }
		}

		public override object Value
		{
			get { return _value; }
			set { _value = value != null && (value is string ? (bool)ParseToObject((string)value) : Convert.ToBoolean(value, CultureInfo.InvariantCulture)); }
		}

		public override object ParseToObject(string value)
		{
			return !String.IsNullOrEmpty(value) && (String.Compare(value, "true", true) == 0 || value == "1" || String.Compare(value, "on", true) == 0);
		}
	}

	[Serializable]
	public class PropertyPageReference : PropertyData
	{
		private PageReference _pageLink;

		public PropertyPageReference()
		{
		}

		public PropertyPageReference(PageReference pageLink)
		{
			PageLink = pageLink;
		}

		public PageReference PageLink
		{
			get { return _pageLink; }
			set { _pageLink = value != null && value.IsValue() ? value : null; }
		}

		public override object Value
		{
			get { return _pageLink; }
			set { PageLink = value is string ? (PageReference)ParseToObject((string)value) : (PageReference)value; }
		}

		public override object ParseToObject(string value)
		{
			PageReference link = PageReference.Parse(value);
			if (!String.IsNullOrEmpty(value) && !link.IsValue())
			{
				throw new FormatException("'" + value + "' is no page reference");
			}
			return link.IsValue() ? link : null;
		}
	}
}
