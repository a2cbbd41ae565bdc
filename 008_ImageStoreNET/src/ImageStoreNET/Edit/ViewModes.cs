using System;

namespace ImageStoreNET.Edit
{
    /// <summary>
    /// Defines the modes in which the images can be viewed from the image archive.
    /// </summary>
    public enum ViewModes
    {
        /// <summary>
        /// Images are displayed in table format with the image thumbnail, title and properties.
        /// </summary>
        Thumbnails, 

        /// <summary>
        /// Images are displayed line by line, with the image thumbnail containing the properties as captions, 
        /// in individual fields.
        /// </summary>
        Description, 
        
        /// <summary>
        /// Images are displayed line by line, with the image thumbnail, and its properties shown.
        /// </summary>
        Details,
        
        /// <summary>
        /// Internal: Invalid/Not set. Index out of range.
        /// </summary>
        Invalid = 255
    }
}
