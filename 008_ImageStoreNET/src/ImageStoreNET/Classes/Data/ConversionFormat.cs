/*
 * Describes an image conversion format: its output type, size, DPI, aspect ratio, ICC profile,
 * compression quality, unsharp mask and effect list, with XML serialization through the
 * parameterless constructor and public setters. Merge combines two formats into one that meets
 * both. On a matching positive id it returns a clone. Otherwise it builds a new system format
 * field by field: the smaller positive size, the higher quality, and the union of the flags and
 * effects. It then uses EqualsFormatData to hand back one of the inputs unchanged when the merged
 * data matches it. Clone copies every field, the Download and Selected flags, and a new list of
 * the same effect objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes.Data {
    /// <summary>
    /// This class represents a conversion format.
    /// </summary>
    [Serializable]
    public class ConversionFormat : ICloneable {

        #region Constructor

        /// <summary>
        /// Only used by serialization
        /// </summary>
        [Obsolete("Only used by serialization")]
        public ConversionFormat() {

        }

        /// <summary>
        /// Constructs a ConversionFormat
        /// </summary>
        public ConversionFormat(
            int conversionFormatId,
            string name,
            ConversionFormatTypes conversionFormatType,
            int height,
            int width,
            int dpi,
            bool keepAspectRatio,
            bool unsharpMask,
            bool systemFormat,
            string iccProfile,
            int compressionQuality,
            decimal aspectRatio
        ) {
            this._conversionFormatId = conversionFormatId;
            this._name = name;
            this._conversionFormatType = conversionFormatType;
            this._height = height;
            this._width = width;
            this._dpi = dpi;
            this._keepAspectRatio = keepAspectRatio;
            this._unsharpMask = unsharpMask;
            this._systemFormat = systemFormat;
            this._iCcProfile = iccProfile;
            // Quality goes through the property rather than the field so it is normalized like any
            // other assignment, while every other argument is stored as given.
            this.CompressionQuality = compressionQuality;
            this._aspectRatio = aspectRatio;
        }

        /// <summary>
        /// Constructs a ConversionFormat
        /// </summary>
        public ConversionFormat(
            int conversionFormatId,
            string name,
            ConversionFormatTypes conversionFormatType,
            int height,
            int width,
            int dpi,
            bool keepAspectRatio,
            bool unsharpMask,
            bool systemFormat
        )
            : this(
                conversionFormatId,
                name,
                conversionFormatType,
                height,
                width,
                dpi,
                keepAspectRatio,
                unsharpMask,
                systemFormat,
                null,
                0,
                0
            ) {
        }

        #endregion

        #region Fields / Properties

        /// <summary>
        /// Gets the "Original" conversion format.
        /// </summary>
        public static ConversionFormat Original {
            get {
                // A new instance is built on each read, so callers may change it freely. Its type
                // is Original, its sizes and aspect ratio are 0, KeepAspectRatio is true and
                // SystemFormat is true, which makes IsOriginal true.
                return new ConversionFormat(0, null, ConversionFormatTypes.Original, 0, 0, 0, true, false, true);
            }
        }

        /// <summary>
        /// -1 stays only on instances built by the parameterless constructor. Merge treats only ids
        /// above 0 as a real match, so neither -1 nor 0 ever selects the clone path.
        /// </summary>
        private int _conversionFormatId = -1;
        public int ConversionFormatId {
            get {
                return _conversionFormatId;
            }
            set {
                this._conversionFormatId = value;
            }
        }

        private string _name;
        public string Name {
            get {
                return _name;
            }
            set {
                this._name = value;
            }
        }

        private string _translatedName;
        public string TranslatedName {
            get {
                // Every read overwrites the field with a fresh lookup by id, so a value given to
                // the setter is replaced on the next read. When the lookup returns null, Name is
                // returned instead.
                this._translatedName = TranslateClass.GetTranslatedConversionFormat(this.ConversionFormatId);

                if (this._translatedName == null) {
                    return this.Name;
                } else {
                    return this._translatedName;
                }
            }
            set {
                this._translatedName = value;
            }
        }

        private string _iCcProfile;
        public string ICCProfile {
            get {
                return _iCcProfile;
            }
            set {
                this._iCcProfile = value;
            }
        }

        /// <summary>
        /// Jpeg applies only to instances built by the parameterless constructor. Merge overwrites
        /// it through the object initializer.
        /// </summary>
        private ConversionFormatTypes _conversionFormatType = ConversionFormatTypes.Jpeg;
        public ConversionFormatTypes ConversionFormatType {
            get {
                return _conversionFormatType;
            }
            set {
                this._conversionFormatType = value;
            }
        }

        private int _height;
        public int Height {
            get {
                return _height;
            }
            set {
                this._height = value;
            }
        }

        private int _width;
        public int Width {
            get {
                return _width;
            }
            set {
                this._width = value;
            }
        }

        private int _dpi;
        public int DPI {
            get {
                return _dpi;
            }
            set {
                this._dpi = value;
            }
        }

        /// <summary>
        /// Defaults to true for parameterless construction. Merge combines it with AND, so one
        /// false input makes the merged result false.
        /// </summary>
        private bool _keepAspectRatio = true;
        public bool KeepAspectRatio {
            get {
                return _keepAspectRatio;
            }
            set {
                this._keepAspectRatio = value;
            }
        }

        /// <summary>
        /// Zero means "no fixed ratio": Merge takes the first nonzero value, and IsOriginal
        /// requires it to be 0.
        /// </summary>
        private decimal _aspectRatio;
        public decimal AspectRatio {
            get {
                return _aspectRatio;
            }
            set {
                this._aspectRatio = value;
            }
        }

        private bool _unsharpMask;
        public bool UnsharpMask {
            get {
                return _unsharpMask;
            }
            set {
                this._unsharpMask = value;
            }
        }

        private bool _systemFormat;
        public bool SystemFormat {
            get {
                return _systemFormat;
            }
            set {
                this._systemFormat = value;
            }
        }

        /// <summary>
        /// Computed from other properties and read-only, so it is kept out of XML. It is true only
        /// for type Original with a height, width, DPI and aspect ratio of 0.
        /// </summary>
        [XmlIgnore]
        public bool IsOriginal {
            get {
                return
                    this.ConversionFormatType == ConversionFormatTypes.Original
                    && this.Height == 0
                    && this.Width == 0
                    && this.DPI == 0
                    && this.AspectRatio == 0;
            }
        }

        /// <summary>
        /// Gets or sets the compression quality.
        /// </summary>
        /// <value>The compression quality.</value>
        public int CompressionQuality {
            get { return this._compressionQuality; }
            set {
                // The value is kept in the range 0..100. For example, -80 becomes 80, 150 becomes
                // 100, and -150 becomes 150 and then 100.
                this._compressionQuality = value;
                if (this._compressionQuality < 0) {
                    this._compressionQuality *= -1;
                }
                if (this._compressionQuality > 100) {
                    this._compressionQuality = 100;
                }
            }
        }

        private int _compressionQuality;

        /// <summary>
        /// Public fields outside the format data. EqualsFormatData ignores them, Clone copies them,
        /// and Merge ORs Download.
        /// </summary>
        public bool Selected;
        public bool Download;

        /// <summary>
        /// The effects that should apply to this format.
        /// </summary>
        public List<ImageEffect> ImageEffects { get; set; }

        #endregion

        #region ICloneable Members
        /// <summary>
        /// The untyped ICloneable call delegates to the typed Clone below, so both return the same
        /// kind of copy.
        /// </summary>
        object ICloneable.Clone() {
            return this.Clone();
        }
        #endregion

        #region Helpers

        public ConversionFormat Clone() {
            // Going through the full constructor normalizes CompressionQuality again and copies
            // ICCProfile and AspectRatio, which the shorter constructor would reset.
            ConversionFormat conversionFormat = new ConversionFormat(
                this.ConversionFormatId,
                this.Name,
                this.ConversionFormatType,
                this.Height,
                this.Width,
                this.DPI,
                this.KeepAspectRatio,
                this.UnsharpMask,
                this.SystemFormat,
                this.ICCProfile,
                this.CompressionQuality,
                this.AspectRatio
            ) {
                Download = this.Download,
                Selected = this.Selected
            };

            if (this.ImageEffects != null) {
                // This is a new list holding the same ImageEffect objects, so adding to or
                // removing from the clone's list leaves the source list intact. A null list stays
                // null.
                conversionFormat.ImageEffects = new List<ImageEffect>(this.ImageEffects);
            }

            return conversionFormat;
        }


        /// <summary>
        /// Merge
        /// </summary>
        public ConversionFormat Merge(ConversionFormat format) {
            ConversionFormat result;

            // Two formats with the same positive id are treated as the same format. Only Download
            // is taken from the argument, at the end.
            if (this.ConversionFormatId > 0 && format.ConversionFormatId == this.ConversionFormatId) {
                result = this.Clone();
            } else {
                // The merged format is always a system format. Its type comes from the factory,
                // and its ICC profile prefers this instance's profile unless that is null.
                result = new ConversionFormat {
                    SystemFormat = true,
                    ConversionFormatType = ConversionFormatTypeFactory.MergeFormatTypes(this.ConversionFormatType, format.ConversionFormatType),
                    ICCProfile = (this.ICCProfile != null ? this.ICCProfile : format.ICCProfile)
                };

                // The setter keeps the value non-negative, so the first branch covers a quality of
                // 0. For example, this 0 and format 70 gives 70, and this 80 and format 90 gives
                // 90.
                result.CompressionQuality =
                    this.CompressionQuality <= 0 ? format.CompressionQuality :
                    Math.Max(this.CompressionQuality, format.CompressionQuality);

                // A value of 0 or less means "no limit", so the other side's value is used. When
                // both sides are positive, the stricter (smaller) one wins. The same rule applies
                // to Width and Height below.
                result.DPI =
                    (this.DPI <= 0) ? format.DPI :
                    ((format.DPI <= 0) ? this.DPI :
                    Math.Min(this.DPI, format.DPI));

                // For example, widths 800 and 0 give 800, widths 800 and 600 give 600, and widths
                // 0 and 0 give 0.
                result.Width =
                    (this.Width <= 0) ? format.Width :
                    ((format.Width <= 0) ? this.Width :
                    Math.Min(this.Width, format.Width));

                result.Height =
                    (this.Height <= 0) ? format.Height :
                    ((format.Height <= 0) ? this.Height :
                    Math.Min(this.Height, format.Height));

                result.KeepAspectRatio =
                    this.KeepAspectRatio && format.KeepAspectRatio;

                // This instance's nonzero ratio wins. Otherwise the argument's ratio is used,
                // which may itself be 0.
                result.AspectRatio =
                    (this.AspectRatio != 0) ? this.AspectRatio :
                    ((format.AspectRatio != 0) ? format.AspectRatio : 0);

                // Sharpening is applied if either input asks for it.
                result.UnsharpMask =
                    this.UnsharpMask || format.UnsharpMask;

                result.ImageEffects = MergeEffects(this.ImageEffects, format.ImageEffects);

                //no need to store meaningless formats
                if (result.EqualsFormatData(this, true) && !result.IsOriginal) {
                    // When the merged data equals this instance's data, the existing instance is
                    // returned, keeping its id and name. An Original result skips this branch and
                    // can still match the argument below.
                    result = this;
                } else if (result.EqualsFormatData(format, true)) {
                    // When the merged data equals the argument's data, the argument instance
                    // itself is returned. When both inputs match an Original result, this makes
                    // the argument the one returned.
                    result = format;
                }
            }

            // Because result can be this instance or the argument itself, this assignment writes
            // Download on that existing object, not only on a fresh copy.
            result.Download =
                this.Download || format.Download;

            return result;
        }

        /// <summary>
        /// Merges two effect lists eliminating duplicates.
        /// </summary>
        internal List<ImageEffect> MergeEffects(List<ImageEffect> effects1, List<ImageEffect> effects2) {
            // Null inputs act as empty lists. Every item of the first list is kept in order,
            // followed by the second list's items whose EffectId is not in the first list. For
            // example, ids [1,2] and [2,3] give [1,2,3]. Repeats within one list are not removed.
            List<ImageEffect> result = new List<ImageEffect>();

            if (effects1 == null) {
                effects1 = new List<ImageEffect>();
            }

            if (effects2 == null) {
                effects2 = new List<ImageEffect>();
            }

            result.AddRange(effects1);
            result.AddRange(effects2.Where(x => !effects1.Select(y => y.EffectId).Contains(x.EffectId)));

            if (result.Count == 0)
                result = null;

            return result;
        }

        /// <summary>
        /// Checks if the params are equal.
        /// </summary>
        public bool EqualsFormatData(ConversionFormat format, bool ignoreSystemFormatFlag) {
            // Only format data is compared: id, name, translated name, Download and Selected are
            // ignored. Aspect ratios are compared after rounding to 6 decimals, and effect lists
            // must match element by element in the same order. An empty list and a null list count
            // as different. The argument must not be null.
            return
                format.ConversionFormatType == this.ConversionFormatType
                && format.Height == this.Height
                && format.Width == this.Width
                && format.DPI == this.DPI
                && format.KeepAspectRatio == this.KeepAspectRatio
                && Math.Round(format.AspectRatio, 6) == Math.Round(this.AspectRatio, 6)
                && format.UnsharpMask == this.UnsharpMask
                && format.ICCProfile == this.ICCProfile
                && format.CompressionQuality == this.CompressionQuality

                && (
                   //both are null
                   (format.ImageEffects == null && this.ImageEffects == null)
                   //both must be non null
                   || (format.ImageEffects != null && this.ImageEffects != null && format.ImageEffects.SequenceEqual(this.ImageEffects))
                )

                && (
                    (ignoreSystemFormatFlag) || (format.SystemFormat == SystemFormat)
                );
        }

        /// <summary>
        /// Returns a string representation of the object
        /// </summary>
        /// <returns>string</returns>
        public string ToString() {
            // Lists the scalar fields and the two flags. The effect list and the translated name
            // are not included.
            return string.Format("ConversionFormatId = {0}, Name = {1}, ConversionFormatType = {2}, Height = {3}, Width = {4}, DPI = {5}, KeepAspectRatio = {6}, UnsharpMask = {7}, SystemFormat = {8}, ICCProfile = {9}, CompressionQuality = {10}, Download = {11}, Selected = {12}, AspectRatio = {13}",
                ConversionFormatId,
                Name,
                ConversionFormatType,
                Height,
                Width,
                DPI,
                KeepAspectRatio,
                UnsharpMask,
                SystemFormat,
                ICCProfile,
                CompressionQuality,
                Download,
                Selected,
                AspectRatio
            );
        }

        #endregion

    }
}
