using System;

namespace WorldBuilder.Licensing
{
    /// <summary>What a licence file grants: a product version, to whom, of which type, from when to when.</summary>
    [Serializable]
    public class LicenseData
    {
        public Guid LicenseId;
        public Guid ProductId;
        public string Product;
        public Guid VersionId;
        public string Version;
        public string Mail;
        public LicenseType LicenseType;
        public DateTime CreationDate;
        public DateTime ExpirationDate;

        public bool HasBetaAccess()
        {
            return (LicenseType & LicenseType.Beta) != 0;
        }

        public bool HasTestAccess()
        {
            return (LicenseType & LicenseType.Test) != 0;
        }
    }
}
