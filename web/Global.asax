<%@ Application Language="C#" Inherits="EPiServer.Global" %>
<script runat="server">
	// The code links to its pages in any letter case (as on Windows): a path that names no file is mapped to the file
	// whose name differs only in case.
	protected void Application_BeginRequest(object sender, EventArgs e)
	{
		string physical = Request.PhysicalPath;
		if (System.IO.File.Exists(physical) || System.IO.Directory.Exists(physical))
			return;
		string root = Request.PhysicalApplicationPath.TrimEnd('/');
		string path = root;
		foreach (string part in Request.AppRelativeCurrentExecutionFilePath.Substring(2).Split('/'))
		{
			string found = null;
			if (System.IO.Directory.Exists(path))
				foreach (string entry in System.IO.Directory.GetFileSystemEntries(path))
					if (String.Compare(System.IO.Path.GetFileName(entry), part, true) == 0) { found = entry; break; }
			if (found == null)
				return;
			path = found;
		}
		Context.RewritePath("~" + path.Substring(root.Length), Request.PathInfo, Request.QueryString.ToString());
	}
</script>
