/*
 * Tells the configuration system how to build and key the RemoteSites entries: each add element
 * becomes a RemoteSitesConfigurationElement, and its Url is its key in a BasicMap collection.
 */
namespace ImageStoreNET.Classes.Data
{
    using System.Configuration;

    public class RemoteSitesConfigurationElementCollection : ConfigurationElementCollection
    {
        #region Public methods

        protected override ConfigurationElement CreateNewElement()
        {
            return new RemoteSitesConfigurationElement();
        }

        /// <summary>
        /// Returns null for an element of any other type and otherwise its Url, so two entries with
        /// the same Url share one key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            RemoteSitesConfigurationElement rsce = element as RemoteSitesConfigurationElement;
            if (rsce == null)
            {
                return null;
            }

            return rsce.Url;
        }

        #endregion

        #region Public properties

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "add";
            }
        }

        /// <summary>
        /// Positional access; the as cast yields null if the element at that index has another
        /// type.
        /// </summary>
        public RemoteSitesConfigurationElement this[int index]
        {
            get
            {
                return BaseGet(index) as RemoteSitesConfigurationElement;
            }
        }

        #endregion
    }
}
