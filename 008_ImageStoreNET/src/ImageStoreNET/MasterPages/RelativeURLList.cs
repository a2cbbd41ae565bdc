using System;
using System.Collections;
using System.Web.UI;

namespace ImageStoreNET.MasterPages
{
    /// <summary>
    /// Keeps track of all the URLs for CSS and JavaScript file source placeholders
    /// In addition, also converts the URL to an absolute path if 
    /// a path relative to the application root starts with ~/
    /// </summary>
    class RelativeURLList : CollectionBase
    {
        // read only collection accessor
        public string this[int i] {
            // The cast holds because Add stores only non-empty trimmed strings.
            get { return (string)List[i]; }
        }

        // add urls one at a time, trapping: null, blank, duplicates, and starting with ~
        public void Add(string urlThatCouldContainTildes)
        {
            // Null is ignored rather than thrown.
            if (urlThatCouldContainTildes != null)
            {
                // Trimming first means whitespace-only input is dropped, and padded copies are
                // deduplicated against the unpadded form.
                urlThatCouldContainTildes = urlThatCouldContainTildes.Trim();  // get rid of extra spaces

                if (urlThatCouldContainTildes.Length > 0)
                {
                    // check for ~ project urls
                    if (urlThatCouldContainTildes.IndexOf("~/") > -1)
                        // reassign with absolute path
                        urlThatCouldContainTildes = urlThatCouldContainTildes.Replace("~/", ImageStoreNET.Classes.Data.DataFactory.Instance.EPsRootDir);

                    // check for duplicates
                    if (!(_hash.Contains(urlThatCouldContainTildes)))
                    {
                        // urls are unique at this point, add to hash and list
                        _hash.Add(urlThatCouldContainTildes, urlThatCouldContainTildes);
                        // The list keeps insertion order and the first occurrence wins; the
                        // duplicate check runs after "~/" expansion.
                        List.Add(urlThatCouldContainTildes);
                    }
                }
            }
        }

        // membership
        private readonly Hashtable _hash = new Hashtable();
    }
}
