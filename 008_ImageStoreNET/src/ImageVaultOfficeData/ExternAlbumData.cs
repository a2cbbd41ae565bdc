using System;
using System.Collections.Generic;

namespace ImageVaultOfficeData
{
    /// <summary>
    /// An album as the web service sends it: its place in the tree, and the metadata and categories its images may have.
    /// </summary>
    public class ExternAlbumData
    {
        public int AlbumID { get; set; }
        public string Name { get; set; }
        public int ParentAlbumID { get; set; }
        public List<ExternMetaData> Metadata { get; set; }
        public List<ExternCategory> Categories { get; set; }

        /// <summary>
        /// Leaves Metadata and Categories null, so callers must assign them before iterating.
        /// </summary>
        public ExternAlbumData()
        {
        }

        /// <summary>
        /// The lists are stored as passed, not copied, so later changes by the caller show through.
        /// </summary>
        public ExternAlbumData(int albumID, string name, int parentAlbumID, List<ExternMetaData> metadata, List<ExternCategory> categories)
        {
            AlbumID = albumID;
            Name = name;
            ParentAlbumID = parentAlbumID;
            Metadata = metadata;
            Categories = categories;
        }
    }
}
