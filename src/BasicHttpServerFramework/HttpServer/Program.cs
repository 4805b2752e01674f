using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace BasicHttpServerFramework
{
    /// <summary>Reads config.json from the working folder (as CreateTestModeServerConfigProcess writes it) and serves its routes until ended.</summary>
    public static class Program
    {
        /// <summary>
        /// Property names must match the JSON keys exactly, because System.Text.Json is
        /// case-sensitive by default.
        /// </summary>
        public class ServerConfig
        {
            public List<string> Prefixes { get; set; }
            public List<RouteConfig> Routes { get; set; }
        }

        public class RouteConfig
        {
            public string RouteType { get; set; }
            public string HttpMethod { get; set; }
            public string Route { get; set; }
            public string FolderPath { get; set; }
        }

        public static void Main(string[] args)
        {
            // The config path is the first argument if one is given, otherwise config.json
            // relative to the working folder.
            ServerConfig config = JsonSerializer.Deserialize<ServerConfig>(File.ReadAllText(args.Length > 0 ? args[0] : "config.json"));
            // RouteType and HttpMethod must spell enum member names exactly, or Enum.Parse throws
            // and the server never starts.
            List<BasicHttpServer.HttpRoute> routes = config.Routes.ConvertAll(route => new BasicHttpServer.HttpRoute(
                System.Enum.Parse<BasicHttpServer.HttpRouteType>(route.RouteType), System.Enum.Parse<BasicHttpServer.HttpMethod>(route.HttpMethod), route.Route, route.FolderPath));

            new BasicHttpServer().StartManager(config.Prefixes, routes, BasicLogger.LoggerLevel.All, "server_log.txt");
            System.Console.WriteLine("HttpServer: serving " + string.Join(", ", config.Prefixes));
            // StartManager returns while serving goes on, so Main blocks here forever.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
