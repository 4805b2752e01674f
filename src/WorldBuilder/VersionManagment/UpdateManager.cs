/*
 * Collects the available updates for every product the user holds a valid license for, and
 * installs a chosen version. When the license manager reports a changed license list, one
 * check-for-update request is queued per distinct product id, and all requests run inside a
 * container process. Each successful request becomes an UpdateableProduct. It is stored as the
 * main product when its id matches the fixed product id; otherwise it is appended to the plugin
 * list. InstallVersion downloads an installer into an Update folder under the persistent data
 * path, launches it with elevation and quits the application.
 */
using Daltavio.Processes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.Licensing;
using WorldBuilder.Plugins;

namespace WorldBuilder.VersionManagment
{
    public class UpdateManager : MonoBehaviour
    {
        [SerializeField]
        private LicenseManager m_LicenseManager;
        [SerializeField]
        private PluginProvider m_PluginProvider;

        /// <summary>
        /// Compared with each check result's product id to tell the main product apart from
        /// plugins.
        /// </summary>
        private const string WORLD_BUILDER_PRODUCT_ID = "33f5cb97-64ab-4af4-ae11-76a9eb77fb8e";

        private UpdateableProduct m_WorldBuilderUpdateableProduct;
        private List<UpdateableProduct> m_PluginsUpdateableProductList = new List<UpdateableProduct>();

        /// <summary>
        /// Null until a check for the main product has succeeded.
        /// </summary>
        public UpdateableProduct WorldBuilderUpdateableProduct => m_WorldBuilderUpdateableProduct;
        /// <summary>
        /// Each successful plugin check appends to this list; the list is not cleared between
        /// searches.
        /// </summary>
        public List<UpdateableProduct> PluginsUpdateableProductList => m_PluginsUpdateableProductList;

        private string UpdatePath => Path.Combine(Application.persistentDataPath, "Update");

        private void Awake()
        {
            // Subscribes before any search runs, so the first change to the license list triggers
            // the first search.
            m_LicenseManager.onLicenseListChanged += FindUpdates;

            if (Directory.Exists(UpdatePath))
            {
                // Deletes the folder recursively, together with any installer downloaded in a
                // previous session.
                Directory.Delete(UpdatePath, true);
            }
        }

        public DownloadFileWebRequestProcess InstallVersion(UpdateData data)
        {
            if (data == null)
            {
                // A null selection returns null without downloading anything.
                return null;
            }

            // The saved file keeps the last segment of the download link; for example, a link
            // ending in /setup.exe is saved as Update/setup.exe.
            var fileName = Path.GetFileName(data.DownloadLink);
            var destination = UpdatePath;

            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            destination = Path.Combine(destination, fileName);

            var process = new DownloadFileWebRequestProcess("Download Update", data.DownloadLink, destination);

            // The installer starts only after the download reports Success; any other status does
            // nothing here.
            process.onFinished += (status) =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    StartCoroutine(StartInstallerCoroutine(destination));
                }
            };

            process.Start();

