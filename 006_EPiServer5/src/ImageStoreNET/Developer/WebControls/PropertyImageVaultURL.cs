/*
 * A string property type, registered as a page definition plug-in, that is edited with a
 * PropertyURLControl. It reports its own string as the one used file URL whenever
 * UrlBuilder.ParseUrl accepts that string.
 */
using System;
using System.Collections.Generic;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;

using ImageStoreNET.Developer.Core;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS;

namespace ImageStoreNET.Developer.WebControls
{
	[Serializable]
	[PageDefinitionTypePlugIn]
	public class PropertyImageVaultURL : EPiServer.Core.PropertyString , IImageVaultTraceableContent
	{

		#region IImageVaultTraceableContent Members

		private List<string> _usedFileURLList;
		public List<string> UsedFileURLList
		{
			get
			{
				// The list is built once and cached; while String is null or fails to parse, it
				// stays null and is worked out again on the next read.
				if( _usedFileURLList == null && String != null )
				{
					ImageStoreNET.Classes.Util.UrlBuilder url = ImageStoreNET.Classes.Util.UrlBuilder.ParseUrl( String );
					if( url != null )
					{
						_usedFileURLList = new List<string>{ String };
					}
				}
				return _usedFileURLList;
			}
		}

		#endregion


		public PropertyImageVaultURL()
		{
			urlControl = new PropertyURLControl();
		}

		private PropertyURLControl urlControl;

		public string ValueString {
			get { return String; }
			set { String = value; }
		}

		/// <summary>
		/// Returns a new PropertyURLControl on every call.
		/// </summary>
		public override IPropertyControl CreatePropertyControl()
		{
			if( urlControl != null )
			{
				return new PropertyURLControl();
			}
			return new PropertyURLControl();
		}
	}
}
