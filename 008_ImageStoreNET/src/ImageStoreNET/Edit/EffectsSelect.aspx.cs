/*
 * Splits all image effects into those chosen by the comma-separated "ids" query value and those
 * not chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Admin;

namespace ImageStoreNET.Edit
{
	public class SelectEffectsPopup : AdminBaseForm
	{
		public IEnumerable<ImageEffect> AllEffects
		{
			get
			{
				return DataFactory.Instance.AllImageEffects;
			}
		}

		public IEnumerable<int> SelectedEffectIds
		{
			get
			{
				// A missing "ids" key throws here. Empty entries are dropped, so "3,,5" yields 3
				// and 5. The parse is deferred and runs again on each enumeration.
				var split = Request.QueryString["ids"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				return split.Select(x => Int32.Parse(x));
			}
		}

		public List<ImageEffect> AvailableEffects
		{
			get
			{
				var all = AllEffects;
				var selected = SelectedEffectIds;
				return all.Where(x => !selected.Contains(x.EffectId)).ToList();
			}
		}

		public List<ImageEffect> SelectedEffects
		{
			get
			{
				// Keeps the query order and repeats duplicates. An id with no matching effect
				// makes First throw.
				return SelectedEffectIds.Select(id => AllEffects.Where(fx => fx.EffectId == id).First()).ToList();
			}
		}
	}
}
