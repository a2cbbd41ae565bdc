/*
 * Binds one web control to a named member of the selected data, which is either a single
 * DataObject or a DataObjectList, and tells whether the selected objects disagree on that member.
 * IsMultiSource runs ParseDataSource once; that method reads the member from every object through
 * BindEvaluator and compares neighbouring values. DataBind uses the flag to fill a TextBox,
 * CheckBox, DropDownList or DatePicker, either with the shared value or with
 * MultipleValuesDisplayText and a background colour. A lazily built HiddenField carries a
 * tab-separated old and new value that HasChanged, OldValue and NewValue read back. control and
 * DataSource must be set before HiddenField or IsMultiSource is first read.
 */
using System; 
using System.Web.UI; 
using System.Data; 
using System.Web.UI.WebControls; 
using ImageStoreNET.Classes.Data;
using Se.AlteTec;
using Se.AlteTec.Data;

namespace ImageStoreNET.Controls
{
	/// <summary>
	/// Binds a web control to a member of one or more selected data objects.
	/// </summary>
	public class ControlValueMemberPair
	{
		#region :: Private vars ::
		public Control control;
		public String ValueMember;
		/// <summary>
		/// Filled by ParseDataSource with one member value per selected object, in list order.
		/// </summary>
		public Object[] dataSourceValues;
		/// <summary>
		/// Must be a DataObject or a DataObjectList; any other non-null type makes the cast in
		/// ParseDataSource throw InvalidCastException.
		/// </summary>
		public Object DataSource;

		private string _multipleValuesDisplayText;
		private Se.AlteTec.Web.UI.HiddenField _hiddenField;
		private string _oldValue;
		private string _newValue;

		#endregion

		public string MultipleValuesDisplayText
		{
			get
			{
				return _multipleValuesDisplayText;
			}
			set
			{
				_multipleValuesDisplayText = value;
			}
		}

		public Se.AlteTec.Web.UI.HiddenField HiddenField
		{
			get
			{
				// Built on first read only, so MultipleValuesDisplayText and
				// DifferentValuesBackgroundColor must be set before then to reach its attributes;
				// the ID is "hf_" plus the control's ID, e.g. "hf_tbTitle" for a control with ID
				// tbTitle.
				if (_hiddenField == null)
				{
					_hiddenField = new Se.AlteTec.Web.UI.HiddenField();
					_hiddenField.RememberValueBetweenPostbacks = true;
					_hiddenField.ID = "hf_" + control.ID;
					_hiddenField.Attributes.Add("UnChangedDisplayValue", this.MultipleValuesDisplayText);
					_hiddenField.Attributes.Add("UnChangedMultiBackgroundColor", this.DifferentValuesBackgroundColor);
				}
				return _hiddenField;
			}
		}


		private string _differentValuesBackgroundColor = "#cccccc";
		public string DifferentValuesBackgroundColor
		{
			get
			{
				return _differentValuesBackgroundColor;
			}
			set
			{
				_differentValuesBackgroundColor = value;
			}
		}



		/// <summary>
		/// Set after the first parse so the result is cached; assigning a new DataSource later does
		/// not change IsMultiSource.
		/// </summary>
		private bool dataIsParsed = false;
		private bool _isMultiSource = false;


		
		public bool IsMultiSource
		{
			get
			{
				if (!dataIsParsed)
				{
					ParseDataSource();
					dataIsParsed = true;
				}
				return _isMultiSource;
			}
		}

		public bool HasChanged
		{
			get
			{
				// True only when the value splits on tabs into exactly two parts that differ:
				// "5\t7" gives true, while "5\t5", "5" or "1\t2\t3" give false.
				string value = this.HiddenField.Value;
				if (value != null && value.IndexOf("\t") > -1)
				{
					string[] sep = value.Split('\t');
					if (sep != null && sep.Length == 2)
					{
						if (sep[0] != null && sep[1] != null)
						{
							return !sep[0].Equals(sep[1]);
						}
					}
				}
				return false;
			}
		}


		public string OldValue
		{
			get
			{
				// Cached on the first read that finds a change; while HasChanged is false and
				// nothing is cached it returns null, and later changes to the hidden value are not
				// picked up.
				if (_oldValue == null && HasChanged)
				{
					string[] vals = this.HiddenField.Value.Split('\t');
					if (vals != null && vals.Length > 1)
					{
						_oldValue = vals[0];
					}
				}
				return _oldValue;
			}
		}

