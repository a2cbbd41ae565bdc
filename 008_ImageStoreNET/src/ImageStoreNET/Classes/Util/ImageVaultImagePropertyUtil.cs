/*
 * Reads an ImageVault image property's display attributes through the base class's attribute
 * lookup and caches the results lazily for each instance. ConversionFormatId prefers an explicit
 * "conversionformatid" attribute. Without one, it builds a temporary, web-safe UrlBuilder, applies
 * the sizing and format attributes through UpdateUrlBuilderFromAttributes, and reads the format id
 * back from the builder. That static helper is public and takes any string lookup function, so it
 * can fill a UrlBuilder from sources other than this property's attributes.
 */
#region

using System;
using Se.AlteTec;

#endregion

namespace ImageStoreNET.Classes.Util
{
    public class ImageVaultImagePropertyUtil : EPiServerPropertyUtil
    {
        /// <summary>
        /// Null means not yet computed. Once set, the value is returned unchanged for the rest of
        /// this instance's life.
        /// </summary>
        private string _conversionFormatId;
        private bool? _enableSelectConversionFormatWizard;

        public string ConversionFormatId
        {
            get
            {
                if (_conversionFormatId == null)
                {
                    int? conversionFormatId = GetAttributeValueAsInt("conversionformatid");

                    if (!conversionFormatId.HasValue)
                    {
                        // The fallback builder is used only if at least one of the mapped
                        // attributes is present; otherwise the id stays empty.
                        UrlBuilder ib = UrlBuilder.Create();
                        ib.StorageType = Data.ImageStorageTypes.Temporary;
                        ib.ConversionFormatType = Data.ConversionFormatTypes.WebSafe;

                        if (UpdateUrlBuilderFromAttributes(ib, GetAttributeValue))
                        {
                            // The id is read only after EnsureUrlIsCreated, so it is taken from
                            // the builder after its URL has been created.
                            ib.EnsureUrlIsCreated();

                            conversionFormatId = ib.ConversionFormatId;
                        }
                    }

                    // If neither route yields an id, the cached result is "0".
                    _conversionFormatId = (conversionFormatId ?? 0).ToString();
                }
                return _conversionFormatId;
            }
        }
        public bool EnableSelectConversionFormatWizard
        {
            get
            {
                if (!_enableSelectConversionFormatWizard.HasValue)
                {
                    // A missing attribute counts as false, and that false is cached too.
                    _enableSelectConversionFormatWizard = GetAttributeValueAsBool("EnableSelectConversionFormatWizard") ??
                                                          false;
                }
                return _enableSelectConversionFormatWizard.Value;
            }
        }

        public ImageVaultImagePropertyUtil(string propertyName, string pageUrl)
            : base(propertyName, pageUrl)
        {
        }

        /// <summary>
        /// Each attribute is applied only when it is non-empty. Numbers that cannot be parsed
        /// become 0. The result is true if any attribute was present, even one that parsed to 0.
        /// </summary>
        public static bool UpdateUrlBuilderFromAttributes(UrlBuilder ub, Func<string, string> valueFunction)
        {
            bool updated = false;

            string strWidth = valueFunction("imagewidth");
            if (!String.IsNullOrEmpty(strWidth))
            {
                updated = true;
                ub.Width = StringUtil.ToInt(strWidth, 0);
            }

            string strHeight = valueFunction("imageheight");
            if (!String.IsNullOrEmpty(strHeight))
            {
                updated = true;
                ub.Height = StringUtil.ToInt(strHeight, 0);
            }

            string strUnsharpMask = valueFunction("unsharpmask");
            if (!String.IsNullOrEmpty(strUnsharpMask))
            {
                updated = true;
                ub.UnsharpMask = StringUtil.ToBool(strUnsharpMask, false);
            }

            string strPreserveAspectRatio = valueFunction("keepaspectratio");
            if (!String.IsNullOrEmpty(strPreserveAspectRatio))
            {
                updated = true;
                ub.PreserveAspectRatio = StringUtil.ToBool(strPreserveAspectRatio, true);
            }

            // This runs after keepaspectratio, so an aspect ratio overrides it. For example,
            // keepaspectratio "true" with aspectratio "1.5" leaves PreserveAspectRatio false.
            string strAspectRatio = valueFunction("aspectratio");
            if (!String.IsNullOrEmpty(strAspectRatio))
            {
                updated = true;
                ub.AspectRatio = ImageUtil.ParseDecimal(strAspectRatio, 0);
                ub.PreserveAspectRatio = false;
            }

            string strConversionFormatId = valueFunction("conversionformatid");
            if (!String.IsNullOrEmpty(strConversionFormatId))
            {
                updated = true;
                ub.ConversionFormatId = StringUtil.ToInt(strConversionFormatId, 0);
            }

            string strConversionFormat = valueFunction("imageformat");
            if (!String.IsNullOrEmpty(strConversionFormat))
            {
                updated = true;
                string format = strConversionFormat;
                // Format names that are not recognised fall back to Original, which is passed as
                // the default.
                ub.ConversionFormatType = Data.ConversionFormatTypeFactory.GetConversionFormatType(format, Data.ConversionFormatTypes.Original);
            }

            return updated;
        }
    }
}
