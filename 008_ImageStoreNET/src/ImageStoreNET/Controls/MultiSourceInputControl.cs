/*
 * Wraps one target input in a two-cell table whose first cell holds a hidden checkbox and an undo
 * image. It also tracks a list of controls paired with value members, each of which binds to a
 * shared data source. Controls must be registered with AddMultiSourceControl before child controls
 * are created, because only the pairs present then get their hidden fields added to the control
 * tree. DataBind pushes DataSource into every pair. At prerender, the pairs' hidden-field and
 * control client ids are written into a script array that is handed to a client-side constructor.
 */
namespace ImageStoreNET.Controls
{
	using System;
	using System.ComponentModel;
	using Se.AlteTec.Web.UI;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Se.AlteTec.Web;

	[
	DefaultProperty("Text"), 
	ToolboxData("<{0}:MultiSourceInputControl runat=server></{0}:MultiSourceInputControl>")
	]
	public class MultiSourceInputControl : JScriptControl, INamingContainer
	{
		private object _dataSource;
		private string _imagePath;
		private Control _targetControl;
		private HtmlTable _layoutFramework;

		private CheckBox enableUpdateCheckbox = null;
		private Image enableUpdateImage = null;
		/// <summary>
		/// Registered pairs are kept in insertion order, and each pair's index becomes its position
		/// in the client script array.
		/// </summary>
		private ControlValueMemberPairList TargetControls = new ControlValueMemberPairList();

		private string _differentValuesBackgroundColor = "#cccccc";
		public string DifferentValuesBackgroundColor
		{
			set 
			{
				_differentValuesBackgroundColor = value;
			}
			get 
			{
				return _differentValuesBackgroundColor;
			}
		}

		/// <summary>
		/// Read-only placeholder text that is copied into each pair when it is registered.
		/// </summary>
		private string _multipleValuesDisplayText = "<********>";
		public string MultipleValuesDisplayText
		{
			get 
			{
				return _multipleValuesDisplayText;
			}
		}


		public MultiSourceInputControl(){}
		
		public object DataSource 
		{
			set 
			{
				_dataSource = value;
			}
			get 
			{
				return _dataSource;
			}
		}

		protected string ImagePath 
		{
			get 
			{
				if (_imagePath == null)
				{
					_imagePath = ((BaseForm)Page).ImageVaultVirtualPath + "Images/EditImageProperties/";
				}

				return _imagePath;
			}
		}

		public Control TargetControl {
			set 
			{
				_targetControl = value;
			}
			get 
			{
				return _targetControl;
			}
		}

		public bool HasChanged {
			get 
			{
				return (enableUpdateCheckbox != null && enableUpdateCheckbox.Checked);
			}
		}

		public ControlValueMemberPair GetControlValueMemberByControlID(int id)
		{
			return GetControlValueMemberByControlID("" + id);
		}

		/// <summary>
		/// Returns the first registered pair whose control ID equals the given text, or null if
		/// none matches. The int overload converts the number to text first, so 5 matches the ID
		/// "5".
		/// </summary>
		public ControlValueMemberPair GetControlValueMemberByControlID(string id)
		{
			for (int i = 0; i < TargetControls.Count; i++)
			{
				if (TargetControls[i].control.ID.Equals(id))
				{
					return TargetControls[i];
				}
			}
			return null;
		}

		private bool IsMultiSource 
		{
			get 
			{
				for (int i = 0; i < TargetControls.Count; i++)
				{
					if (TargetControls[i].IsMultiSource)
					{
						return true;
					}
				}
				return false;
			}
		}

		private HtmlTable LayoutFramework
		{
			get 
			{
				// Built once, on first read. HasChanged stays false until then because the
				// checkbox does not exist yet. The checkbox is hidden with CSS display:none rather
				// than Visible, so it is still rendered and posts its state back.
				if (_layoutFramework == null)
				{
					_layoutFramework = new HtmlTable();
					HtmlTableRow row = new HtmlTableRow();
					HtmlTableCell cell = new HtmlTableCell();

					enableUpdateCheckbox = new CheckBox();
					enableUpdateCheckbox.Style.Add("display", "none");
					enableUpdateImage = new Image();
					enableUpdateImage.ImageUrl = ImagePath + "UndoProperties_.gif";
					enableUpdateImage.ID = "undoImageIcon";
					cell.Controls.Add(enableUpdateCheckbox);
					cell.Controls.Add(enableUpdateImage);
					cell.VAlign = "top";
					row.Cells.Add(cell);
					
					cell = new HtmlTableCell();
					cell.Controls.Add(TargetControl);
					row.Cells.Add(cell);
					_layoutFramework.Rows.Add(row);
				}
				return _layoutFramework;
			}
		}

