/*
 * Typed list of link plugins built on CollectionBase, used by the dialog to hold loaded plugins
 * and their filtered subsets. The indexer and Add, Insert and Remove pass through to the inner
 * list. Its hooks throw ArgumentException for any value that is not a plugin, null included, so
 * the list holds only plugins.
 */
using System;
using System.Collections;


namespace DradeRa.Edit.Beldavia.DradeRa
{
	/// <summary>
	/// Summary description for IBeldaviaLinkEditorPluginList.
	/// </summary>
	public class IBeldaviaLinkEditorPluginList: CollectionBase 
	{
		public IBeldaviaLinkEditorPlugin this[int i] 
		{
			get { return (IBeldaviaLinkEditorPlugin) List[i]; }
			set { List[i] = value; }
		}

		public int Add(IBeldaviaLinkEditorPlugin iBeldaviaLinkEditorPlugin) 
		{ 
			return( List.Add(iBeldaviaLinkEditorPlugin) );
		}

		public void Remove(IBeldaviaLinkEditorPlugin iBeldaviaLinkEditorPlugin) 
		{
			List.Remove(iBeldaviaLinkEditorPlugin);
		} 
		
		/// <summary>
		/// Compares by reference, since == on an interface type cannot be overloaded, and returns
		/// -1 when the plugin is absent; a plugin added twice reports its first index.
		/// </summary>
		public int GetIndex(IBeldaviaLinkEditorPlugin iBeldaviaLinkEditorPlugin) 
		{
			for(int i=0; i<Count; i++) 
				if(this[i] == iBeldaviaLinkEditorPlugin)
					return i;

			return -1;
		}

		public void Insert( int index, IBeldaviaLinkEditorPlugin iBeldaviaLinkEditorPlugin) 
		{
			List.Insert(index, iBeldaviaLinkEditorPlugin);
		}

		protected override void OnInsert(int index, Object value) 
		{	
			if (!(value is IBeldaviaLinkEditorPlugin))
				throw new ArgumentException("value must be of type IBeldaviaLinkEditorPlugin.", "value");
		}
	
		protected override void OnRemove(int index, Object value) 
		{
			if(!(value is IBeldaviaLinkEditorPlugin))
				throw new ArgumentException("value must be of type IBeldaviaLinkEditorPlugin.", "value");
		}
	
		protected override void OnSet(int index, Object oldValue, Object newValue) 
		{ 
			if (!(newValue is IBeldaviaLinkEditorPlugin))
				throw new ArgumentException( "newValue must be of type IBeldaviaLinkEditorPlugin.", "newValue");
		}

		protected override void OnValidate(Object value) 
		{
			if (!(value is IBeldaviaLinkEditorPlugin))
				throw new ArgumentException("value must be of type IBeldaviaLinkEditorPlugin.");
		}
	}
}
