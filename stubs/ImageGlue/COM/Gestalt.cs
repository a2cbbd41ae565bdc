// Stand-in for WebSupergoo ImageGlue 5 COM (not the real product): the gestalt of the COM layer that 016's Gestalt
// forwards to: what this platform offers (System.Drawing's encoders, the installed fonts; no QuickTime) and the
// settings of the process (licence, maximum size, charset, error logging to the trace).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace WebSupergoo.ImageGlue5.COM
{
	public class GestaltClass : Gestalt
	{
	}

	public class Gestalt
	{
		/// <summary>The settings of the process, shared by every gestalt and canvas.</summary>
		internal class Settings
		{
			internal static bool LogErrors;
			internal static string License = "";
			internal static int MaxSize;          // 0: no limit
			internal static string TextCharset = "ANSI";
		}

		/// <summary>
		/// A fixed string in this stub, whatever the platform; the real Gestalt reports the version
		/// of the ImageGlue that is installed.
		/// </summary>
		public string Version { get { return "5.0 (stand-in on System.Drawing)"; } }

		/// <summary>The QuickTime version: empty, as there is none.</summary>
		public string QuickTime { get { return ""; } }

		public object GraphicsExporters
		{
			get {
				List<string> names = new List<string>();
				foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders()) names.Add(codec.FormatDescription);
				return new Exporters(names);
			}
		}

		public object Fonts
		{
			get {
				List<string> names = new List<string>();
				using (InstalledFontCollection fonts = new InstalledFontCollection()) {
					foreach (System.Drawing.FontFamily family in fonts.Families) names.Add(family.Name);
				}
				return new Fonts(names);
			}
		}

		public bool LogErrors { get { return Settings.LogErrors; } set { Settings.LogErrors = value; } }
		public string License { get { return Settings.License; } set { Settings.License = value; } }
		public string Licence { get { return Settings.License; } set { Settings.License = value; } }
		public int MaxSize { get { return Settings.MaxSize; } set { Settings.MaxSize = value; } }
		public string TextCharset { get { return Settings.TextCharset; } set { Settings.TextCharset = value; } }

		public object Read(string thePath)
		{
			return File.ReadAllBytes(thePath);
		}

		public void Save(string thePath, object theData)
		{
			File.WriteAllBytes(thePath, (byte[])theData);
		}

		public void Log(string theMessage)
		{
			Trace.WriteLine(theMessage, "ImageGlue");
		}
	}

	/// <summary>The names of the graphics exporters, numbered from 1.</summary>
	public class Exporters
	{
		private List<string> mNames;

		internal Exporters(List<string> theNames)
		{
			mNames = theNames;
		}

		public int Count { get { return mNames.Count; } }
		public object this[int theIndex] { get { return mNames[theIndex - 1]; } }
	}

	/// <summary>The names of the installed fonts, numbered from 1.</summary>
	public class Fonts
	{
		private List<string> mNames;

		internal Fonts(List<string> theNames)
		{
			mNames = theNames;
		}

		public int Count { get { return mNames.Count; } }
		public object this[int theIndex] { get { return mNames[theIndex - 1]; } }
	}
}
