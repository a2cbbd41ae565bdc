/*
 * Naming container that exposes one IVFileData to its template, and child controls such as
 * conversion-format lists find it as their file source.
 */
using System.Web.UI;

using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
    public class IVFileTemplateContainer : Control, INamingContainer, IFileSource 
    {
        private IVFileData _ivFile;

        public IVFileTemplateContainer(IVFileData ivFile)
        {
            this._ivFile = ivFile;
        }

        public IVFileData CurrentFile
        {
            get
            {
                return this._ivFile;
            }
        }
    }
}
