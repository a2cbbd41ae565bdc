using System;

namespace Se.AlteTec
{
	/// <summary>
	/// The path part of a URL: what comes before "?" and "#".
	/// </summary>
	public class VirtualUrl
	{
		string _path;

		public VirtualUrl(string path)
		{
			_path = path == null ? "" : path;
		}

		public string Path
		{
			get { return _path; }
		}

		public override string ToString()
		{
			return _path;
		}
	}
}
