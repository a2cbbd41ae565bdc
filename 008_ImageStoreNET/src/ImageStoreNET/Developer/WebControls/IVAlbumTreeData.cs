using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// A web server control that renders an album and lets you define your own rendering by setting the databinding-properties
    /// </summary>
    [ToolboxData("<{0}:IVAlbumTreeData runat=server></{0}:IVAlbumTreeData>")]
    [ParseChildren(ChildrenAsProperties = true)]
    public class IVAlbumTreeData : Control, IEnumerable
    {
        IVAlbumDataCollection _albumDataCollection;
        static readonly string ALBUM_ID = "_ivalbumid";
        static readonly string ALBUM_PROPERTY = "_ivalbumproperty";
        static readonly string NR_OF_LEVELS = "_ivnrOfLevels";
        static readonly string EXPAND_ALL = "_ivexpandAll";
        static readonly string OPEN_ALBUM = "_ivopenalbum";
        object _dataSource;

		#region "Get/Set"
        /// <summary>
        /// Gets, sets, the number of sublevel to show. -1 = no limits (default) 0 = no sublevels
        /// </summary>
        public int NumberOfLevels
        {
            get
            {
                // These casts require a value in ViewState. The constructor stores defaults so the
                // getters do not fail on a missing key.
                return (int)ViewState[NR_OF_LEVELS];
            }
            set
            {
                ViewState[NR_OF_LEVELS] = value;
            }
        }
        /// <summary>
        /// Gets, sets where all the sublevels should be auto-expanded. (default false)
        /// </summary>
        public bool ExpandAll
        {
            get
            {
                return (bool)ViewState[EXPAND_ALL];
            }
            set
            {
                ViewState[EXPAND_ALL] = value;
            }
        }
        /// <summary>
        /// Gets, sets the current album. This API calls for this control are with special intent to be used together with Albumtree, Breadcrumb and similar controls displaying different views on a similar data source
        /// </summary>
		public int OpenAlbum
		{
			get
			{
				return (int)ViewState[OPEN_ALBUM];

			}
			set
			{
				ViewState[OPEN_ALBUM] = value;
			}
		}
        #endregion

        #region " Properties
        /// <summary>
        ///     Gets, sets, the root album.
        /// </summary>
        [Bindable(true)]
        public int AlbumId
        {
            get
            {
				return (int)ViewState[ALBUM_ID];
            }
            set
            {
				ViewState[ALBUM_ID] = value;
            }
        }
        /// <summary>
        /// Gets, sets the name of the propertyfield on a datasource where the rootalbum will be read from, if AlbumId is not set. <i>This propery can be modified when calling EPiServer internal server controls. External server controls such as, but not limited to, ISControls from Microsoft ASP controls will not work sucessfully</i>
        /// </summary>
        [Bindable(true)]
        public string AlbumProperty
        {
            get
            {
                // Returns null when unset, which turns off reading the root album from a page
                // property.
                return this.ViewState[ALBUM_PROPERTY] as string;
            }
            set
            {
                this.ViewState[ALBUM_PROPERTY] = value;
            }
        }
        /// <summary>
        ///     Gets, sets, the datasource
        /// </summary>
        public object DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                _dataSource = value;
            }
        }
        #endregion

        /// <summary>
        ///     Constructor. Sets the default values of the properties
        /// </summary>
        public IVAlbumTreeData()
        {
            // Defaults: no root album, unlimited depth, not expanded, no open album.
            AlbumId = 0;
            NumberOfLevels = -1;
            ExpandAll = false;
            OpenAlbum = 0;
        }

        #region " Data-related"

		/// <summary>
		///     Loads the albums from the datasource if it is set, otherwise from the album tree of AlbumId
		/// </summary>
		private void AddAlbums()
		{
			// Runs on every call, before the cache check. A page property can therefore change
			// AlbumId even though an already loaded collection is kept.
			ParseRootAlbum();

			if (_albumDataCollection == null)
			{
				_albumDataCollection = new IVAlbumDataCollection();

                // A DataSource takes precedence over AlbumId, and every item must be IVAlbumData
                // or the cast throws. The enumerator is disposed when it implements IDisposable.
                if (DataSource != null)
                {
                    IEnumerator ien = ((IEnumerable)DataSource).GetEnumerator();

                    while(ien.MoveNext())
                    {
                        _albumDataCollection.Add((IVAlbumData)ien.Current);
                    }
                    IDisposable disposableEnumerator = ien as IDisposable;
                    if (disposableEnumerator != null)
                    {
                        disposableEnumerator.Dispose();
                    }

                    return;
                }

				// With AlbumId 0 or below and no DataSource, the collection stays empty.
				if (AlbumId > 0)
				{
                    // ExpandAll loads the whole tree down to NumberOfLevels. Otherwise only the
                    // branches along OpenAlbum are loaded.
                    if (ExpandAll)
                    {
                        _albumDataCollection.AddRange(IVDataFactory.GetCompleteAlbumTree(AlbumId, NumberOfLevels));
                    }
                    else {
                        _albumDataCollection.AddRange(IVDataFactory.GetAlbumTree(AlbumId, OpenAlbum, NumberOfLevels));
                    }
				}
			}
		}
        /// <summary>
        /// Checks the AlbumProperty variable, reads the albumid from the specified propertyfield and sets the AlbumId variable accordingly
        /// </summary>
        private void ParseRootAlbum()
        {
            if (AlbumProperty != null)
            {
                // The page must derive from EPiServer.PageBase; any other page type makes this
                // cast throw.
                EPiServer.Core.PageData page = ((EPiServer.PageBase)this.Page).CurrentPage;
                if (AlbumProperty != null && page.Property.Exists(AlbumProperty) && !page.Property[AlbumProperty].IsNull)
                {
                    // A property value that cannot be cast to int is ignored, and AlbumId keeps
                    // its previous value.
                    try
                    {
                        AlbumId = (int)page[AlbumProperty];
                    }
                    catch
                    {
                    }
                }
            }
        }

		/// <summary>
		/// 	Calls on AddAlbums(). Is default to be used in the template to enable uniform functionality.
		/// </summary>
		/// <returns></returns>
		protected IVAlbumDataCollection GetAlbums()
		{
			AddAlbums();
            return _albumDataCollection;
		}
        /// <summary>
		///     Populates the controls in the control tree
		/// </summary>
		public override void DataBind()
		{
			// Clears the cache so the albums are reloaded. Old children and their view state are
			// removed before rebuilding.
			_albumDataCollection = null;
			// Only raises DataBinding here. Children are bound at the end, after they have been
			// rebuilt.
			base.OnDataBinding(EventArgs.Empty);
			this.Controls.Clear();
			base.ClearChildViewState();
			// False lets CreateChildControls run. It is set back to true afterwards so
			// EnsureChildControls does not build the children a second time.
			this.ChildControlsCreated = false;

			//add from template
			this.CreateChildControls();
			// set after creation
			this.ChildControlsCreated = true;
			TrackViewState();

			// Binds each template container so the expressions in the templates are evaluated.
			for (int i = 0; i < this.Controls.Count; i++)
			{
				this.Controls[i].DataBind();
			}
		}

        /// <summary>
        ///     Implementation of the IEnumerable interface
        /// </summary>
        /// <returns>IVAlbumDataCollection GetEnumerator</returns>
        public IEnumerator GetEnumerator()
        {
            // Loads the albums on first use, sharing the same cache as GetAlbums.
            AddAlbums();
            return _albumDataCollection.GetEnumerator();
        }
        #endregion
    }
}
