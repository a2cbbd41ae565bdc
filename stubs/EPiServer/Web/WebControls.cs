// Stand-in for EPiServer CMS 4.6/5 (not the real product): the web controls that show page properties
// (EPiServer 4 EPiServer.WebControls.Property, EPiServer 5 EPiServer.Web.WebControls.Property), the EPiServer 5
// property controls and the parse validator of edit mode.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.Web.WebControls;

namespace EPiServer.Web.PropertyControls
{
	/// <summary>
	/// Shows a property (RenderType.Default) or edits it (RenderType.Edit): a text box whose posted text
	/// ApplyEditChanges sets as the value.
	/// </summary>
	public class PropertyDataControl : CompositeControl, IPropertyControl
	{
		private RenderType _renderType = RenderType.Default;
		private PropertyDataCollection _properties;
		private TextBox _edit;

		public PropertyData PropertyData { get; set; }

		public RenderType RenderType
		{
			get { return _renderType; }
			set { _renderType = value; }
		}

		/// <summary>
		/// The other properties of the page, given by InitializeData.
		/// </summary>
		public PropertyDataCollection Properties
		{
			get { return _properties; }
		}

		public virtual void InitializeData(PropertyDataCollection properties)
		{
			_properties = properties;
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Span; }
		}

		protected override void CreateChildControls()
		{
			if (RenderType == RenderType.Edit)
			{
				CreateEditControls();
			}
			else
			{
				CreateDefaultControls();
			}
		}

		public virtual void CreateEditControls()
		{
			_edit = new TextBox();
			_edit.ID = PropertyData.Name;
			_edit.Text = PropertyData.ToRawString();
			if (PropertyData is PropertyLongString)
			{
				_edit.TextMode = TextBoxMode.MultiLine;
				_edit.Rows = 8;
			}
			CopyWebAttributes(_edit);
			Controls.Add(_edit);
			ParseValidator validator = new ParseValidator();
			validator.ControlToValidate = _edit.ID;
			Controls.Add(validator);
		}

		public virtual void CreateDefaultControls()
		{
			Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(PropertyData == null ? "" : PropertyData.ToString())));
		}

		/// <summary>
		/// Takes the posted edit value into the property.
		/// </summary>
		public virtual void ApplyEditChanges()
		{
			if (_edit != null)
			{
				SetValue(_edit.Text);
			}
		}

		void IPropertyControl.ApplyChanges()
		{
			EnsureChildControls();
			ApplyEditChanges();
		}

		/// <summary>
		/// Sets the property's value; a string is parsed by the property type.
		/// </summary>
		protected void SetValue(object value)
		{
			string text = value as string;
			if (text != null)
			{
				PropertyData.ParseToSelf(text);
			}
			else
			{
				PropertyData.Value = value;
			}
		}

		/// <summary>
		/// Copies this control's css class, style and attributes onto the target.
		/// </summary>
		public void CopyWebAttributes(Control target)
		{
			PropertyData.CopyAttributes(this, target);
		}
	}

	public class PropertyStringControl : PropertyDataControl
	{
	}

	public class PropertyNumberControl : PropertyDataControl
	{
	}
}

namespace EPiServer.Web.WebControls
{
	/// <summary>
	/// Checks that the text of the control to validate parses as a value of the property: the property given,
	/// else the one of the enclosing property control. With a property given, a valid text becomes its value.
	/// </summary>
	public class ParseValidator : BaseValidator
	{
		private PropertyData _property;

		public ParseValidator()
		{
			Display = ValidatorDisplay.Dynamic;
			Text = "*";
		}

		public ParseValidator(PropertyData property)
			: this()
		{
			_property = property;
		}

		protected override bool EvaluateIsValid()
		{
			string text = GetControlValidationValue(ControlToValidate);
			PropertyData property = _property;
			for (Control parent = Parent; property == null && parent != null; parent = parent.Parent)
			{
				IPropertyControl owner = parent as IPropertyControl;
				if (owner != null)
				{
					property = owner.PropertyData;
				}
			}
			if (property == null)
			{
				return true;
			}
			try
			{
				object value = property.ParseToObject(text);
				if (_property != null)
				{
					_property.Value = value;
				}
				return true;
			}
			catch (FormatException e)
			{
				ErrorMessage = property.Name + ": " + e.Message;
			}
			catch (OverflowException e)
			{
				ErrorMessage = property.Name + ": " + e.Message;
			}
			return false;
		}
	}

	/// <summary>
	/// Shows the property PropertyName of the current page (EPiServer 5): through the control the property
	/// type makes, in edit mode when EditMode is set.
	/// </summary>
	public class Property : CompositeControl
	{
		private string _propertyName;
		private bool _editMode;
		private PageData _pageData;

		public string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}

		public bool EditMode
		{
			get { return _editMode; }
			set { _editMode = value; }
		}

		/// <summary>
		/// The page shown: set, else the CurrentPage of the page this control is on.
		/// </summary>
		public PageData PageData
		{
			get
			{
				if (_pageData == null && Page is PageBase)
				{
					_pageData = ((PageBase)Page).CurrentPage;
				}
				return _pageData;
			}
			set { _pageData = value; }
		}

		public PropertyData InnerProperty
		{
			get { return PageData == null ? null : PageData.Property[PropertyName]; }
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Span; }
		}

		protected override void CreateChildControls()
		{
			PropertyData property = InnerProperty;
			if (property == null)
			{
				return;
			}
			IPropertyControl control = property.CreatePropertyControl();
			Control asControl = control as Control;
			if (asControl == null)
			{
				Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(property.ToString())));
				return;
			}
			control.PropertyData = property;
			control.RenderType = EditMode ? RenderType.Edit : RenderType.Default;
			EPiServer.Web.PropertyControls.PropertyDataControl dataControl = control as EPiServer.Web.PropertyControls.PropertyDataControl;
			if (dataControl != null && PageData != null)
			{
				dataControl.InitializeData(PageData.Property);
			}
			Controls.Add(asControl);
		}
	}
}

namespace EPiServer.WebControls
{
	/// <summary>
	/// Shows the property PropertyName of the current page (EPiServer 4): the property adds its controls
	/// to this one, in edit mode when EditMode is set.
	/// </summary>
	public class Property : EPiServer.Web.WebControls.Property
	{
		protected override void CreateChildControls()
		{
			PropertyData property = InnerProperty;
			if (property == null)
			{
				return;
			}
			property.InitializeData(Global.EPConfig, PageData.Property);
			property.CreateChildControls(EditMode ? RenderType.EDIT : RenderType.DEFAULT, this);
		}
	}
}