            // Returned after Start so the caller can follow the download's progress and outcome.
            return process;
        }

        private void FindUpdates()
        {
            FindDataForLicenses(m_LicenseManager.FindAllValidProductLicenses());
        }

        private void FindDataForLicenses(List<LicenseData> licenses)
        {
            var processContainer = new ContainerProcess("Find Updates For Active Licenese");
            // Two licenses for the same product produce a single request, built from the first
            // license seen, including its beta and test flags.
            var productSet = new HashSet<Guid>();

            foreach (var license in licenses)
            {
                if (productSet.Contains(license.ProductId))
                {
                    continue;
                }

                productSet.Add(license.ProductId);
                var checkUpdateProcess = new CheckForUpdateWebRequestProcess(license);
                // The handler captures this iteration's process, so each result is attributed to
                // its own product.
                checkUpdateProcess.onFinished += (status) => 
                {
                    if (status == Process.ProcessStatus.Success)
                    {
                        AddUpdateableProduct(checkUpdateProcess);
                    }
                };

                processContainer.Add(checkUpdateProcess);
            }

            // Returns at once; results arrive later through each request's onFinished handler.
            processContainer.Start();
        }

        private void AddUpdateableProduct(CheckForUpdateWebRequestProcess process)
        {
            if (process == null)
            {
                return;
            }

            // The status is checked again so the method also holds when it is called outside the
            // onFinished handler.
            if (process.Status != Process.ProcessStatus.Success)
            {
                return;
            }

            var worldBuilderGuid = Guid.Parse(WORLD_BUILDER_PRODUCT_ID);
            var isWorldbuilder = process.ProductId == worldBuilderGuid;
            // The installed version is looked up in the combined list of release, beta and test
            // versions.
            var installedVersion = isWorldbuilder ? FindWorldBuilderInstalledVersion(process.AllVersions()) : FindPluginInstalledVersion(process.ProductId, process.AllVersions());
            var updatableProduct = new UpdateableProduct(process.ProductName, installedVersion);
            // Copies the list contents, so later changes to the process's lists don't affect this
            // product.
            updatableProduct.ReleaseVersions.AddRange(process.ReleaseVersions);
            updatableProduct.BetaVersions.AddRange(process.BetaVersions);
            updatableProduct.TestVersions.AddRange(process.TestVersions);

            if (isWorldbuilder)
            {
                m_WorldBuilderUpdateableProduct = updatableProduct;
            }
            else
            {
                m_PluginsUpdateableProductList.Add(updatableProduct);
            }
        }

        private UpdateData FindWorldBuilderInstalledVersion(List<UpdateData> versions)
        {
            // Matches by exact string equality between Application.version and each entry's
            // Version.
            var result = versions.Find(x => x.Version == Application.version);

            //When a version is no longer existing on the database
            if (result == null)
            {
                // A version missing from the server's lists is represented as a release dated now,
                // with no download link.
                result = new UpdateData(Application.version, ReleaseType.Release, DateTime.UtcNow, null, "Not much to report!");
            }

            return result;
        }

        private UpdateData FindPluginInstalledVersion(Guid productId, List<UpdateData> versions)
        {
            return null;
        }

        private IEnumerator StartInstallerCoroutine(string destination)
        {
            // Waits one frame before launching the installer.
            yield return null;

            try
            {
                // The installer is started with the runas verb, which requests elevated rights.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = destination, Verb = "runas" });
            }
            catch
            {

            }

            // The application quits whether or not the launch succeeded.
            Application.Quit();
        }
    }

    /// <summary>
    /// The update view of one product: its installed version and the versions offered on each
    /// channel, filled in by UpdateManager.
    /// </summary>
    public class UpdateableProduct
    {
        private string m_ProductName = "";
        private UpdateData m_InstalledVersion;
        private List<UpdateData> m_ReleaseVersions = new List<UpdateData>();
        private List<UpdateData> m_BetaVersions = new List<UpdateData>();
        private List<UpdateData> m_TestVersions = new List<UpdateData>();

        public string ProductName => m_ProductName;
        public UpdateData InstalledVersion => m_InstalledVersion;
        /// <summary>
        /// Takes the first release entry and relies on the server's order; with no releases it
        /// falls back to the installed version, which may be null.
        /// </summary>
        public UpdateData LastReleaseVersion
        {
            get
            {
                if (m_ReleaseVersions.Count == 0)
                {
                    return m_InstalledVersion;
                }

                return m_ReleaseVersions[0];
            }
        }
        public List<UpdateData> ReleaseVersions => m_ReleaseVersions;
        public List<UpdateData> BetaVersions => m_BetaVersions;
        public List<UpdateData> TestVersions => m_TestVersions;

        public UpdateableProduct(string productName, UpdateData installedVersion)
        {
            m_ProductName = productName;
            m_InstalledVersion = installedVersion;
        }
    }

    /// <summary>
    /// One offered or installed version, holding its version string, channel, release date,
    /// download link and change log, all fixed at construction.
    /// </summary>
    public class UpdateData
    {
        private string m_Version = "";
        private ReleaseType m_ReleaseType;
        private DateTime m_ReleaseDate;
        private string m_DownloadLink = "";
        private string m_ChangeLog = "";

        public string Version => m_Version;
        public ReleaseType ReleaseType => m_ReleaseType;
        public DateTime ReleaseDate => m_ReleaseDate;
        public string DownloadLink => m_DownloadLink;
        public string ChangeLog => m_ChangeLog;

        public UpdateData(string version, ReleaseType releaseType, DateTime releaseDate, string downloadLink, string changeLog)
        {
            m_Version = version;
            m_ReleaseType = releaseType;
            m_ReleaseDate = releaseDate;
            m_DownloadLink = downloadLink;
            m_ChangeLog = changeLog;
        }
    }
}
