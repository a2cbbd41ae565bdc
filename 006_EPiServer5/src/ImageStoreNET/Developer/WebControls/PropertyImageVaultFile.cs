/*
 * Page property type, registered as a plug-in, that stores a number and has PropertyFileControl
 * build its edit and display control. RowLayout always reports the default table row layout.
 */
using System;
using System.Web;
using System.Web.UI;
using EPiServer.Core;
using EPiServer.PlugIn;
using ImageStoreNET;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.WebControls;
using ImageStoreNET.Scheduler;
using log4net;

using ImageStoreNET.CMS.EPiServerInterfaces;
using DataFactory = EPiServer.DataFactory;
namespace ImageStoreNET.Developer.WebControls
{
    [Serializable]
    [PageDefinitionTypePlugIn]
    public class PropertyImageVaultFile: PropertyNumber
    {
        public override IPropertyControl CreatePropertyControl() {
            return new PropertyFileControl();
        }

        public TableRowLayout RowLayout {
            get {
                return TableRowLayout.Default;
            }
        } // public TableRowLayout RowLayout { get {
    }
}
