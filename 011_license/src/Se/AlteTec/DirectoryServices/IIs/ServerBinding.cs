/*
 * Holds a server binding of IP address, port and host name, and converts it to and from a
 * colon-separated "ip:port:host" string, where a missing part stays null, or 80 for the port.
 */
using System;
using System.Net;
using System.Net.Sockets;


namespace Se.AlteTec.DirectoryServices.IIs
{
	public class ServerBinding
	{
		public IPAddress IP = null;
		public UInt16 Port = 80;
		public String HostName = null;
	    
		public ServerBinding(IPAddress ip, UInt16 port, String hostName)
		{
			IP = ip;
			Port = port;
			HostName = hostName;
		}	
		public override string ToString()
		{
			// Null parts become empty segments, so a null IP, port 8080 and host "a" give
			// ":8080:a".
			return (IP == null ? "" : IP.ToString()) + ":" + Port + ":" + (HostName == null ? "" : HostName);
		}
		public static ServerBinding Parse(string str)
		{
			string[] xs = str == null ? null : str.Split(':');
			
			IPAddress ip = null;
			UInt16 port = 80;
			string hostName = null;
			
			if(xs != null)
			{
				if(xs.Length > 0 && xs[0].Length > 0)
				{
					ip = IPAddress.Parse(xs[0]);
				}
				if(xs.Length > 1)
				{
					port = UInt16.Parse(xs[1]);
				}
				if(xs.Length > 2)
				{
					hostName = xs[2];
				}			
			}
	
			return new ServerBinding(ip, port, hostName);
		}
	}
}
