// Stand-in of Portal Hopper, the VR/desktop player that World Builder's test mode starts with
// `-vrml "<url>"`: it fetches the VRML it is given, says what world it describes, and stays up until ended.
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;

public static class PortalHopper
{
	public static int Main(string[] args)
	{
		int index = Array.IndexOf(args, "-vrml");
		if (index < 0 || index + 1 >= args.Length)
		{
			Console.WriteLine("Portal Hopper: usage: PortalHopper -vrml <url>");
			return 1;
		}
		string url = args[index + 1];
		try
		{
			using HttpClient client = new HttpClient();
			string vrml = null;
			for (int attempt = 1; vrml == null; attempt++)
			{
				try { vrml = client.GetStringAsync(url).Result; }
				catch (AggregateException) when (attempt < 20) { Thread.Sleep(500); } // the server may still be starting
			}
			string name = Regex.Match(vrml, "<Name[^>]*>(.*?)</Name>").Groups[1].Value;
			string location = Regex.Match(vrml, "<Param name=\"location_path\">(.*?)</Param>").Groups[1].Value;
			Console.WriteLine($"Portal Hopper: loaded {url}: \"{name}\", location {location}");
		}
		catch (Exception e)
		{
			Console.WriteLine($"Portal Hopper: could not load {url}: {e.GetBaseException().Message}");
			return 1;
		}
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