		public string NewValue
		{
			get
			{
				// Same caching as OldValue, taking the part after the tab.
				if (this._newValue == null && HasChanged)
				{
					string[] vals = this.HiddenField.Value.Split('\t');
					
					if (vals != null && vals.Length > 1)
					{
						_newValue = vals[1];
					}
				}
				return _newValue;
			}
		}

		public int OldValueAsInt
		{
			get
			{
				return StringUtil.ToInt32(this.OldValue, 0);
			}
		}

		public int NewValueAsInt
		{
			get
			{
				return StringUtil.ToInt32(this.NewValue, 0);
			}
		}


		#region :: Public constructor ::

		/// <summary>
		/// Only stores the control and member name; DataSource must still be assigned before
		/// binding.
		/// </summary>
		public ControlValueMemberPair(Control control, String valueMember  )
		{
			
			this.control = control;
			this.ValueMember = valueMember;
		}
		#endregion

		

		/// <summary>
		/// Look in the internal datasource/values and check to see if this is a ControlValueMemberPair 
		/// that will handle multi image selection.
		/// A cvmp is multi if the selected DataObjects do not all have the same value for the ValueMember.
		/// </summary>
		private void ParseDataSource()
		{
			// parse the datasource trough the ControlValueMemberPair
			if (DataSource == null)
			{
				// Reached through IsMultiSource, so DataBind also throws here when DataSource was
				// never set.
				throw new NullReferenceException("DataSource is null");
			}

			dataSourceValues = null;
			if (DataSource is DataObject)
			{
				// only one image is selected
				dataSourceValues = new object[1];
				dataSourceValues[0] = this.GetPropertyValue((DataObject) DataSource, ValueMember);
			}
			else
			{
				// more than one image is selected
				DataObjectList images = (DataObjectList) DataSource;
				dataSourceValues = new object[images.Count];
				for (int i=0; i< images.Count; i++)
				{
					dataSourceValues[i] = this.GetPropertyValue(images[i], ValueMember);
				}
			}
			_isMultiSource = false;
			if (dataSourceValues != null)
			{
				// Compares each value with the one before it and stops at the first mismatch,
				// either one null beside one non-null or two non-null values that are not Equal.
				// For [3, 3, 4] the pair at index 2 differs, so the source is multi; with zero or
				// one value the loop never runs and the result stays false.
				for (int i=1; i<dataSourceValues.Length; i++)
				{
					if (dataSourceValues[i] == null && dataSourceValues[i-1] != null)
					{
						_isMultiSource = true;
						break;
					}
					if (dataSourceValues[i] != null && dataSourceValues[i-1] == null)
					{
						_isMultiSource = true;
						break;
					}
					// The two checks above leave both values non-null or both null here, so this
					// test only skips the both-null case, where calling Equals on null would
					// throw.
					if (dataSourceValues[i] != null || dataSourceValues[i-1] != null)
					{
						if (!dataSourceValues[i].Equals(dataSourceValues[i-1]))
						{
							_isMultiSource = true;
							break;
						}
					}
				}
			}
		}

	


		/// <summary>
		/// Returns the value for a supplied memberName on an image
		/// </summary>
		/// <param name="image">a Image object</param>
		/// <param name="memberName">the name of the member</param>
		/// <returns>the value for the supplied memberName</returns>
		private object GetPropertyValue(DataObject image, string memberName)
		{
			return BindEvaluator.GetValue(memberName, image);
		}



