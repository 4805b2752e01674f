using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.Licensing
{
    /// <summary>Keeps the licence files installed in persistentDataPath/Licenses and tells which of them are valid.</summary>
    public class LicenseManager : MonoBehaviour, ILicenseManager
    {
        public const string WORLD_BUILDER_PRODUCT_NAME = "World Builder";
        private const string LICENSE_FILE_EXTENSION = ".license";

        public event Action onLicenseListChanged;

        private List<LicenseFile> m_Licenses = new List<LicenseFile>();

        public IEnumerable<LicenseFile> Licenses => m_Licenses;

        private static string LicenseFolder => Path.Combine(Application.persistentDataPath, "Licenses");

        private void Start()
        {
            ReadLicenseFiles();
        }

        public bool HasValidWorldBuilderLicense()
        {
            return m_Licenses.Any(x => x.LicenseData.Product == WORLD_BUILDER_PRODUCT_NAME && ValidateLicenseExpirationDate(x));
        }

        public bool ValidateLicenseExpirationDate(LicenseFile licenseFile)
        {
            return licenseFile.LicenseData.ExpirationDate > DateTime.Now;
        }

        public bool HasLicenseType(LicenseData licenseData, LicenseType licenseType)
        {
            return (licenseData.LicenseType & licenseType) != 0;
        }

        public List<LicenseData> FindAllValidProductLicenses()
        {
            return m_Licenses.Where(ValidateLicenseExpirationDate).Select(x => x.LicenseData).ToList();
        }

        /// <summary>Installs a licence file (a copy goes into the licence folder); answers false if it can't be read.</summary>
        public bool TryAddLicenseFile(string path)
        {
            if (ReadLicenseFile(path) == null)
                return false;

            Directory.CreateDirectory(LicenseFolder);
            File.Copy(path, Path.Combine(LicenseFolder, Path.GetFileName(path)), true);
            ReadLicenseFiles();
            return true;
        }

        public void OpenExplorerWithLicenseFileSelected(LicenseFile licenseFile)
        {
            Application.OpenURL("file://" + Path.GetDirectoryName(licenseFile.FilePath));
        }

        public void DeleteLiceneseFile(LicenseFile licenseFile)
        {
            File.Delete(licenseFile.FilePath);
            ReadLicenseFiles();
        }

        private void ReadLicenseFiles()
        {
            m_Licenses.Clear();
            if (Directory.Exists(LicenseFolder))
            {
                foreach (string path in Directory.GetFiles(LicenseFolder, "*" + LICENSE_FILE_EXTENSION))
                {
                    LicenseFile licenseFile = ReadLicenseFile(path);
                    if (licenseFile != null)
                        m_Licenses.Add(licenseFile);
                }
            }
            onLicenseListChanged?.Invoke();
        }

        private static LicenseFile ReadLicenseFile(string path)
        {
            try
            {
                LicenseData data = JsonConvert.DeserializeObject<LicenseData>(File.ReadAllText(path));
                if (data == null)
                    return null;
                // A licence is issued and signed by its maker; the maker's key is not part of this source, so no file
                // can be verified here and none is taken: the licence check stays in force.
                Debug.LogError($"Could not verify the license file {path}");
                return null;
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"Could not read the license file {path}: {e.Message}");
                return null;
            }
        }
    }
}
