// Stand-in for the version-check server (http://localhost/version-check.php) that CheckForUpdateWebRequestProcess asks
// for the versions of a licensed product, and that serves the installers. It answers from a folder on this machine:
// <product-id>.json holds {"release":[...],"beta":[...],"test":[...]}, each version {version, installer, modified_date,
// change_log}; beta and test versions go only to a request with beta=True / test=True; an installer named without a
// host is served from the folder. Every other file of the folder is served as it is.
// Run: VersionServer <folder> [port] (default 8080); the environment setting
// VERSION_CHECK_URL=http://localhost:<port>/version-check.php then points World Builder at it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class VersionServer : IDisposable
{
	readonly HttpListener m_Listener = new HttpListener();
	readonly string m_Folder;

	/// <summary>The check page, as VERSION_CHECK_URL takes it.</summary>
	public string VersionCheckUrl { get; }

	/// <summary>Serves the folder on localhost at the port (0: a free one).</summary>
	public VersionServer(string folder, int port)
	{
		m_Folder = Path.GetFullPath(folder);
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		m_Listener.Prefixes.Add($"http://localhost:{port}/");
		m_Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		m_Listener.Start();
		VersionCheckUrl = $"http://localhost:{port}/version-check.php";
		Task.Run(Serve);
	}

	public static void Main(string[] args)
	{
		using (var server = new VersionServer(args.Length > 0 ? args[0] : ".", args.Length > 1 ? int.Parse(args[1]) : 8080))
		{
			Console.WriteLine("Version server: " + server.VersionCheckUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}

	public void Dispose() => m_Listener.Close();

	async Task Serve()
	{
		while (m_Listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await m_Listener.GetContextAsync(); }
			catch (Exception) { return; }
			try { await Answer(context.Request, context.Response); }
			catch (Exception e) { context.Response.StatusCode = 500; Console.Error.WriteLine(e.Message); }
			context.Response.Close();
		}
	}

	async Task Answer(HttpListenerRequest request, HttpListenerResponse response)
	{
		string name = Path.GetFileName(request.Url.AbsolutePath);
		bool check = name == "version-check.php";
		string path = Path.Combine(m_Folder, check ? request.QueryString["product-id"] + ".json" : name);
		if (!File.Exists(path))
		{
			response.StatusCode = 404;
			return;
		}

		byte[] body = File.ReadAllBytes(path);
		if (check)
		{
			JObject versions = JObject.Parse(Encoding.UTF8.GetString(body));
			foreach (string releaseType in new[] { "release", "beta", "test" })
			{
				bool granted = releaseType == "release" || string.Equals(request.QueryString[releaseType], "true", StringComparison.OrdinalIgnoreCase);
				JArray list = granted && versions[releaseType] is JArray found ? found : new JArray();
				foreach (JToken version in list)
					version["installer"] = new Uri(request.Url, (string)version["installer"]).ToString();
				versions[releaseType] = list;
			}
			body = Encoding.UTF8.GetBytes(versions.ToString());
			response.ContentType = "application/json";
		}
		await response.OutputStream.WriteAsync(body);
	}
}