		/// <summary>
		/// Looks in the DataSource and DataBinds the setting/value for the ValueMember via the AlteTec.Data.BindEvaluator
		/// </summary>
		public void DataBind()
		{
			object linkObject = null;

			// Read first so the data gets parsed, which throws if DataSource is null.
			bool isMulti = this.IsMultiSource;

			// try to parse the datasource and find out if we have more than one value
			if (DataSource is DataObject) 
			{
				// only one image is selected
				DataObject image = (DataObject) DataSource;
				linkObject = this.GetPropertyValue(image, ValueMember);
			}
			else if (DataSource is DataObjectList)
			{
				DataObjectList images = (DataObjectList) DataSource;
				object diff;
				foreach (DataObject image in images)
				{
					// more than one image is selected
					diff = GetPropertyValue(image, ValueMember);
					// linkObject ends up as the first non-null value, and the loop stops at the
					// first non-null value that differs. Its value is only used when all values
					// agree, so it is then the shared value, or null if every value is null.
					if (linkObject == null)
					{
						linkObject = diff;
					}
					else if (diff != null && !linkObject.Equals(diff))
					{
						break;
					}
				}
			}
			// Added before the type checks, so a control of any other type gets only this
			// attribute.
			this.HiddenField.Attributes.Add("MultiMode", (isMulti ? "multi" : "singel"));
			if (control is TextBox) 
			{
				TextBox tb = (TextBox)control;
				string tbSetting = this.MultipleValuesDisplayText;
				
				// With differing values the box shows MultipleValuesDisplayText on
				// DifferentValuesBackgroundColor; otherwise it shows the shared value's text, or
				// an empty string when that value is null.
				if (!isMulti)
				{
					tbSetting = linkObject == null ? "" : linkObject.ToString();
				}
				else
				{
					tb.Style.Add("background-color", this.DifferentValuesBackgroundColor);
				}
				tb.Text = tbSetting;
				return;
			}
			if (control is CheckBox)
			{
				CheckBox cb = (CheckBox)control;
				// A single source is checked whenever the member value is not null, whatever that
				// value is; a multi source is checked as well.
				if (!isMulti)
				{
					cb.Checked = linkObject != null;
					return;
				}
				else
				{
					cb.Checked = true;
					return;
				}
			}
			if (control is DropDownList) 
			{
				DropDownList ddl = (DropDownList)control;

				// uppdatera dropdown
				if (!isMulti)
				{
					if (linkObject != null)
					{
						ListItem li = ddl.Items.FindByText(linkObject.ToString());

						if (li != null)
						{
							// Unselect 
							if (ddl.SelectedItem != null)
							{
								ddl.SelectedItem.Selected = false;
							}
							li.Selected = true;
							return;
						}
						li = ddl.Items.FindByValue(linkObject.ToString());

						if (li != null)
						{
							// Unselect 
							if (ddl.SelectedItem != null)
							{
								ddl.SelectedItem.Selected = false;
							}
							li.Selected = true;
							return;
						}
					}
				}
				else // multiimageselection
				{
					

					// The placeholder is only added to lists without a multiple or size attribute,
					// and not when the first item already has MultipleValuesDisplayText as both
					// text and value, so repeated DataBind calls do not stack duplicates.
					if (ddl.Attributes["multiple"] == null && ddl.Attributes["size"] == null)
					{
						bool shouldAdd = true; 

						if (ddl.Items.Count > 0)
						{
							ListItem temp = ddl.Items[0];
							if (temp.Text != null && temp.Text.Equals(this.MultipleValuesDisplayText) &&
								temp.Value != null && temp.Value.Equals(this.MultipleValuesDisplayText))
							{
								shouldAdd = false;
							}
						}

						if (shouldAdd)
						{
							ListItem item = new ListItem(this.MultipleValuesDisplayText, this.MultipleValuesDisplayText);
							ddl.Items.Insert(0, item);
							ddl.SelectedIndex = 0;
						}
					}
					ddl.Style.Add("background-color", this.DifferentValuesBackgroundColor);
					return;
				}
			}
			if (control is Se.AlteTec.Web.UI.DatePicker) 
			{
				Se.AlteTec.Web.UI.DatePicker picker = (Se.AlteTec.Web.UI.DatePicker)control;
				// A MetaData value is read from its Value and ignored when empty; anything else is
				// parsed from its ToString. Parse failures are swallowed and leave the date
				// unchanged, while multi or null values clear it.
				if (!isMulti && linkObject != null)
				{
					try
					{
						if (linkObject is MetaData)
						{
							string dateValue = ((MetaData)linkObject).Value;
							if (dateValue != null && dateValue.Length > 0)
							{
								picker.Date = new Se.AlteTec.NullableDateTime( dateValue);
							}
						}
						else
						{
							picker.Date = new Se.AlteTec.NullableDateTime( linkObject.ToString());
						}
					}
					catch 
					{
						
					}
				}
				else 
				{
					picker.Date = null;
				}
				return;
			}

		}

	}
}
