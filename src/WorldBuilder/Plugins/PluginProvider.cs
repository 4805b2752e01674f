/*
 * Discovers plugin libraries, loads them, creates their plugin objects, and then runs their setup
 * work as one container process that respects dependencies. The constructor reads the executing
 * assembly and every .dll under the Plugins folder into memory. It loads each library from those
 * bytes and creates one instance of each concrete PluginBase subclass it finds. SetupFinished
 * reports true only after StartSetupProcesses has handed the reference provider to the plugins,
 * collected their setup processes and started them. The lookup methods search the plugins in load
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daltavio.Processes;
using UnityEngine;

namespace WorldBuilder.Plugins
{
    public class PluginProvider : IPluginProvider
    {
        private const string PLUGINS_FOLDER_NAME = "Plugins";

        private static readonly Type BASE_PLUGIN_TYPE = typeof(PluginBase);

        /// <summary>
        /// Plugin instances in discovery order: first by library enumeration order, then by type
        /// order within each assembly. The lookup methods return matches in this order.
        /// </summary>
        private readonly List<PluginBase> m_PluginDescriptors = new List<PluginBase>();

        private readonly HashSet<Assembly> m_Assemblies = new HashSet<Assembly>();

        private List<string> m_LibraryList = new List<string>();

        private readonly List<byte[]> m_AssembliesInBytes = new List<byte[]>();

        private ContainerProcess m_SetupProcess = null;

        public HashSet<Assembly> Assemblies => m_Assemblies;

        public List<byte[]> AssembliesInBytes => m_AssembliesInBytes;

        public List<string> LibraryList => m_LibraryList;

        public PluginProvider()
        {
            // The executing assembly is recorded, but its types are not scanned, so plugin classes
            // are only found in libraries from the Plugins folder.
            m_Assemblies.Add(Assembly.GetExecutingAssembly());
            Debug.Log(Assembly.GetExecutingAssembly().Location);
            m_AssembliesInBytes.Add(LoadLibrary(Assembly.GetExecutingAssembly().Location));

            // The folder is resolved against the process working directory, not the executable's
            // location.
            m_LibraryList = GetLibraryList(Path.Combine(Directory.GetCurrentDirectory(), PLUGINS_FOLDER_NAME));
            foreach (var libraryPath in m_LibraryList)
                AddPlugin(libraryPath);
        }

        public bool SetupFinished()
        {
            return m_SetupProcess != null && m_SetupProcess.IsFinished();
        }

        public void StartSetupProcesses(IReferenceProvider referenceProvider)
        {
            m_SetupProcess = new ContainerProcess("Setup plugins");

            // All setup processes are created in a separate pass first. The next pass reads each
            // dependency's SetupProcess, which would still be null for plugins later in the list
            // if both steps ran in one loop.
            foreach (var plugin in m_PluginDescriptors)
            {
                plugin.SetReferenceProvider(referenceProvider);
                plugin.CreateSetupProcess();
            }

            foreach (var plugin in m_PluginDescriptors)
            {
                if (plugin.SetupProcess == null)
                    Debug.LogError("setup process not implemented: " + plugin.Name());
                else
                    m_SetupProcess.Add(plugin.SetupProcess, GetDependentSetupProcesses(plugin.SetupProcessDependencies));
            }

            m_SetupProcess.Start();
        }

        public List<T> GetPlugins<T>() where T : class
        {
            List<T> plugins = new List<T>();

            foreach (var plugin in m_PluginDescriptors)
                if (plugin is T)
                    plugins.Add(plugin as T);

            return plugins;
        }

        public T GetFirstPlugin<T>() where T : class
        {
            foreach (var plugin in m_PluginDescriptors)
                if (plugin is T)
                    return plugin as T;

            return null;
        }

        /// <summary>
        /// Matches the exact runtime type only, so passing a base class or an interface returns
        /// null; GetFirstPlugin handles those.
        /// </summary>
        public PluginBase GetPluginByType(Type type)
        {
            foreach (var plugin in m_PluginDescriptors)
                if (plugin.GetType() == type)
                    return plugin;

            return null;
        }

        private List<string> GetLibraryList(string rootPath)
        {
            var libraryList = new List<string>();

            if (!Directory.Exists(rootPath))
                return libraryList;

            foreach (var filePath in Directory.EnumerateFiles(rootPath, "*.dll", SearchOption.AllDirectories))
                libraryList.Add(filePath);

            return libraryList;
        }

        private bool AddPlugin(string libraryPath)
        {
            try
            {
                // The bytes are stored before Assembly.Load runs, so a library that then fails to
                // load still has an entry in AssembliesInBytes.
                var assemblyData = LoadLibrary(libraryPath);
                m_AssembliesInBytes.Add(assemblyData);
                var assembly = Assembly.Load(assemblyData);
                m_Assemblies.Add(assembly);

                // If GetTypes or a plugin constructor throws, the loop ends. Plugins already
                // created from this library stay registered, the error is logged and false is
                // returned.
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsSubclassOf(BASE_PLUGIN_TYPE) && !type.IsAbstract)
                    {
                        PluginBase plugin = Activator.CreateInstance(type) as PluginBase;
                        plugin.SetLibraryPath(libraryPath);
                        m_PluginDescriptors.Add(plugin);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                return false;
            }
        }

        private byte[] LoadLibrary(string filename)
        {
            var file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            var bytes = new byte[file.Length];
            file.Read(bytes, 0, bytes.Length);
            file.Close();

            return bytes;
        }

        private List<Process> GetDependentSetupProcesses(Type[] dependencies)
        {
            // No dependencies gives null rather than an empty list. Dependency types with no
            // matching plugin are skipped.
            if (dependencies == null || dependencies.Length == 0)
                return null;

            List<Process> processes = new List<Process>();

            foreach (var dependency in dependencies)
            {
                var plugin = GetPluginByType(dependency);
                if (plugin != null)
                    processes.Add(plugin.SetupProcess);
            }

            return processes;
        }
    }
}
