namespace WorldBuilder.Licensing
{
    /// <summary>Keeps the installed licence files (LicenseManager).</summary>
    public interface ILicenseManager
    {
    }
}
