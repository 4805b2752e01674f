namespace WorldBuilder.Licensing
{
    /// <summary>An installed licence file (*.license, JSON) and the data read from it.</summary>
    public class LicenseFile
    {
        public string FilePath { get; }
        public LicenseData LicenseData { get; }

        public LicenseFile(string filePath, LicenseData licenseData)
        {
            FilePath = filePath;
            LicenseData = licenseData;
        }
    }
}
