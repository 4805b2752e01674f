using System;
using System.IO;
using System.Reflection;
using Daltavio.Processes;

namespace WorldBuilder.Plugins
{
    /// <summary>
    /// Base of every plugin. The PluginProvider creates one instance of each non-abstract subclass found in the DLLs of the
    /// Plugins folder, hands it its library path and the reference provider, and runs its setup process.
    /// </summary>
    public abstract class PluginBase
    {
        /// <summary>
        /// Aliases such as AssetsProvider share their bit with the name above, so testing either
        /// one matches the same plugins. The shifts are int arithmetic, so a flag at bit 31 or
        /// higher needs 1UL &lt;&lt;.
        /// </summary>
        [Flags]
        public enum PluginFeatureFlags : ulong
        {
            None = 0,
            Setup = 1 << 0,
            AssetProvider = 1 << 1,
            AssetsProvider = AssetProvider,
            CustomDataComponentInspectorView = 1 << 2,
            PublishingProviding = 1 << 3,
            Publishing = PublishingProviding,
            ProjectTemplateProviding = 1 << 4,
            ProjectTemplateProvider = ProjectTemplateProviding,
            ExportButtonPopupExtention = 1 << 5,
            AssetCreation_MaterialCreation = 1 << 6,
            AccountManager = 1 << 7,
            AccountManagerBootstrapper = 1 << 8,
            HasWizard = 1 << 9,
            Localization = 1 << 10,
            Theme = 1 << 11,
        }

        /// <summary>
        /// This stays null until CreateSetupProcess runs. An override that leaves it null is logged
        /// and skipped by PluginProvider.
        /// </summary>
        protected Process m_SetupProcess = null;

        private IReferenceProvider m_ReferenceProvider = null;
        private string m_LibraryPath = null;

        /// <summary>The features this plugin offers.</summary>
        public abstract PluginFeatureFlags Features { get; }

        /// <summary>The process that sets the plugin up; created by CreateSetupProcess.</summary>
        public Process SetupProcess => m_SetupProcess;

        /// <summary>The plugin types whose setup processes have to finish before this plugin's setup process runs.</summary>
        public virtual Type[] SetupProcessDependencies => null;

        /// <summary>
        /// This is null until StartSetupProcesses hands it over, so a plugin's constructor can't
        /// use it. LibraryFolder is likewise null until SetLibraryPath runs.
        /// </summary>
        public IReferenceProvider ReferenceProvider => m_ReferenceProvider;

        /// <summary>The assembly the plugin was loaded from.</summary>
        public Assembly Assembly => GetType().Assembly;

        /// <summary>The folder of the plugin's library file.</summary>
        public string LibraryFolder => Path.GetDirectoryName(m_LibraryPath);

        public string Name()
        {
            return GetType().FullName;
        }

        public void SetReferenceProvider(IReferenceProvider referenceProvider)
        {
            m_ReferenceProvider = referenceProvider;
        }

        public void SetLibraryPath(string libraryPath)
        {
            m_LibraryPath = libraryPath;
        }

        /// <summary>Creates the setup process: by default an empty one, which subclasses may add to or replace.</summary>
        public virtual void CreateSetupProcess()
        {
            m_SetupProcess = new Process(Name());
        }
    }
}
