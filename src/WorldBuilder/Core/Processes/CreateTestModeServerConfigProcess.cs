/*
 * Writes a JSON config for the HTTP server used in play mode. The config has two local prefixes on
 * port 8000 and one GET download route that serves the folder given to the constructor.
 * SaveHttpServerConfig copies each route into a RouteConfig and turns its enums into their names,
 * because JsonUtility serializes only public fields of [Serializable] classes.
 */
using BasicHttpServerFramework;
using Daltavio.Processes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WorldBuilder.Core.Processes
{
    public class CreateTestModeServerConfigProcess : Process
    {
        private string m_HttpServerConfigPath;
        private string m_HttpServerDownloadRoutePath;
        private string m_VrmlPath;

        public CreateTestModeServerConfigProcess (string httpServerConfigPath, string httpServerDownloadRoutePath) : base("Prepare play mode!")
        {
            m_HttpServerConfigPath = httpServerConfigPath;
            m_HttpServerDownloadRoutePath = httpServerDownloadRoutePath;
        }

        protected override IEnumerator ProcessFunc ()
        {
            List<string> prefixes = new List<string>();
            List<BasicHttpServer.HttpRoute> routes = new List<BasicHttpServer.HttpRoute>();

            // Serverconfig stuff
            prefixes.Add("http://localhost:8000/");
            prefixes.Add("http://127.0.0.1:8000/");

            routes.Add(new BasicHttpServer.HttpRoute(BasicHttpServer.HttpRouteType.DOWNLOAD, BasicHttpServer.HttpMethod.GET, "/download", m_HttpServerDownloadRoutePath));

            SaveHttpServerConfig(m_HttpServerConfigPath, prefixes, routes);
            // The config file is already written before this single yield.
            yield return null;
        }

        public void SaveHttpServerConfig (string jsonFilePath, List<string> prefixes, List<BasicHttpServer.HttpRoute> routes)
        {
            ServerConfig serverConfig = new ServerConfig();
            serverConfig.Prefixes = prefixes;
            serverConfig.Routes = new List<RouteConfig>();

            foreach (var route in routes)
            {
                serverConfig.Routes.Add(new RouteConfig
                {
                    RouteType = route.RouteType.ToString(),
                    HttpMethod = route.HttpMethod.ToString(),
                    Route = route.Route,
                    FolderPath = route.FolderPath
                });
            }

            // Serialize the ServerConfig object to JSON
            string jsonData = JsonUtility.ToJson(serverConfig);

            // Write the JSON data to the file
            File.WriteAllText(jsonFilePath, jsonData);
        }

        /// <summary>
        /// The field names here become the JSON property names, so renaming a field changes the
        /// file format that readers of the config expect.
        /// </summary>
        [System.Serializable]
        public class ServerConfig
        {
            public List<string> Prefixes;
            public List<RouteConfig> Routes;
        }

        [System.Serializable]
        public class RouteConfig
        {
            public string RouteType;
            public string HttpMethod;
            public string Route;
            public string FolderPath;
        }
    }
}
