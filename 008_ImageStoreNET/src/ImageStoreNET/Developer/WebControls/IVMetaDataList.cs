/*
 * Repeats an item template once for each metadata entry of a file. The entries come from FileId,
 * else from an enumerable DataSource of IVMetaData, else from the nearest ancestor IFileSource.
 * Each entry gets its own IVMetaDataTemplateContainer, so template bindings reach it through
 * CurrentMetaData. DataBind drops the cached entries first, so a new FileId or DataSource takes
 * effect on every bind.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Developer.Core;


namespace ImageStoreNET.Developer.WebControls {
	[ToolboxData("<{0}:IVMetaDataList runat=server></{0}:IVMetaDataList>")]
	[ParseChildren(ChildrenAsProperties=true)]
	public class IVMetaDataList : Control, INamingContainer, IEnumerable {
		private ITemplate _itemTemplate;
		private IVMetaDataCollection _metaDataCollection;
		private object _dataSource;
		private static readonly string FILE_ID="_ivfileid";

		public IVMetaDataList() {
			FileId = -1;
		}

		#region Properties
		[Bindable(true)]
		public int FileId {
			get { return (int)ViewState[FILE_ID]; }
			set { ViewState[FILE_ID]=value; }
		}
		public object DataSource {
			get { return _dataSource; }
			set { _dataSource = value; }
		}
		/// <summary>
		/// Each DataSource element is cast to IVMetaData, so an element of any other type throws.
		/// The enumerator is reset both before and after copying.
		/// </summary>
		private IVMetaDataCollection MetaData {
			get {
				if(_metaDataCollection == null){
					if(FileId != -1){
						IVFileData file = new IVFileData(FileId);
						_metaDataCollection = file.MetaData;
					}else if(_dataSource != null){
						_metaDataCollection = new IVMetaDataCollection();
						IEnumerator myEnumerator = ((IEnumerable)_dataSource).GetEnumerator();
						myEnumerator.Reset();
						while(myEnumerator.MoveNext())
							_metaDataCollection.Add((IVMetaData)myEnumerator.Current);
						myEnumerator.Reset();
					}else{
						IFileSource fileSource = LoadFileSource();
						_metaDataCollection = fileSource.CurrentFile.MetaData;
					}
				}
				return _metaDataCollection;
			}
		}
		[TemplateContainer(typeof(IVMetaDataTemplateContainer))]
		public ITemplate ItemTemplate {
			get { return _itemTemplate; }
			set { _itemTemplate = value; }
		}
		#endregion
		protected IVMetaDataCollection GetFormats() {
			return MetaData;
		}
		protected override void Render(HtmlTextWriter writer) {
			RenderChildren(writer);

		}

		#region Common Items
		/// <summary>
		/// Example: three entries give three containers, each holding its own copy of the
		/// template's controls. With no template or no entries, nothing is rendered.
		/// </summary>
		protected override void CreateChildControls() {
			if(_itemTemplate != null && MetaData.Count != 0){
				for(int i = 0; i < MetaData.Count; i++) {
					Control container = new IVMetaDataTemplateContainer(MetaData[i]);
					_itemTemplate.InstantiateIn(container);
					Controls.Add(container);
				}
			}
		}
		public override void DataBind(){
			_metaDataCollection = null;
			base.OnDataBinding(EventArgs.Empty);
			Controls.Clear();

			ClearChildViewState();
			ChildControlsCreated = false;
			this.CreateChildControls();
			ChildControlsCreated = true;
			TrackViewState();
			for(int i = 0; i < Controls.Count; i++)
				Controls[i].DataBind();
		}
		#endregion

		#region Streamline
		// Streamline
		public IEnumerator GetEnumerator(){
			// Enumerating the control resolves the metadata through the same lazy lookup that
			// rendering uses.
			return MetaData.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Walks up the parents, excluding the page, and returns null if none of them implements
		/// IFileSource.
		/// </summary>
		private IFileSource LoadFileSource() {
			Control currNode = this.Parent;

			while(currNode != this.Page && currNode != null){
				if(currNode is IFileSource)
					return currNode as IFileSource;
				currNode = currNode.Parent;
			}
			return null;
		}
	}
}
