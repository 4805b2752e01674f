/*
 * Starts the given BasicHttpServer on port 8000 at localhost and 127.0.0.1. It registers GET
 * download routes /download and /get, both serving Application.dataPath, and logs at every level
 * to server_log.txt.
 */
using BasicHttpServerFramework;
using Daltavio.Processes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Core.Processes
{
    public class StartHttpServerProcess : Process
    {
        private BasicHttpServer m_Server;

        public StartHttpServerProcess (BasicHttpServer server) : base()
        {
            m_Server = server;
        }

        protected override IEnumerator ProcessFunc ()
        {
            List<string> prefixes = new List<string>();
            List<BasicHttpServer.HttpRoute> routes = new List<BasicHttpServer.HttpRoute>();

            // Serverconfig stuff
            prefixes.Add("http://localhost:8000/");
            prefixes.Add("http://127.0.0.1:8000/");

            // If dataPath is null, an empty folder path is passed instead.
            routes.Add(new BasicHttpServer.HttpRoute(BasicHttpServer.HttpRouteType.DOWNLOAD, BasicHttpServer.HttpMethod.GET, "/download", Application.dataPath ?? ""));
            routes.Add(new BasicHttpServer.HttpRoute(BasicHttpServer.HttpRouteType.DOWNLOAD, BasicHttpServer.HttpMethod.GET, "/get", Application.dataPath ?? ""));
            m_Server.StartManager(prefixes, routes, BasicLogger.LoggerLevel.All, "server_log.txt");
            yield return null;
        }
    }
}
