/*
 * Holds one configured remote site as a configuration element with the attributes Url, Name,
 * UserName and Password. Each property reads and writes the element's own property bag by
 * attribute name, so the string in each ConfigurationProperty attribute and the one in its indexer
 * must stay the same.
 */
namespace ImageStoreNET.Classes.Data
{
    using System.Configuration;

    /// <summary>
    /// A remote site (add element of the RemoteSites collection) whose cache is notified when data changes.
    /// </summary>
    public class RemoteSitesConfigurationElement : ConfigurationElement
    {
        #region Public properties

        /// <summary>
        /// Url is required and is the element's key. Name, UserName and Password default to an
        /// empty string when the attribute is absent, so reading them gives "" rather than null.
        /// </summary>
        [ConfigurationProperty("Url", IsKey = true, IsRequired = true)]
        public string Url
        {
            get
            {
                return (string)this["Url"];
            }
            set
            {
                this["Url"] = value;
            }
        }

        [ConfigurationProperty("Name", DefaultValue = "", IsRequired = false)]
        public string Name
        {
            get
            {
                return (string)this["Name"];
            }
            set
            {
                this["Name"] = value;
            }
        }

        [ConfigurationProperty("UserName", DefaultValue = "", IsRequired = false)]
        public string UserName
        {
            get
            {
                return (string)this["UserName"];
            }
            set
            {
                this["UserName"] = value;
            }
        }

        [ConfigurationProperty("Password", DefaultValue = "", IsRequired = false)]
        public string Password
        {
            get
            {
                return (string)this["Password"];
            }
            set
            {
                this["Password"] = value;
            }
        }

        #endregion
    }
}
