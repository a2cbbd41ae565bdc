/*
 * Exposes the application's configuration section as string properties plus a RemoteSites element
 * collection, all kept in the ConfigurationElement property bag. Each attribute property declares
 * its XML name and default, and many add a StringValidator, so the configuration system rejects a
 * bad value when the section is loaded or a property is assigned rather than when the value is
 * used. Every attribute getter reads through the public string indexer below, which returns null
 * instead of throwing. Setters pass through that indexer to the base store unchanged. Flags and
 * numbers such as DisableCache or MaxDegreeOfParallelism also come back as strings, so callers
 * must parse them.
 */
namespace ImageStoreNET.Classes.Data
{
    using System;
    using System.Configuration;
    using System.Linq;

    public class ImageVaultConfigurationSection : ConfigurationSection
    {
        #region Name constants

        /// <summary>
        /// These names are used both in the ConfigurationProperty attributes and in the indexer
        /// calls of the last three properties, so the XML attribute name and the lookup key cannot
        /// drift apart.
        /// </summary>
        private const string ConvertedDataObjectsCacheTimeoutName = "ConvertedDataObjectsCacheTimeout";
        private const string PrePopulateConvertedDataObjectsCacheName = "PrePopulateConvertedDataObjectsCache";
        private const string MaxDegreeOfParallelismName = "MaxDegreeOfParallelism";
        
        #endregion
        #region Indexer
        
        /// <summary>
        /// Public string view of the property bag that hides the base indexer; because it is
        /// declared in this class, the this[...] calls in the properties below resolve to it and
        /// not to the base one.
        /// </summary>
        public string this[string name]
        {
            get
            {
                try
                {
                    // Checking Properties first makes an unknown name return null instead of
                    // reaching the base lookup, e.g. this["NoSuchKey"] yields null.
                    if (this.Properties.Contains(name))
                    {
                        // The as cast turns a stored value of another type into null rather than
                        // an InvalidCastException.
                        return base[name] as string;
                    }

                    return null;
                }
                catch(Exception )
                { 
                    // Any failure while reading is swallowed, so a getter never throws from here,
                    // and callers cannot tell a failed read from an absent setting.
                    return null;
                }
            }

            set
            {
                // Writes skip the Properties check: name and value go straight to the base
                // indexer, so its validation and any exception it raises reach the caller.
                base[name] = value;
            }
        }

        #endregion
        #region Collections

