// Stand-in for EPiServer CMS 4.6/5 (not the real product): namespaces that callers only name in using lines.
// Each holds one internal marker class so that the using lines resolve.

namespace EPiServer.Collections
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.Data
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.DataAbstraction.RuntimeModel
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.Editor.ManagementUtilities
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.Profile
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.ServiceLocation
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.SettingsConfiguration
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.Util
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.Web.Mail
{
	internal class NamespaceMarker
	{
	}
}

namespace EPiServer.WebControls.Admin
{
	internal class NamespaceMarker
	{
	}
}
