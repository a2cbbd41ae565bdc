using System;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// The members the CMS integration calls: the groups of the GUI plug-in and its news feed.
    /// </summary>
    public partial class DataFactory
    {
        /// <summary>
        /// The feed is held only in this instance's memory. The GUI plug-in sets and reads it.
        /// </summary>
        private string _cachedRssString;

        /// <summary>
        /// The groups whose members administer ImageVault (AdminGroups, comma separated)
        /// </summary>
        public UserList AdminGroups
        {
            // The setting is read again on every get, so a change shows up on the next access.
            get { return GetGroups( GetStringSetting( "AdminGroups" ) ); }
        }

        /// <summary>
        /// The groups whose members edit in ImageVault (EditorGroups, comma separated)
        /// </summary>
        public UserList EditorGroups
        {
            get { return GetGroups( GetStringSetting( "EditorGroups" ) ); }
        }

        /// <summary>
        /// True when the GUI plug-in shows the ImageVault news feed (EnableRss)
        /// </summary>
        public bool EnableRss
        {
            get { return GetBoolSetting( "EnableRss", false ); }
        }

        /// <summary>
        /// The news feed as the GUI plug-in last rendered it, or null when it has not been read
        /// </summary>
        public string CachedRssString
        {
            get { return _cachedRssString; }
            set { _cachedRssString = value; }
        }

        /// <summary>
        /// The groups of the CMS named in the list; names the CMS does not know are left out
        /// </summary>
        private UserList GetGroups( string names )
        {
            UserList groups = new UserList();
            // Commas and semicolons both separate names. Empty entries are dropped and names are
            // trimmed, so "Admins, ;Editors" looks up "Admins" and "Editors".
            foreach ( string name in names.Split( new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries ) )
            {
                User group = ISecurity.GetUser( name.Trim() );
                if ( group != null )
                {
                    groups.Add( group );
                }
            }
            return groups;
        }
    }
}
