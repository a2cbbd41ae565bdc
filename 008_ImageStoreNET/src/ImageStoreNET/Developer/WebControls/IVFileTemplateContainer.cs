/*
 * Wraps one file, or null for header, footer, row and no-files templates, exposing it through
 * IFileSource.
 */
using System.Web.UI;
using EPiServer;
using EPiServer.Core;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	public class IVFileTemplateContainer : Control, INamingContainer, IFileSource
	{
		private IVFileData _ivFile;
		
		public IVFileData CurrentFile 
		{
			get { return _ivFile; }
		}
		
		public IVFileTemplateContainer(IVFileData ivFile) 
		{
			_ivFile = ivFile;
		}
	}
}
