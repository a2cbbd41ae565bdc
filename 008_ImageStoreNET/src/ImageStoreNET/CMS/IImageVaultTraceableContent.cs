/*
 * Lets content report the file URLs it uses through a get-only list property.
 */
using System.Collections.Generic;

namespace ImageStoreNET.CMS {
    public interface IImageVaultTraceableContent {
        List<string> UsedFileURLList { get; }
    }
}