		public string GetSelectedValue(string controlId) 
		{
			// Returns the value of the first matching control that is a TextBox, a DropDownList, a
			// CheckBox (as "True" or "False") or a DatePicker (formatted with its own
			// FormatString). Returns null when no registered control matches or when no match has
			// a supported type.
			for (int i=0; i<TargetControls.Count; i++) {
				if (TargetControls[i].control.ID.Equals(controlId)) {
					Control control = TargetControls[i].control;
					if (control is TextBox) {
						return((TextBox) control).Text;
					} else if (control is DropDownList) {
						return ((DropDownList) control).SelectedValue;
					} else if (control is CheckBox) {
						return ((CheckBox) control).Checked.ToString();
					} else if (control is DatePicker) {
						return ((DatePicker) control).Date.ToString(((DatePicker) control).FormatString);
					}
				}
			}
			return null;
		}

		protected override void CreateChildControls() 
		{
			if (!ChildControlsCreated) 
			{
				// Hidden fields are added before the layout table, and only for the pairs
				// registered so far.
				this.Controls.Clear();

				for (int i=0; i<TargetControls.Count; i++) 
				{
					Se.AlteTec.Web.UI.HiddenField hidden = TargetControls[i].HiddenField;
					
					if (hidden != null)
					{
						this.Controls.Add(hidden);
					} 
				}
				
				this.Controls.Add(LayoutFramework);
					ChildControlsCreated = true;
			}
		}

		public override void DataBind() 
		{
			// Ensures the child controls exist before each pair is bound to the shared DataSource.
			EnsureChildControls();
		
			for (int i=0; i<TargetControls.Count; i++) {
				TargetControls[i].DataSource = DataSource;
				TargetControls[i].DataBind();
			}
		}

		public  void AddMultiSourceControl(Control control, string valueMember) 
		{
			// An ID is required because the lookup methods call Equals on each control's ID.
			if (control.ID == null)
			{
				throw new NullReferenceException("Control.ID can not be null!!!");
			}
			ControlValueMemberPair pair = new ControlValueMemberPair(control, valueMember);
			pair.MultipleValuesDisplayText = this.MultipleValuesDisplayText;
			TargetControls.Add(pair);
		}

	
		public override void RegisterReferences(IRegisterClientScriptIncludePage page) 
		{
			page.RegisterClientScriptIncludeBlock(typeof(MultiSourceInputControl));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			EnsureChildControls();

			// The checkbox and undo image are made visible when any pair reports multiple source
			// values.
			if (IsMultiSource) {
				enableUpdateCheckbox.Visible = true;
				enableUpdateImage.Visible = true;
			}

			string nameSpaceName = ClientID + "Arr";
			string initScript = "var " + nameSpaceName + " = new Array();\n";
			for (int i=0; i<TargetControls.Count; i++) {
				// On postback, each hidden field is tagged with an IsPostBack attribute for the
				// client script to read.
				if (Page.IsPostBack) {
					TargetControls[i].HiddenField.Attributes.Add("IsPostBack", "true");
				}
				// For example, with ClientID ctl1 and one pair, the script reads "var ctl1Arr =
				// new Array();" followed by "ctl1Arr[0] = {hidden: ..., targetControl: ...};".
				initScript += nameSpaceName+"[" + i + "] = {hidden: \"" 
					+ TargetControls[i].HiddenField.ClientID + "\", targetControl: \"" 
					+ TargetControls[i].control.ClientID + "\"};\n";
			}
				
			// The constructor receives the checkbox and image client ids (or false,false if the
			// layout was never built), the array, and the URLs of the two undo images.
			string initScript2 = "new ImageStoreNET_Controls_MultiSourceInputControl( " + 
				((enableUpdateCheckbox == null) ? 
				"false,false" : "\"" + enableUpdateCheckbox.ClientID + "\",\"" +enableUpdateImage.ClientID + "\"") +
				"," + nameSpaceName + ", \"" + ImagePath + "UndoProperties.gif\", \"" + ImagePath + "UndoProperties_.gif\")";

			initScript += initScript2;

			// Registers the combined script under the key "start" to run at the end of the page.
			JScriptUtil.RegisterEndScript(this, "start", initScript, 
				(JScriptPage)Page);
		}
	}

}
