/*
 * Serves the administration pages for four kinds of album settings: metadata fields, categories,
 * image conversion formats and maximum sizes. Every public web method takes a pageType string
 * ("metadata", "category", "conversion" or "maxsize") and dispatches it to a private helper for
 * that kind; any other value gives an empty HTML string. The three Get*Html methods first store
 * the caller's clientId in _clientId, and the private builders then use it to prefix the
 * JavaScript handler names they write into onclick attributes. Save and Delete go to static
 * helpers that parse a '#'- or ','-joined form string, check it, and write through DataFactory or
 * AlbumViewRightsProvider. Success returns an empty HTML string, and validation or storage
 * failures are thrown as exceptions with translated messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using System.Web.Services.Protocols;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using System.Text;
using System.IO;
using System.Web.Caching;
using System.Security.Principal;
using Se.AlteTec;
using Se.AlteTec.Web;
using ImageVault.Providers;
using ImageVault.Models;

namespace ImageStoreNET.WS.Ajax
{
	/// <summary>
	/// ScriptService lets page script call these web methods directly. Each method returns an
	/// AjaxResponse whose HTML property holds either a markup fragment or an empty string.
	/// </summary>
	[WebService(Namespace = "http://tempuri.org/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	[System.Web.Script.Services.ScriptService]
	public class AjaxAlbumProperties : AjaxAdminBaseService
	{
		/// <summary>
		/// Holds the client id prefix for the current request. It is written by GetTableHtml,
		/// GetFormHtml and GetListHtml and read by the non-static builders. Save and Delete never
		/// set it, and their helpers are static and never read it.
		/// </summary>
		private string _clientId;

		/// <summary>
		/// Returns the overview table for one settings kind: one clickable row per item, followed
		/// by a "New" button.
		/// </summary>
		[WebMethod]
		public AjaxResponse GetTableHtml(string pageType, string clientId)
		{
			// The base class check runs before _clientId is stored or any data is read. The same
			// call opens every public method here.
			ValidateAuthenticationAndRequest();

			// Must be set before the switch, because the builders concatenate it into handler
			// names such as "<clientId>Select(...)".
			_clientId = clientId;

			AjaxResponse res = new AjaxResponse();
			// An unknown pageType is not an error here. The client just receives an empty
			// fragment.
			switch (pageType)
			{
				case "metadata":
					res.HTML = GetMetaDataTableHtml();
					break;

				case "category":
					res.HTML = GetCategoryTableHtml();
					break;

				case "conversion":
					res.HTML = GetConversionTableHtml();
					break;

				case "maxsize":
					res.HTML = GetMaxSizeTableHtml();
					break;

				default:
					res.HTML = "";
					break;
			}

			return res;
		}

		/// <summary>
		/// Returns the edit form for one item. An id of -1 builds an empty "new item" form, and any
		/// other id loads that item's current values into the form.
		/// </summary>
		[WebMethod]
		public AjaxResponse GetFormHtml(string pageType, int id, string clientId)
		{
			ValidateAuthenticationAndRequest();

			_clientId = clientId;

			AjaxResponse res = new AjaxResponse();
			switch (pageType)
			{
				case "metadata":
					res.HTML = GetMetaDataFormHtml(id);
					break;

				case "category":
					res.HTML = GetCategoryFormHtml(id);
					break;

				case "conversion":
					res.HTML = GetConversionFormHtml(id);
					break;

				case "maxsize":
					res.HTML = GetMaxSizeFormHtml(id);
					break;

				default:
					res.HTML = "";
					break;
			}

			return res;
		}

		/// <summary>
		/// Returns a usage list for the selected item, so the admin can see which files or albums
		/// still refer to it. An empty string means nothing uses it.
		/// </summary>
		[WebMethod]
		public AjaxResponse GetListHtml(string pageType, int id, string clientId)
		{
			ValidateAuthenticationAndRequest();

			_clientId = clientId;
			AjaxResponse res = new AjaxResponse();

			switch (pageType)
			{
				case "metadata":
					res.HTML = GetMetaDataListHtml(id);
					break;

				case "category":
					res.HTML = GetCategoryListHtml(id);
					break;

				// Conversion formats get no usage list, because GetConversionListHtml always
				// returns an empty string.
				case "conversion":
					res.HTML = GetConversionListHtml();
					break;

				case "maxsize":
					res.HTML = GetMaxSizeListHtml(id);
					break;

				default:
					res.HTML = "";
					break;
			}

			return res;
		}
		#region Save- and Delete-WebMethods
		/// <summary>
		/// Saves one item from the form's serialized fields. An id of -1 (or any negative id, for
		/// max sizes) creates a new item, and other ids update the existing one. Helpers signal
		/// failure by throwing, so a returned empty HTML string means the save went through.
		/// </summary>
		[WebMethod]
		public AjaxResponse Save(string pageType, int id, string listString)
		{
			ValidateAuthenticationAndRequest();

			AjaxResponse res = new AjaxResponse();

			switch (pageType)
			{
				case "metadata":
					res.HTML = SaveMetaData(id, listString);
					break;

				case "category":
					res.HTML = SaveCategory(id, listString);
					break;

				case "conversion":
					res.HTML = SaveConversion(id, listString);
					break;

				case "maxsize":
					res.HTML = SaveMaxSize(id, listString);
					break;

				default:
					res.HTML = "";
					break;
			}

			return res;
		}

		/// <summary>
		/// Deletes one item if nothing uses it. Each helper either returns an empty string or
		/// throws with a translated error message.
		/// </summary>
		[WebMethod]
		public AjaxResponse Delete(string pageType, int id)
		{
			ValidateAuthenticationAndRequest();

			AjaxResponse res = new AjaxResponse();

			switch (pageType)
			{
				case "metadata":
					res.HTML = DeleteMetaData(id);
					break;

				case "category":
					res.HTML = DeleteCategory(id);
					break;

				case "conversion":
					res.HTML = DeleteConversion(id);
					break;

				case "maxsize":
					res.HTML = DeleteMaxSize(id);
					break;

				default:
					res.HTML = "";
					break;
			}

			return res;
		}
		#endregion

		#region MetaDataAdmin

		/// <summary>
		/// Builds the seven-column metadata overview. Rows are ordered by SortByName, and each
		/// value column matches one header cell.
		/// </summary>
		private string GetMetaDataTableHtml()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("<table class=\"settingsTable wide\">");
			sb.Append("<thead>");
			sb.Append("<tr><th colspan=\"7\"><span>");
			sb.Append(TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/Heading"));
			sb.Append("<img src=\"../Images/icon_help_small.png\" style=\"cursor: pointer;\" onclick=\"showHelp('" + TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath") + "Admin.aspx#MetaData')\" alt=\"" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowHelp") + "\">");
			sb.Append("</span></th></tr>");
			sb.Append("<tr class=\"IV-CollumnsHeading\">");
			sb.Append("<th><b>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/MetaDataCol") +"</b></th>");
			sb.Append("<th><b>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/TypeCol") + "</b></th>");
			sb.Append("<th><b>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DescriptionCol") + "</b></th>");
			sb.Append("<th><b>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DefaultIptcValueCol") + "</b></th>");
			sb.Append("<th><b>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/MustBeEnteredCol") +"</b></th>");
			sb.Append("<th><b>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DefaultCol") + "</b></th>");
			sb.Append("<th><b>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/UseAsSystemAltTextCol") + "</b></th>");
			sb.Append("</tr>");
			sb.Append("</thead>");

			MetaDataList mdList = DataFactory.Instance.MetaData;
			// SortByName is called on the list that DataFactory.Instance.MetaData returns, not on
			// a copy.
			mdList.SortByName();
			foreach (MetaData md in mdList)
			{
				string iptcKeyName = "&nbsp;";
				// An IptcKeyID of 0 or below, or one that GetById cannot find, leaves the cell as
				// a non-breaking space.
				if (md.IptcKeyID > 0)
				{
					IptcKey ik = DataFactory.Instance.IptcKeys.GetById(md.IptcKeyID);
					if (ik != null)
						iptcKeyName = ik.Name;
				}

				// With clientId "md" and MetaDataId 12, this writes onclick="mdSelect(12, this)".
				// The client then calls GetFormHtml and GetListHtml for that id.
				sb.Append("<tr style=\"cursor: pointer;\" onclick=\"" + _clientId + "Select(" + md.MetaDataId + ", this)\" >");
				sb.Append("<td>" + Server.HtmlEncode(md.TranslatedName) + "</td>");
				sb.Append("<td>" + Server.HtmlEncode(md.MetaDataType.TranslatedName) + "</td>");
				sb.Append("<td>" + Server.HtmlEncode(md.Description) + "</td>");
				sb.Append("<td>" + iptcKeyName + "</td>");
				sb.Append("<td>" + (md.MustBeEntered ? TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/Yes") : TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/No")) + "</td>");
				sb.Append("<td>" + (md.DefaultShow ? TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/Yes") : TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/No")) + "</td>");
				sb.Append("<td>" + (md.UseAsSystemAltText ? TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/Yes") : TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/No")) + "</td>");
			}

			sb.Append("</table>");

			// The New button calls "<clientId>New()" on the client, which in turn asks for the
			// form with id -1.
			sb.Append("<input type=\"button\" id=\"btnNew\" value=\"" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/NewButton") + "\" onclick=\"" + _clientId + "New()\" />");

			return sb.ToString();
		}

		/// <summary>
		/// Builds the metadata edit form. Each input is named "propForm" and has an id, and those
		/// ids are the keys SaveMetaData expects (MetaData, DataType, IptcKeys, MetaDataDesc,
		/// MustBeEntered, DefaultShow, UseAsAltText).
		/// </summary>
		private string GetMetaDataFormHtml(int id)
		{
			string name = "";
			string desc = "";
			string dataTypes = "";
			string iptcKeys = "";
			string mustBeEntered = "";
			string showInUploadCheck = "";
			string useAsAltText = "";

			StringBuilder sb = new StringBuilder();
			sb.Append("<table class=\"settingsTable wide\"><tr>");

			// -1 is the marker for a new field. Any other id is looked up, and its values prefill
			// the inputs and set the "checked" and "selected" attributes.
			if (id != -1)
			{
				MetaData md = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(id);
				name = md.TranslatedName;
				desc = md.Description;
				if (md.MustBeEntered)
					mustBeEntered = "checked";
				if (md.DefaultShow)
					showInUploadCheck = "checked";
				if (md.UseAsSystemAltText)
					useAsAltText = "checked";

				// For an existing field, the data type select is rendered disabled and preselects
				// the current type. It is filled from GetAvaliableMetaDataTypes called with this
				// id.
				dataTypes += "<select name=\"propForm\" width=\"169px\" disabled id=\"DataType\" >";
				MetaDataTypeList md_ids = new MetaDataTypeList();
				DataFactory.Instance.GetAvaliableMetaDataTypes(md_ids, id);
				foreach (MetaDataType md_id in md_ids)
				{
					dataTypes += "<option value=\"" + md_id.MetaDataTypeId + "\"";
					if (md_id.MetaDataTypeId == md.MetaDataType.MetaDataTypeId)
						dataTypes += " selected";
					dataTypes += ">" + md_id.TranslatedName + "</option>";
				}
				dataTypes += "</select>";

				IptcKeyList ikList = DataFactory.Instance.IptcKeys;
				iptcKeys += "<select id=\"IptcKeys\" name=\"propForm\" width=\"169px\"";
				// The IPTC key select is enabled only when the current type id is 1 or 6. For
				// every other type it is rendered disabled.
				if (md.MetaDataType.MetaDataTypeId != 1 && md.MetaDataType.MetaDataTypeId != 6)
					iptcKeys += " disabled";
				iptcKeys += ">";
				// The first, blank option carries value -1. SaveMetaData treats -1 as "leave
				// IptcKeyID unset" on the new MetaData object.
				iptcKeys += "<option value=\"" + -1 + "\"></option>";

				foreach (IptcKey ik in ikList)
				{
					iptcKeys += "<option value=\"" + ik.ID + "\"";
					if (ik.ID == md.IptcKeyID)
						iptcKeys += " selected";
					iptcKeys += ">" + ik.Name + "</option>";
				}
				iptcKeys += "</select>";

				sb.Append("<th colspan=\"3\">" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/EditHeading") + "</th>");
			}
			else
			{
				// For a new field, the type select is enabled, and changing it calls
				// DataTypeChange on the client. The type list comes from GetAvaliableMetaDataTypes
				// with 0.
				dataTypes += "<select name=\"propForm\" width=\"169px\" onchange=\"DataTypeChange( this )\" id=\"DataType\" >";
				MetaDataTypeList md = new MetaDataTypeList();
				DataFactory.Instance.GetAvaliableMetaDataTypes(md, 0);
				foreach (MetaDataType md_id in md)
				{
					dataTypes += "<option value=\"" + md_id.MetaDataTypeId + "\">" + md_id.TranslatedName +"</option>";
				}
				dataTypes += "</select>";

				IptcKeyList ikList = DataFactory.Instance.IptcKeys;
				iptcKeys += "<select name=\"propForm\" width=\"169px\" id=\"IptcKeys\">";
				iptcKeys += "<option value=\"" + -1 + "\"></option>";
				foreach (IptcKey ik in ikList)
				{
					iptcKeys += "<option value=\"" + ik.ID + "\">" + ik.Name + "</option>";
				}
				iptcKeys += "</select>";

				sb.Append("<th colspan=\"3\">" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/NewHeading") + "</th>");
			}
			sb.Append("</tr>");

			sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/MetaDataTitle") + "</td>");
			sb.Append("<td colspan=\"3\"><input type=\"text\" name=\"propForm\" id=\"MetaData\"  value=\"" + Server.HtmlEncode(name) + "\"");
			// When GetTranslatedMetaDataName returns a name for this id, the name box is disabled.
			// SaveMetaData then keeps the stored Name for that id instead of the posted one.
			if (TranslateClass.GetTranslatedMetaDataName(id) != null)
				sb.Append(" disabled=\"true\" ");
			sb.Append("maxlength=\"100\" columns=\"30\" /></td>");
			sb.Append("</tr><tr>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DataTypeTitle") + "</td>");
			sb.Append("<td colspan=\"2\">" + dataTypes + "</td>");
			sb.Append("</tr><tr>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DefaultIptcValueCol") + "</td>");
			sb.Append("<td colspan=\"2\">" + iptcKeys + "</td>");
			sb.Append("</tr><tr>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DescriptionTitle") + "</td>");
			sb.Append("<td><input type=\"text\" name=\"propForm\" id=\"MetaDataDesc\"  value=\"" + Server.HtmlEncode(desc) + "\" maxlength=\"100\" columns=\"60\" /></td><td></td>");
			sb.Append("</tr><tr>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/MustBeEnteredTitle") + "</td>");
			sb.Append("<td><input type=\"checkbox\" name=\"propForm\" id=\"MustBeEntered\" " + mustBeEntered + " /></td><td></td>");
			sb.Append("</tr><tr>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DefaultShowTitle") + "</td>");
			sb.Append("<td><input type=\"checkbox\" name=\"propForm\" id=\"DefaultShow\" " + showInUploadCheck + " /></td>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DefaultShowDescription") + "</td>");
			sb.Append("</tr><tr>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/UseAsSystemAltTextCol") + "</td>");
			sb.Append("<td><input type=\"checkbox\" name=\"propForm\" id=\"UseAsAltText\" " + useAsAltText + " /></td>");
			sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/UseAsSystemAltTextDescription") + "</td>");
			sb.Append("</tr></table>");

			// Existing items get Update, Delete and Cancel buttons, and new items (-1) get Add and
			// Cancel. Both Save buttons pass the same id back, so Save can tell create from
			// update.
			if (id > -1)
			{
				sb.Append("<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/UpdateButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />");
				// A field marked MustBeEntered gets a disabled Delete button with no onclick, so
				// the form offers no delete call for it.
				if (mustBeEntered != "checked")
					sb.Append("<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DeleteButton") + "\" onclick=\"" + _clientId + "Delete(" + id + ")\" />");
				else
					sb.Append("<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DeleteButton") + "\" disabled=\"true\" />");
				sb.Append("<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />");
			}
			else
			{
				sb.Append("<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/AddButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />");
				sb.Append("<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Lists up to 15 data objects that use the selected metadata field, each shown as album
		/// name, default metadata value and object id.
		/// </summary>
		private string GetMetaDataListHtml(int selectedMetaDataId)
		{
			StringBuilder sb = new StringBuilder();
			// The id is first resolved to a MetaData object, and DataFactory then returns the
			// objects that use it. An empty result gives an empty string, with no heading.
			DataObjectList dol = DataFactory.Instance.GetDataObjectsUsingMetaData(DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(selectedMetaDataId));
			if (dol.Count < 1)
				return "";

			sb.Append(TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/MetaDataUsedByFilesHeading") + ":<br/>");

			// With 40 users this writes "(15 / 40)" before the capped list. With 15 or fewer, no
			// count line appears.
			if (dol.Count > 15)
				sb.Append("(15 / " + dol.Count + ")<br><br>");

			for (int i = 0; i < 15 && i < dol.Count; i++)
			{
				DataObject do1 = dol[i];
				sb.Append("<nobr>" + Server.HtmlEncode(do1.TranslatedAlbumName) + "<b> / " + Server.HtmlEncode(do1.MetaDataDefaultValue) + "</b> (" + do1.Id + ")</nobr><br>");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Parses the serialized metadata form, checks the name, and writes the field through
		/// UpdateMetaData. Returns "" on success and throws on any failure.
		/// </summary>
		private static string SaveMetaData(int id, string mdList)
		{
			// The input looks like
			// "MetaData:Title#DataType:1#IptcKeys:-1#MetaDataDesc:Text#MustBeEntered:false#...".
			// Entries are separated by '#', and each one is "key:value".
			string[] mds = mdList.Split('#');
			string name = "";
			string desc = "";
			int dataType = 0;
			int iptcKeyId = 0;
			bool mustBeEntered = false;
			bool defaultCheck = false;
			bool useAsAltText = false;

			foreach (string md in mds)
			{
				// The split is limited to two parts, so only the first colon separates key from
				// value. "MetaDataDesc:a:b" gives desc "a:b".
				string[] param = md.Split(new[] { ':' }, 2);

				// Keys are matched case-insensitively. An entry with an unknown key, including an
				// empty trailing entry, is ignored.
				switch (param[0].ToLower())
				{
					case "metadata":
						name = param[1];
						break;

					case "datatype":
						// int.Parse and bool.Parse throw on malformed values, such as an empty
						// DataType or "on" instead of "true". That exception leaves the method
						// before anything is saved.
						dataType = int.Parse(param[1]);
						break;

					case "iptckeys":
						iptcKeyId = int.Parse(param[1]);
						break;

					case "metadatadesc":
						desc = param[1];
						break;

					case "mustbeentered":
						mustBeEntered = bool.Parse(param[1]);
						break;

					case "defaultshow":
						defaultCheck = bool.Parse(param[1]);
						break;

					case "useasalttext":
						useAsAltText = bool.Parse(param[1]);
						break;
				}
			}
			// An empty name stops the save before the duplicate check runs.
			if (name == "")
				throw new Exception(TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorValidating"));


			MetaDataList mdl = DataFactory.Instance.MetaData;
			// Evaluated once before the loop. For a field whose name is translated, the loop below
			// swaps the posted name for the stored Name of the same id.
			bool isTranslatedName = TranslateClass.GetTranslatedMetaDataName(id) != null;
			foreach (MetaData md in mdl)
			{
				// A name is a duplicate only if it belongs to another id, so re-saving a field
				// under its own name is allowed. The comparison is on the raw Name and is
				// case-sensitive.
				if (md.Name == name && md.MetaDataId != id)
					throw new Exception(TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorDuplicateName"));
				if (isTranslatedName && md.MetaDataId == id)
					name = md.Name;
			}

			MetaData metadata = new MetaData(id, name, desc, mustBeEntered, defaultCheck, dataType);
			// The blank IPTC option (-1) leaves IptcKeyID as the MetaData constructor set it.
			// Every other parsed value, including 0 when the key is missing, is assigned.
			if (iptcKeyId != -1)
				metadata.IptcKeyID = iptcKeyId;

			metadata.UseAsSystemAltText = useAsAltText;

			// Both notifications are sent before UpdateMetaData runs, so listeners are notified
			// even when the update returns false and the method throws.
			DataFactory.Instance.NotifyListeners(CachUpdateTypes.Metadata, 0);
			DataFactory.Instance.NotifyListeners(CachUpdateTypes.Album, 0);
			// UpdateMetaData reports success with its bool result. false becomes the translated
			// ErrorSaving exception.
			if (DataFactory.Instance.UpdateMetaData(metadata))
				return "";

			throw new Exception(TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorSaving"));
		}

		/// <summary>
		/// Refuses to delete a field that IsMetaDataUsed reports as in use. Any exception from
		/// DeleteMetaData is replaced by the same translated ErrorDeleting message, and the
		/// original exception is not kept.
		/// </summary>
		private static string DeleteMetaData(int id)
		{
			if (DataFactory.Instance.IsMetaDataUsed(id))
			{
				throw new Exception(TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorDeleting"));
			}

			try
			{
				DataFactory.Instance.DeleteMetaData(id);
				return "";
			}
			catch
			{
				throw new Exception(TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorDeleting"));
			}
		}
		#endregion

		#region CategoriesAdmin
		/// <summary>
		/// Builds the one-column category list, sorted by name. Each row calls
		/// "&lt;clientId&gt;Select(id, this)".
		/// </summary>
		private string GetCategoryTableHtml()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("<table class=\"settingsTable wide\"><tr><th><span>");
			sb.Append(TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/CategoryCol"));
			sb.Append("<img src=\"../Images/icon_help_small.png\" style=\"cursor: pointer;\" onclick=\"showHelp('" + TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath") + "Admin.aspx#Categories')\" alt=\"" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowHelp") + "\">");
			sb.Append("</span></th></tr>");

			CategoryList cats = DataFactory.Instance.Categories;
			cats.SortByName();
			foreach (Category cat in cats)
			{
				sb.Append("<tr style='cursor:pointer;' ");
				sb.Append("onclick=\"" + _clientId + "Select(" + cat.Id + ", this)\">");
				sb.Append("<td>" + Server.HtmlEncode(cat.Name));
				// The translated name is added in parentheses only when it differs from the stored
				// Name. "Cars" translated as "Bilar" shows as "Cars (Bilar)".
				if (cat.TranslatedName != cat.Name)
					sb.Append(" (" + Server.HtmlEncode(cat.TranslatedName) + ")");
				sb.Append("</td></tr>");
			}

			sb.Append("</table>");

			sb.Append("<input type=\"button\" id=\"btnNew\" value=\"" + TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/NewCategoryButton") + "\" onclick=\"" + _clientId + "New()\" />");

			return sb.ToString();
		}

		/// <summary>
		/// Builds the category form with a single text input whose id is "Category". With id -1 the
		/// box is empty and the buttons are Add and Cancel.
		/// </summary>
		private string GetCategoryFormHtml(int id)
		{
			string name = "";

			string table = "<table class=\"settingsTable wide\"><tr><th colspan=\"3\">";
			// An existing category is loaded with GetCategoryById, and its stored Name (not the
			// translated one) prefills the box.
			if (id != -1)
			{
				Category cat = DataFactory.Instance.Categories.GetCategoryById(id);
				name = cat.Name;

				table += TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/EditCategoryHeading");
			}
			else
				table += TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/NewCategoryHeading");
			table += "</th></tr>";

			table += "<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/CategoryTitle") + "</td>";
			table += "<td><input type=\"text\" name=\"propForm\" id=\"Category\" value=\"" + name + "\" maxlength=\"100\" columns=\"50\" /><td>";

			table += "</tr></table>";

			if (id > -1)
			{
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/UpdateButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/DeleteButton") + "\" onclick=\"" + _clientId + "Delete(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />";
			}
			else
			{
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/AddButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />";
			}
			return table;
		}

		/// <summary>
		/// Same layout and 15-item cap as GetMetaDataListHtml. Here the objects are looked up
		/// directly by category id, and an empty result returns "".
		/// </summary>
		private string GetCategoryListHtml(int selectedCategoryId)
		{
			string list = "";
			DataObjectList dol = DataFactory.Instance.GetDataObjectsUsingCategory(selectedCategoryId);
			if (dol.Count < 1)
				return "";

			list += TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/CategoryUsedByFilesHeading") + ":<br/>";

			if (dol.Count > 15)
				list += "(15 / " + dol.Count + ")<br><br>";
			for (int i = 0; i < 15 && i < dol.Count; i++)
			{
				DataObject do1 = dol[i];
				list += Server.HtmlEncode(do1.TranslatedAlbumName) + "<b> / " + Server.HtmlEncode(do1.MetaDataDefaultValue) + "</b> (" + do1.Id + ")<br>";
			}
			return list;
		}

		/// <summary>
		/// The posted string is a single "Category:Name," entry. The trailing comma is cut off, and
		/// everything after the first colon becomes the name: "Category:Books," gives "Books". An
		/// empty input makes Substring throw, because the length would be -1.
		/// </summary>
		private static string SaveCategory(int id, string catList)
		{
			catList = catList.Substring(0, catList.Length - 1); // remove trailing ,
			string name = catList.Substring(catList.IndexOf(':') + 1);

			// An empty name (for example "Category:,") skips the conflict check and throws the
			// validation message at the end.
			if (name.Length > 0)
			{
				CategoryList cats = DataFactory.Instance.Categories;
				bool nameConflict = false;
				foreach (Category cat in cats)
				{
					// The loop does not stop at the first match, but any other category with the
					// same exact Name sets the flag. The category's own id is excluded, so
					// renaming it to itself is allowed.
					if (cat.Name == name && cat.Id != id)
						nameConflict = true;
				}

				if (!nameConflict)
				{
					// UpdateCategory receives the id unchanged, so -1 is passed through for a new
					// category.
					DataFactory.Instance.UpdateCategory(id, name);
					return "";
				}

				throw new Exception(TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ErrorNameConflict"));
			}

			throw new Exception(TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ErrorValidatingCategoryName"));
		}

		/// <summary>
		/// A category in use, or one that GetCategoryById cannot find, throws ErrorDeleting.
		/// Otherwise it is deleted and "" is returned.
		/// </summary>
		private static string DeleteCategory(int id)
		{
			if (DataFactory.Instance.IsCategoryUsed(id))
				throw new Exception(TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ErrorDeleting"));
			else
			{
				if (DataFactory.Instance.Categories.GetCategoryById(id) != null)
				{
					DataFactory.Instance.DeleteCategory(id);
					// DataFactory.Instance.Categories is set to null right after the delete. The
					// table and save methods read that property again on their next call.
					DataFactory.Instance.Categories = null;
				}
				else
					throw new Exception(TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ErrorDeleting"));
			}
			return "";
		}
		#endregion

		#region ConversionFormats
		/// <summary>
		/// Builds the conversion format table. It has nine columns, plus a tenth ICC Profile column
		/// when EnableICCProfiles is on, and the header colspan of 10 or 9 follows that same flag.
		/// </summary>
		private string GetConversionTableHtml()
		{
			string table = "";
			if (DataFactory.Instance.EnableICCProfiles)
				table += "<table class=\"settingsTable wide\"><tr><th colspan=\"10\"><span>";
			else
				table += "<table class=\"settingsTable wide\"><tr><th colspan=\"9\"><span>";
			table += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/Heading");
			table += "<img src=\"../Images/icon_help_small.png\" style=\"cursor: pointer;\" onclick=\"showHelp('" + TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath") + "Admin.aspx#Conversion')\" alt=\"" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowHelp") + "\">";
			table += "</span></th></tr>";
			table += "<tr class=\"IV-CollumnsHeading\">";

			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/NameCol") + "</b></th>";
			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/FormatCol") + "</b></th>";
			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/WidthCol") + "</b></th>";
			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/HeightCol") + "</b></th>";
			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/DPICol") + "</b></th>";
			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/CompressionQualityCol") + "</b></th>";
			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/KeepAspectRatioCol") + "</b></th>";
			table += "<th><b>" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/UnsharpMask") + "</b></th>";
			table += "<th><b>" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/Edit/SpecialEffects/Effects") + "</b></th>";
			if (DataFactory.Instance.EnableICCProfiles)
				table += "<th><b>ICC Profile</b></th>";
			table += "</tr>";

			// Sorting is done on the result of Clone() rather than on UserFormats itself. If the
			// cast gives null, an empty list is used and no rows appear.
			ConversionFormatList cfl = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
			if (cfl != null)
			{
				cfl.SortByTranslatedName();
			}
			else
			{
				cfl = new ConversionFormatList();
			}

			foreach (ConversionFormat cf in cfl)
			{
				table += "<tr style='cursor: pointer;' onclick=\"" + _clientId + "Select(" + cf.ConversionFormatId + ", this)\">";

				table += "<td>" + Server.HtmlEncode(cf.Name);
				string translatedFormatName = TranslateClass.GetTranslatedConversionFormat(cf.ConversionFormatId);
				if (translatedFormatName != null)
					table += " (" + Server.HtmlEncode(translatedFormatName) + ")";
				table += "</td>";
				table += "<td>" + Server.HtmlEncode(ConversionFormatTypeFactory.GetDescription(cf.ConversionFormatType)) + "</td>";
				// Width, height, DPI and quality of 0 or below show as blank cells. Zero therefore
				// also reads as "not set" in the form and in SaveConversion.
				table += "<td>" + (cf.Width > 0 ? "" + cf.Width : "&nbsp;") + "</td>";
				table += "<td>" + (cf.Height > 0 ? "" + cf.Height : "&nbsp;") + "</td>";
				table += "<td>" + (cf.DPI > 0 ? "" + cf.DPI : "&nbsp;") + "</td>";
				table += "<td>" + (cf.CompressionQuality > 0 ? "" + cf.CompressionQuality : "&nbsp;") + "</td>";
				table += "<td><input type='checkbox' disabled='yes'" + (cf.KeepAspectRatio ? " checked" : "") + "></td>";
				table += "<td><input type='checkbox' disabled='disabled'" + (cf.UnsharpMask ? " checked" : "") + "></td>";
				// Shows the effect names joined by ", ". The form's hidden field uses the id
				// variant of the same helper.
				table += "<td>" + GetEffectString(cf, true) + "</td>";
				// When the format has an ICCProfile value, a new ICCProfile is built from it to
				// get the DisplayName. Otherwise the cell is a non-breaking space.
				if (DataFactory.Instance.EnableICCProfiles)
					table += "<td>" + ((cf.ICCProfile != null) ? new ICCProfile(cf.ICCProfile).DisplayName : "&nbsp;") + "</td>";
			}

			table += "</table>";

			table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/NewButton") + "\" onclick=\"" + _clientId + "New()\" />";
			return table;
		}

		/// <summary>
		/// Joins a format's image effects with ", ". names=true uses effect names for display, and
		/// false uses EffectId values for the form. Effects with ids 3 and 7 give "3, 7", which
		/// GetEffects can parse back.
		/// </summary>
		private string GetEffectString(ConversionFormat cf, bool names)
		{
			// A null format, a null effect list or an empty effect list gives "&nbsp;" for display
			// and "" for the hidden field. This is how the new-item form (id -1) is handled when
			// no format is found.
			if ((cf == null) ||
				(cf.ImageEffects == null) ||
				(cf.ImageEffects.Count == 0))
			{
				return names ? "&nbsp;" : "";
			}

			StringBuilder sb = new StringBuilder();

			for (int j = 0; j < cf.ImageEffects.Count - 1; j++)
			{
				ImageEffect effect = cf.ImageEffects[j];
				sb.Append(names ? effect.Name : effect.EffectId.ToString());
				sb.Append(", ");
			}
			ImageEffect lastEffect = cf.ImageEffects[cf.ImageEffects.Count - 1];
			sb.Append(names ? lastEffect.Name : lastEffect.EffectId.ToString());

			return sb.ToString();
		}

		/// <summary>
		/// Builds the conversion format form. Its input ids (Name, FormatList, Width, Height, Dpi,
		/// CompressionQuality, KeepAspectRatio, UnsharpMask, Effects, ICCProfile) are the keys
		/// SaveConversion reads.
		/// </summary>
		private string GetConversionFormHtml(int id)
		{
			string name = "";
			string dataTypes = "";
			string width = "";
			string height = "";
			string dpi = "";
			string compressionQuality = "";
			string keepAspectRatio = "";
			string unsharpMask = "";
			string iccProfiles = "";

			string table = "<table class=\"settingsTable wide\"><tr><th colspan=\"3\">";

			// Looked up from a clone, as in the table. For id -1 the result is passed to
			// GetEffectString, which accepts null.
			ConversionFormatList cfl = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
			if (cfl == null)
				cfl = new ConversionFormatList();
			ConversionFormat cf = cfl.GetConversionFormatByConversionFormatId(id);
			if (id != -1)
			{
				name = cf.Name;
				width = (cf.Width > 0 ? "" + cf.Width : "");
				height = (cf.Height > 0 ? "" + cf.Height : "");
				dpi = (cf.DPI > 0 ? "" + cf.DPI : "");
				compressionQuality = (cf.CompressionQuality > 0 ? "" + cf.CompressionQuality : "");
				if (cf.KeepAspectRatio)
					keepAspectRatio = "checked";
				if (cf.UnsharpMask)
					unsharpMask = "checked";

				dataTypes += "<select name=\"propForm\" id=\"FormatList\" width=\"169px\">";
				string[] formatTypes = ConversionFormatTypeFactory.ConversionFormatDescriptions;
				for (int i = 0; i < formatTypes.Length; i++)
				{
					dataTypes += "<option value=\"" + formatTypes[i] + "\"";
					// The option whose text equals the HtmlEncoded description of the current
					// format type is marked selected. The option values are the raw description
					// strings that SaveConversion maps back to a type.
					if (formatTypes[i].Equals(Server.HtmlEncode(ConversionFormatTypeFactory.GetDescription(cf.ConversionFormatType))))
						dataTypes += " selected";
					dataTypes += ">" + formatTypes[i] + "</option>";
				}
				dataTypes += "</select>";

				// The ICC select is only added when editing an existing format and
				// EnableICCProfiles is on. Its blank first option posts an empty profile.
				if (DataFactory.Instance.EnableICCProfiles)
				{
					iccProfiles += "<tr><td>ICC Profile</td><td>";
					iccProfiles += "<select size=\"1\" name=\"propForm\" id=\"ICCProfile\" onchange=\"toggleIccProfileFormat(this)\"><option value=\"\"></option>";
					ICCProfileList l = DataFactory.Instance.ICCProfiles;
					foreach (ICCProfile e in l)
					{
						iccProfiles += "<option value=\"" + e.Filename + "\"";
						if (e.Filename.Equals(cf.ICCProfile))
							iccProfiles += " selected";
						iccProfiles += ">" + e.DisplayName + "</option>";
					}
					iccProfiles += "</select>";
					iccProfiles += "</td></tr>";
				}

				table += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/EditConversionFormatHeading");
			}
			else
			{
				dataTypes += "<select name=\"propForm\" id=\"FormatList\" width=\"169px\">";
				string[] formatTypes = ConversionFormatTypeFactory.ConversionFormatDescriptions;
				for (int i = 0; i < formatTypes.Length; i++)
				{
					dataTypes += "<option value=\"" + formatTypes[i] + "\">" + formatTypes[i] + "</option>";
				}
				dataTypes += "</select>";

				table += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/NewConversionFormatHeading");
			}
			table += "<tr>";

			// Only existing formats show their numeric id row.
			if (id != -1)
			{
				table += "<td>Id:</td>";
				table += "<td>" + id + "</td>";
				table += "<td></td></tr><tr>";
			}

			table += "<td width=\"20%\">" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/NameTitle") + "</td>";
			table += "<td><input type=\"text\" name=\"propForm\" id=\"Name\" value=\"" + name + "\" maxlength=\"100\" columns=\"30\" /></td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/FormatTitle") + "</td>";
			table += "<td>" + dataTypes + "</td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/WidthTitle") + "</td>";
			table += "<td><input type=\"text\" name=\"propForm\" id=\"Width\"  value=\"" + width + "\" maxlength=\"100\" columns=\"30\" /></td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/HeightTitle") + "</td>";
			table += "<td><input type=\"text\" name=\"propForm\" id=\"Height\" value=\"" + height + "\" maxlength=\"100\" columns=\"30\" /></td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/DPITitle") + "</td>";
			table += "<td><input type=\"text\" name=\"propForm\" id=\"Dpi\" value=\"" + dpi + "\" maxlength=\"100\" columns=\"30\" /></td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/CompressionQualityTitle") + "</td>";
			table += "<td><input type=\"text\" name=\"propForm\" id=\"CompressionQuality\" value=\"" + compressionQuality + "\" MaxLength=\"3\" Columns=\"4\" /></td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/KeepAspectRatioTitle") + "</td>";
			table += "<td><input type=\"checkbox\" name=\"propForm\" id=\"KeepAspectRatio\" " + keepAspectRatio + " /></td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/UnsharpMask") + ":</td>";
			table += "<td><input type=\"checkbox\" name=\"propForm\" id=\"UnsharpMask\" " + unsharpMask + " /></td>";
			table += "<td></td></tr><tr>";
			table += "<td>" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/Edit/SpecialEffects/Effects") + ":</td>";
			// The visible effect names and the hidden id list are both filled from
			// GetEffectString. The editEffects(id) button on the client is expected to keep them
			// in step.
			table += "<td id=\"EffectNames\">" + GetEffectString(cf, true) + "</td>";
			table += "<td><input type=\"button\" value=\"" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/ConversionFormatsAdmin/EditButton") + "\" onclick=\"editEffects(" + id + ")\" />";
			table += "<input type=\"hidden\" id=\"Effects\" name=\"propForm\" value=\"" + GetEffectString(cf, false) + "\"></td>";
			table += "</tr>";
			table += iccProfiles;

			table += "</table>";

			if (id > -1)
			{
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/UpdateButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/DeleteButton") + "\" onclick=\"" + _clientId + "Delete(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />";
			}
			else
			{
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/AddButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />";
			}

			return table;
		}

		/// <summary>
		/// Conversion formats have no usage list, so GetListHtml always receives "" for them.
		/// </summary>
		private static string GetConversionListHtml()
		{
			return "";
		}

		/// <summary>
		/// Parses the '#'-joined conversion form, collects all validation errors, then saves the
		/// format and notifies listeners. Returns "" or throws one exception whose message holds
		/// every error, joined with "&lt;br/&gt;".
		/// </summary>
		private static string SaveConversion(int id, string cfList)
		{
			string name = "";
			string formatDescription = "";
			int width = 0;
			int height = 0;
			int dpi = 0;
			int compressionQuality = 0;
			bool keepAspectRatio = false;
			bool unsharpMask = false;
			string iccProfile = "";
			List<ImageEffect> effects = new List<ImageEffect>();

			string[] cfs = cfList.Split('#');

			foreach (string cf in cfs)
			{
				// This split has no limit, so only the text between the first and second colon is
				// kept. "Name:a:b" gives name "a".
				string[] param = cf.Split(':');
				switch (param[0].ToLower())
				{
					case "name":
						name = param[1];
						break;

					case "formatlist":
						formatDescription = param[1];
						break;

					// A blank field leaves the value at 0. Otherwise StringUtil.ToInt is given -1
					// as its second argument, and any negative result is reported by the checks
					// below.
					case "width":
						if (param[1] != "")
							width = StringUtil.ToInt(param[1], -1);
						break;

					case "height":
						if (param[1] != "")
							height = StringUtil.ToInt(param[1], -1);
						break;

					case "dpi":
						if (param[1] != "")
							dpi = StringUtil.ToInt(param[1], -1);
						break;

					case "compressionquality":
						if (param[1] != "")
							compressionQuality = StringUtil.ToInt(param[1], -1);
						break;

					case "keepaspectratio":
						keepAspectRatio = bool.Parse(param[1]);
						break;

					case "unsharpmask":
						unsharpMask = bool.Parse(param[1]);
						break;

					case "iccprofile":
						iccProfile = param[1];
						break;

					// GetEffects returns null for an empty or "undefined" list, so the saved
					// format can get ImageEffects = null instead of an empty list.
					case "effects":
						effects = GetEffects(param[1]);
						break;
				}
			}

			//Validation
			string error = "";
			// The duplicate name check stops at the first other format with the same exact name
			// and adds a single message.
			ConversionFormatList cfl = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
			if (cfl == null)
				cfl = new ConversionFormatList();
			foreach (ConversionFormat cf in cfl)
			{
				if (cf.Name == name && cf.ConversionFormatId != id)
				{
					error += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorDuplicateName") + "<br/>";
					break;
				}
			}
			if (name == "")
				error += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorValidatingName") + "<br/>";
			if (formatDescription == "")
				error += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorValidatingFormat") + "<br/>";
			if (width < 0)
				error += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorValidatingWidth") + "<br/>";
			if (height < 0)
				error += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorValidatingHeight") + "<br/>";
			if (dpi < 0)
				error += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorValidatingDPI") + "<br/>";
			// Quality must lie from 0 to 100 inclusive. For example 120 adds the quality error,
			// while 0 passes and is shown as unset.
			if (compressionQuality < 0 || compressionQuality > 100)
				error += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorValidatingQuality") + "<br/>";
			// All problems are reported together. A blank name with width "-5" gives two messages
			// joined by "<br/>".
			if (error != "")
				throw new Exception(error);

			// The posted description string is turned back into a ConversionFormatTypes value,
			// which goes into the constructor along with the parsed fields and the effect list.
			ConversionFormatTypes formatType = ConversionFormatTypeFactory.GetConversionFormatType(formatDescription);
			var newCf = new ConversionFormat(id, name, formatType, height, width, dpi, keepAspectRatio, unsharpMask, false, iccProfile, compressionQuality, 0m)
			            	{ ImageEffects=effects };

			// editing - delete adjustment folders to make sure conversion takes place when the effects or the size changes
			if (newCf.ConversionFormatId > 0)
			{
				// The folder is ConversionFormatImageFolder/<id>/. It is removed recursively only
				// if it exists, and only for ids above 0, so a new format (-1) never touches the
				// disk.
				DirectoryInfo dir = new DirectoryInfo(DataFactory.Instance.ConversionFormatImageFolder.FullName + "/" + newCf.ConversionFormatId + "/");
				if(dir.Exists)
				{
					DataFactory.DeleteDirectory(dir, true, "SaveConversion(" + id + "," + cfList + ")");
				}
			}

			// Stored after the folder removal. A File notification follows, so listeners refresh
			// after the format has changed.
			DataFactory.Instance.SetConversionFormat(newCf);
			DataFactory.Instance.NotifyListeners(CachUpdateTypes.File, 0);
			return "";
		}

		/// <summary>
		/// Turns a comma-separated id list such as "3,7" into ImageEffect objects looked up through
		/// DataFactory. Empty entries from stray commas are skipped.
		/// </summary>
		private static List<ImageEffect> GetEffects(string ids)
		{
			// Null, empty, or "undefined" in any case returns null, not an empty list.
			if (string.IsNullOrEmpty(ids) || string.Equals(ids,"undefined",StringComparison.CurrentCultureIgnoreCase))
				return null;

			try
			{
				var eff = new List<ImageEffect>();
				string[] idArr = ids.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string sid in idArr)
				{
					int id = int.Parse(sid);
					ImageEffect ie = DataFactory.Instance.GetImageEffectById(id);
					// An unknown id stops the whole parse. Partial lists are never returned.
					if (ie == null)
						throw new Exception(String.Format("No effect with id {0} exists. Conversion format could not be saved.", id));
					eff.Add(ie);
				}
				return eff;
			}
			catch (Exception e)
			{
				// Both int.Parse failures and unknown ids are wrapped in an ApplicationException.
				// It carries the raw string, or "<null>", and keeps the original as the inner
				// exception.
				throw new ApplicationException("Error parsing effects string: " + (ids ?? "<null>"), e);
			}
		}

		/// <summary>
		/// Deletes a conversion format only when IsConversionFormatUsed is false. Otherwise it
		/// throws the translated ErrorDeleting message.
		/// </summary>
		private static string DeleteConversion(int id)
		{
			if (!DataFactory.Instance.IsConversionFormatUsed(id))
				DataFactory.Instance.DeleteConversionFormat(id);
			else
				throw new Exception(TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ErrorDeleting"));

			return "";
		}
		#endregion

		#region MaxSize
		/// <summary>
		/// Lists the max size values that AlbumViewRightsProvider returns, built on the ImageVault
		/// connection string. Each row selects by MaxSizeId.
		/// </summary>
		private string GetMaxSizeTableHtml()
		{
			AlbumViewRightsProvider avrp = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
			StringBuilder sb = new StringBuilder();
			sb.Append("<table class=\"settingsTable wide\"><tr><th><span>");
			sb.Append(TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/Col"));
			sb.Append("<img src=\"../Images/icon_help_small.png\" style=\"cursor: pointer;\" onclick=\"showHelp('" + TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath") + "Admin.aspx#MaxSize')\" alt=\"" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowHelp") + "\">");
			sb.Append("</span></th></tr>");

			CategoryList cats = DataFactory.Instance.Categories;
			cats.SortByName();
			// Rows appear in the order GetMaxSizes returns them.
			foreach (var size in avrp.GetMaxSizes())
			{
				sb.Append("<tr style='cursor:pointer;' ");
				sb.Append("onclick=\"" + _clientId + "Select(" + size.MaxSizeId + ", this)\">");
				sb.Append("<td>" + Server.HtmlEncode(size.MaxSize.ToString()));
				sb.Append("</td></tr>");
			}

			sb.Append("</table>");

			sb.Append("<input type=\"button\" id=\"btnNew\" value=\"" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/NewButton") + "\" onclick=\"" + _clientId + "New()\" />");

			return sb.ToString();
		}

		/// <summary>
		/// Builds the max size form with one "MaxSize" text input. For an existing id, GetMaxSizes
		/// is scanned for the matching MaxSizeId.
		/// </summary>
		private string GetMaxSizeFormHtml(int id)
		{
			AlbumViewRightsProvider avrp = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
			string name = "";

			string table = "<table class=\"settingsTable wide\"><tr><th colspan=\"3\">";

			if (id != -1)
			{
				// If no entry matches the id, the box stays empty but the form still offers Update
				// and Delete.
				foreach (var size in avrp.GetMaxSizes())
				{
					if (size.MaxSizeId == id)
					{
						name = size.MaxSize.ToString();
						break;
					}
				}

				table += TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/EditHeading");
			}
			else
				table += TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/NewHeading");
			table += "</th></tr>";

			table += "<tr><td>" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/Title") + "</td>";
			table += "<td><input type=\"text\" name=\"propForm\" id=\"MaxSize\" value=\"" + name + "\" maxlength=\"100\" columns=\"50\" /><td>";

			table += "</tr></table>";

			if (id > -1)
			{
				table += "<input type=\"button\"value=\"" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/UpdateButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/DeleteButton") + "\" onclick=\"" + _clientId + "Delete(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />";
			}
			else
			{
				table += "<input type=\"button\"value=\"" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/AddButton") + "\" onclick=\"" + _clientId + "Save(" + id + ")\" />";
				table += "<input type=\"button\"value=\"" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/CancelButton") + "\" onclick=\"" + _clientId + "Cancel()\" />";
			}
			return table;
		}

		/// <summary>
		/// Lists the albums that use the given max size, as name and album id. The heading is added
		/// only when at least one album is found, so "" means the size is unused.
		/// </summary>
		private static string GetMaxSizeListHtml(int sizeId)
		{
			AlbumViewRightsProvider avrp = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
			string list = string.Empty;

			foreach (var size in avrp.GetAlbumsWithMaxSize(sizeId))
			{
				list += HttpUtility.HtmlEncode(size.IS_Album.AlbumName) + " (" + size.IS_Album.Album_id + ")<br />";
			}

			// The heading goes in front only after the loop, because whether it is needed depends
			// on the list being non-empty.
			if (list != string.Empty)
				list = TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/UsedByAlbumHeading") + " : <br /><br />" + list;

			return list;
		}

		/// <summary>
		/// Parses a single "MaxSize:800," entry. The trailing comma is cut off and the text after
		/// the first colon must be an integer, or int.Parse throws, so this example saves 800.
		/// </summary>
		private static string SaveMaxSize(int id, string msList)
		{
			AlbumViewRightsProvider avrp = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);

			msList = msList.Substring(0, msList.Length - 1); // remove trailing ,
			int maxSizeSaveValue = int.Parse(msList.Substring(msList.IndexOf(':') + 1));

			// A negative id (the form sends -1) creates a new max size, and any other id updates
			// that entry.
			if (id < 0)
			{
				avrp.CreateMaxSize(maxSizeSaveValue);
			}
			else
			{
				avrp.UpdateMaxSize(id, maxSizeSaveValue);
			}

			return "";
		}

		/// <summary>
		/// Deletes a max size only if no album uses it. Otherwise it throws the translated
		/// ErrorDeleting message.
		/// </summary>
		private static string DeleteMaxSize(int id)
		{
			AlbumViewRightsProvider avrp = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);

			// Usage is found by reusing GetMaxSizeListHtml. Any non-empty markup means at least
			// one album still refers to this size.
			if (GetMaxSizeListHtml(id) == string.Empty)
				avrp.DeleteMaxSize(id);
			else
				throw new Exception(TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/ErrorDeleting"));

			return "";
		}
		#endregion
	}
}
