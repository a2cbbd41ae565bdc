/*
 * Interface for objects that expose a current file as IVFileData.
 */
namespace ImageStoreNET.Developer.Core
{
    public interface IFileSource
    {
        IVFileData CurrentFile { get; }
    }
}
