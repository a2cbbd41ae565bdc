/*
 * Plain data holders with public fields and no logic: a response carries a parent ID, a client
 * control ID, an admin flag and a list of items, each describing one child node.
 */
using System.Collections.Generic;

namespace ImageStoreNET.WS.Ajax
{
    public class AjaxTreeResponse
    {
        public int ParentID;
        public string ControlClientID;
        public bool AdminMode;
        /// <summary>
        /// The constructor leaves this null, so a caller must assign a list before adding items.
        /// </summary>
        public List<AjaxTreeResponseItem> Items;

        public AjaxTreeResponse()
        {

        }
    }

    public class AjaxTreeResponseItem
    {
        public int ID;
        public string NodeID;
        public string AlbumID;
        public string Name;
        public string Description;        
        public bool HasChildren;
        public bool HasRightsBelow;
        public bool HasViewRights;
        public int NumberOfImages;
        public string SizeLimit;        
        public bool IsArchived;

        public AjaxTreeResponseItem()
        {

        }
    }
}
