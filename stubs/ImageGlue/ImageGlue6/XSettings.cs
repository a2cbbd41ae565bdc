// Stand-in for WebSupergoo ImageGlue 6 (not the real product): the settings of the process that 007's
// ImageConverter reads, the ImageGlue version and the QuickTime version
// (as the ImageGlue 5 COM stand-in's gestalt gives it: none).
namespace WebSupergoo.ImageGlue6
{
	public class XSettings
	{
		private XSettings()
		{
		}

		public static string Version { get { return "6.0 (stand-in on System.Drawing)"; } }

		/// <summary>The QuickTime version: empty when there is none.</summary>
		public static string QuickTime { get { return new WebSupergoo.ImageGlue5.COM.GestaltClass().QuickTime; } }
	}
}
