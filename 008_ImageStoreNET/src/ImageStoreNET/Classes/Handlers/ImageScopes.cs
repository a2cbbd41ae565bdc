/*
 * Combines single bits from 1 to 2048 into named scopes; for example, IconThumbnail 18 = Icon 16 |
 * Thumbnail 2, and FreeTextRestricted 12 = FreeText 4 | SystemRestricted 8.
 */
using System;

namespace ImageStoreNET.Classes.Handlers {

    [Flags]
    public enum ImageScopes {
        None = 0,
        Default = 1,
        Thumbnail = 2,
        FreeText = 4,
        SystemRestricted = 8,
        Icon = 16,
        Small = 32,
        Big = 64,
        IconThumbnail = 18,
        SmallThumbnail = 34,
        BigThumbnail = 66,
        FreeTextRestricted = 12,
        ImageProperty = 128,
        ImageList = 256,
        Download = 512,
        LinkIconImage = 1024,
        Watermark = 2048,
        /// <summary>
        /// 1043 = LinkIconImage 1024 | Icon 16 | Thumbnail 2 | Default 1.
        /// </summary>
        DefaultThumbnailIconLinkIconImage = 1043,
        /// <summary>
        /// Each Obsolete name shares its value with the WithWatermark name after it: Watermark 2048
        /// plus the thumbnail scope, so 2066 = 2048 + 18.
        /// </summary>
        [Obsolete("Use IconThumbnailWithWatermark")]
        IconThumbnailithWatermark = 2066,
        IconThumbnailWithWatermark = 2066,
        [Obsolete("Use SmallThumbnailWithWatermark")]
        SmallThumbnailithWatermark = 2082,
        SmallThumbnailWithWatermark = 2082,
        BigThumbnailWithWatermark = 2114
    }
}