        /// <summary>
        /// Binds the RemoteSites child element; inside it, add, clear and remove tags edit the
        /// collection, whose entries are keyed by their Url in
        /// RemoteSitesConfigurationElementCollection.GetElementKey.
        /// </summary>
        [ConfigurationCollection(typeof(ConfigurationElementCollection), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
        [ConfigurationProperty("RemoteSites", IsDefaultCollection = false)]
        public RemoteSitesConfigurationElementCollection RemoteSites
        {

            get
            {
                // Returns null when nothing is stored under RemoteSites; the as cast on the next
                // line also yields null if the stored value has another type.
                if (base["RemoteSites"] == null)
                {
                    return null;
                }
                return base["RemoteSites"] as RemoteSitesConfigurationElementCollection;
            }

        }
        #endregion

        #region Attributes

        /// <summary>
        /// Defaults to the empty string when the attribute is missing, and no validator limits its
        /// content; SitePrefix below behaves the same way.
        /// </summary>
        [ConfigurationProperty("UserPrefix", DefaultValue = "", IsRequired = false)]
        public string UserPrefix
        {
            get
            {
                return (string)this["UserPrefix"];
            }

            set
            {
                this["UserPrefix"] = value;
            }
        }

        [ConfigurationProperty("SitePrefix", DefaultValue = "", IsRequired = false)]
        public string SitePrefix
        {
            get
            {
                return (string)this["SitePrefix"];
            }

            set
            {
                this["SitePrefix"] = value;
            }
        }

        /// <summary>
        /// Getter only, so code cannot assign it; the value stays text, and any conversion to a
        /// number of minutes is left to callers.
        /// </summary>
        [ConfigurationProperty("ImagesExpiresInMinutes", IsRequired = false)]
        public string ImagesExpiresInMinutes
        {
            get
            {
                return (string)this["ImagesExpiresInMinutes"];
            }
        }

        /// <summary>
        /// MinLength 1 forbids an empty path. The default passes the validator because $ and \ are
        /// not in the invalid-character list, and this class does not replace the $webServerPath$
        /// token.
        /// </summary>
        [StringValidator(InvalidCharacters = "^*<>;'\"|", MinLength = 1, MaxLength = 255)]
        [ConfigurationProperty("ImagePathOriginal", DefaultValue = @"$webServerPath$\ImageStoreNET\Data\ImageDB", IsRequired = true)]
        public string ImagePathOriginal
        {
            get
            {
                return (string)this["ImagePathOriginal"];
            }
            set
            {
                this["ImagePathOriginal"] = value;
            }
        }

        /// <summary>
        /// Same validator and token-style default as ImagePathOriginal, so an empty value or one
        /// with a quote or semicolon fails validation.
        /// </summary>
        [StringValidator(InvalidCharacters = "^*<>;'\"|", MinLength = 1, MaxLength = 255)]
        [ConfigurationProperty("ShoppingOrderPath", DefaultValue = @"$webServerPath$\ImageStoreNET\Data\Orders", IsRequired = true)]
        public string ShoppingOrderPath
        {
            get
            {
                return (string)this["ShoppingOrderPath"];
            }
            set
            {
                this["ShoppingOrderPath"] = value;
            }
        }

        /// <summary>
        /// Group lists exclude a wider character set than the paths, including / and parentheses,
        /// but neither the backslash nor the comma; MinLength 1 makes an empty list invalid, and
        /// EditorGroups below uses the same rules.
        /// </summary>
        [StringValidator(InvalidCharacters = "~!@#%^&*()[]{}/;'\"|", MinLength = 1, MaxLength = 255)]
        [ConfigurationProperty("AdminGroups", DefaultValue = @"Administrators", IsRequired = true)]
        public string AdminGroups
        {
            get
            {
                return (string)this["AdminGroups"];
            }
            set
            {
                this["AdminGroups"] = value;
            }
        }

        [StringValidator(InvalidCharacters = "~!@#%^&*()[]{}/;'\"|", MinLength = 1, MaxLength = 255)]
        [ConfigurationProperty("EditorGroups", DefaultValue = @"Administrators", IsRequired = true)]
        public string EditorGroups
        {
            get
            {
                return (string)this["EditorGroups"];
            }
            set
            {
                this["EditorGroups"] = value;
            }
        }

        /// <summary>
        /// IsRequired with an empty default: the attribute must appear in the section, but nothing
        /// here checks that its value is non-empty.
        /// </summary>
        [ConfigurationProperty("ImageVaultConnStr", DefaultValue = "", IsRequired = true)]
        public string ImageVaultConnStr
        {
            get
            {
                return (string)this["ImageVaultConnStr"];
            }
            set
            {
                this["ImageVaultConnStr"] = value;
            }
        }

        [ConfigurationProperty("ServiceCryptoKey", DefaultValue = "", IsRequired = false)]
        public string ServiceCryptoKey
        {
            get
            {
                return (string)this["ServiceCryptoKey"];
            }
            set
            {
                this["ServiceCryptoKey"] = value;
            }
        }

        /// <summary>
        /// MinLength 0 allows an empty value, and : and / are not excluded, so a full address
        /// passes; &amp; is excluded, so a value with more than one query parameter fails
        /// validation.
        /// </summary>
        [ConfigurationProperty("WebServiceURL", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "!@#%^&*()[]{};'\"|", MinLength = 0, MaxLength = 255)]
        public string WebServiceURL
        {
            get
            {
                return (string)this["WebServiceURL"];
            }
            set
            {
                this["WebServiceURL"] = value;
            }
        }

        [ConfigurationProperty("CrawlerUserAgents", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "!@#%^&*()[]{};'\"|", MinLength = 0, MaxLength = 255)]
        public string CrawlerUserAgents
        {
            get
            {
                return (string)this["CrawlerUserAgents"];
            }
            set
            {
                this["CrawlerUserAgents"] = value;
            }
        }

        /// <summary>
        /// Only the length is limited here, so any characters up to 255 are accepted.
        /// </summary>
        [ConfigurationProperty("EXIFCharTranslation", DefaultValue = "", IsRequired = false)]
        [StringValidator(MinLength = 0, MaxLength = 255)]
        public string EXIFCharTranslation
        {
            get
            {
                return (string)this["EXIFCharTranslation"];
            }
            set
            {
                this["EXIFCharTranslation"] = value;
            }
        }

        [ConfigurationProperty("CacheDebugFile", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "!@#%^&*()[]{};'\"|", MinLength = 0, MaxLength = 255)]
        public string CacheDebugFile
        {
            get
            {
                return (string)this["CacheDebugFile"];
            }
            set
            {
                this["CacheDebugFile"] = value;
            }
        }

        /// <summary>
        /// An empty default passes because MinLength is 0; the timeout stays text and must be
        /// parsed where it is used.
        /// </summary>
        [ConfigurationProperty("CacheTimeout", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "!@#%^&*()[]{};'\"|", MinLength = 0, MaxLength = 255)]
        public string CacheTimeout
        {
            get
            {
                return (string)this["CacheTimeout"];
            }
            set
            {
                this["CacheTimeout"] = value;
            }
        }

        /// <summary>
        /// No DefaultValue and a string type: the flag is whatever text is configured, and turning
        /// it into a boolean is left to callers.
        /// </summary>
        [ConfigurationProperty("DisableCache", IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|", MinLength = 0, MaxLength = 255)]
        public string DisableCache
        {
            get
            {
                return (string)this["DisableCache"];
            }
            set
            {
                this["DisableCache"] = value;
            }
        }

        /// <summary>
        /// No validator and no default: any text is accepted.
        /// </summary>
        [ConfigurationProperty("Domain", IsRequired = false)]
        public string Domain
        {
            get
            {
                return (string)this["Domain"];
            }
            set
            {
                this["Domain"] = value;
            }
        }

        [ConfigurationProperty("CryptoKey", DefaultValue = "CRYPTO_KEY_PLACEHOLDER", IsRequired = false)]
        public string CryptoKey
        {
            get
            {
                return (string)this["CryptoKey"];
            }
            set
            {
                this["CryptoKey"] = value;
            }
        }

        [ConfigurationProperty("CryptoIV", DefaultValue = "CRYPTO_IV_PLACEHOLDER", IsRequired = false)]
        public string CryptoIV
        {
            get
            {
                return (string)this["CryptoIV"];
            }
            set
            {
                this["CryptoIV"] = value;
            }
        }

        [ConfigurationProperty("ExportImageVaultProperties", IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|", MinLength = 0, MaxLength = 255)]
        public string ExportImageVaultProperties
        {
            get
            {
                return (string)this["ExportImageVaultProperties"];
            }
            set
            {
                this["ExportImageVaultProperties"] = value;
            }
        }

        /// <summary>
        /// The default is the string "false", not a bool, so it must be parsed like a configured
        /// value.
        /// </summary>
        [ConfigurationProperty("UseFileDependencies", IsRequired = false, DefaultValue = "false")]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|", MinLength = 0, MaxLength = 255)]
        public string UseFileDependencies
        {
            get
            {
                return (string)this["UseFileDependencies"];
            }
            set
            {
                this["UseFileDependencies"] = value;
            }
        }

        /// <summary>
        /// The default "-1" passes the validator because the minus sign is not an excluded
        /// character; it is still a string that callers must parse.
        /// </summary>
        [ConfigurationProperty("MaxImageDataSizeRestriction", DefaultValue = "-1", IsRequired = false)]
        [StringValidator(InvalidCharacters = "!@#%^&*()[]{};'\"|", MinLength = 0, MaxLength = 255)]
        public string MaxImageDataSizeRestriction
        {
            get
            {
                return (string)this["MaxImageDataSizeRestriction"];
            }
            set
            {
                this["MaxImageDataSizeRestriction"] = value;
            }
        }

        /// <summary>
        /// Same character rules and length limit as WebServiceURL, so an empty value is allowed.
        /// </summary>
        [ConfigurationProperty("ImageConverterWsUrl", DefaultValue = "", IsRequired = false)]
        [StringValidator(InvalidCharacters = "!@#%^&*()[]{};'\"|", MinLength = 0, MaxLength = 255)]
        public string ImageConverterWsUrl
        {
            get
            {
                return (string)this["ImageConverterWsUrl"];
            }
            set
            {
                this["ImageConverterWsUrl"] = value;
            }
        }

        /// <summary>
        /// The namespace of the CMS implementation (IConfig, IPage, ISecurity, ...): the EPiServer 4 or 5 bridge
        /// </summary>
        [ConfigurationProperty("CmsImplementation", DefaultValue = "ImageVault.EPiServer4", IsRequired = false)]
        public string CmsImplementation
        {
            get
            {
                // Getter only: the value comes from configuration or the declared default and
                // cannot be changed from code.
                return (string)this["CmsImplementation"];
            }
        }

        /// <summary>
        /// Validated with the same character set as DisableCache and ExportImageVaultProperties;
        /// like the other flags it remains a string.
        /// </summary>
        [ConfigurationProperty("UseLegacyUrls", IsRequired = false)]
        [StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;'\"|", MinLength = 0, MaxLength = 255)]
        public string UseLegacyUrls
        {
            get
            {
                return (string)this["UseLegacyUrls"];
            }
            set
            {
                this["UseLegacyUrls"] = value;
            }
        }

        /// <summary>
        /// No validator: any text, including a non-numeric timeout, is accepted at load time and
        /// has to be checked wherever it is parsed.
        /// </summary>
        [ConfigurationProperty(ConvertedDataObjectsCacheTimeoutName, IsRequired = false)]
        public string ConvertedDataObjectsCacheTimeout
        {
            get
            {
                return (string)this[ConvertedDataObjectsCacheTimeoutName];
            }
            set
            {
                this[ConvertedDataObjectsCacheTimeoutName] = value;
            }
        }

        [ConfigurationProperty(PrePopulateConvertedDataObjectsCacheName, IsRequired = false)]
        public string PrePopulateConvertedDataObjectsCache
        {
            get
            {
                return (string)this[PrePopulateConvertedDataObjectsCacheName];
            }
            set
            {
                this[PrePopulateConvertedDataObjectsCacheName] = value;
            }
        }

        /// <summary>
        /// Stored as text like the rest, with no range check; callers must convert it to a number
        /// before use.
        /// </summary>
        [ConfigurationProperty(MaxDegreeOfParallelismName, IsRequired = false)]
        public string MaxDegreeOfParallelism
        {
            get
            {
                return (string)this[MaxDegreeOfParallelismName];
            }
            set
            {
                this[MaxDegreeOfParallelismName] = value;
            }
        }

        #endregion
    }
}
