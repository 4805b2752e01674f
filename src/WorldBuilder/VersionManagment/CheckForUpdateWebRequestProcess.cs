/*
 * Asks the version server which versions exist for one product and turns the JSON reply into
 * UpdateData lists for the release, beta and test channels. The request URL is fixed at
 * construction from the product id, the installed version id and the beta and test access flags.
 * The base web request process performs the call, and OnSuccess parses the reply with Json.NET.
 * Callers read the three lists, or AllVersions, once the process has finished.
 */
using Newtonsoft.Json;
using Daltavio.Processes;
using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.VersionManagment
{
    public class CheckForUpdateWebRequestProcess : WebRequestProcess
    {
        private Guid m_ProductId;
        private string m_ProductName;
        private Guid m_VersionId;
        private bool m_Beta;
        private bool m_Test;
        /// <summary>
        /// These lists start empty and stay empty when the request fails or the reply cannot be
        /// parsed.
        /// </summary>
        private List<UpdateData> m_ReleaseVersions = new List<UpdateData>();
        private List<UpdateData> m_BetaVersions = new List<UpdateData>();
        private List<UpdateData> m_TestVersions = new List<UpdateData>();

        public Guid ProductId => m_ProductId;
        public string ProductName => m_ProductName;
        public Guid VersionId => m_VersionId;
        public bool Beta => m_Beta;
        public bool Test => m_Test;

        // The version server's check page; the environment setting VERSION_CHECK_URL points it elsewhere (e.g. the stand-in, stubs/VersionServer).
        public static string VersionCheckUrl = Environment.GetEnvironmentVariable("VERSION_CHECK_URL") ?? "http://localhost/version-check.php";

        public List<UpdateData> ReleaseVersions => m_ReleaseVersions;
        public List<UpdateData> BetaVersions => m_BetaVersions;
        public List<UpdateData> TestVersions => m_TestVersions;

        /// <summary>
        /// Takes the product id, product name, version id and channel access flags from a license.
        /// </summary>
        public CheckForUpdateWebRequestProcess(Licensing.LicenseData license) : this(license.ProductId, license.Product, license.VersionId, license.HasBetaAccess(), license.HasTestAccess())
        {

        }

        /// <summary>
        /// GenerateUrl runs inside the base constructor call, before the fields below are set, so
        /// it takes its inputs as parameters.
        /// </summary>
        public CheckForUpdateWebRequestProcess(Guid productId, string productName, Guid versionId, bool beta, bool test) : base("CheckForUpdate", GenerateUrl(productId, versionId, beta, test), null)
        {
            m_ProductId = productId;
            m_ProductName = productName;
            m_VersionId = versionId;
            m_Beta = beta;
            m_Test = test;
        }

        private static string GenerateUrl(Guid productId, Guid versionId, bool beta, bool test)
        {
            // Booleans format as True or False and Guids in hyphenated form, giving for example
            // ...?product-id=<guid>&version-id=<guid>&beta=True&test=False.
            return string.Format("{0}?product-id={1}&version-id={2}&beta={3}&test={4}", VersionCheckUrl, productId.ToString(), versionId.ToString(), beta, test);
        }

        protected override void OnSuccess(string requestResult)
        {
            // The base handling runs before the reply is parsed.
            base.OnSuccess(requestResult);

            // The expected reply is an object with release, beta and test arrays, matching
            // RequestResult.
            var result = JsonConvert.DeserializeObject<RequestResult>(requestResult);

            if (result != null)
            {
                // Each channel's list is replaced as a whole and keeps the server's order.
                m_ReleaseVersions = GenerateUpdateData(ReleaseType.Release, result.release);
                m_BetaVersions = GenerateUpdateData(ReleaseType.Beta, result.beta);
                m_TestVersions = GenerateUpdateData(ReleaseType.Test, result.test);
            }
            else
            {
                Debug.LogError("Failed to parse check for update result");
            }
        }

        private List<UpdateData> GenerateUpdateData(ReleaseType releaseType, UpdateVersion[] versions)
        {
            var result = new List<UpdateData>();

            foreach (var version in versions)
            {
                // modified_date is parsed by DateTime.Parse using the current culture's formatting
                // rules.
                var date = DateTime.Parse(version.modified_date);
                // Maps the version string, the channel, the parsed date, installer as the download
                // link and change_log as the change log.
                var updateData = new UpdateData(version.version, releaseType, date, version.installer, version.change_log);
                result.Add(updateData);
            }

            return result;
        }

        public List<UpdateData> AllVersions()
        {
            // Builds a new list on each call, ordered release, then beta, then test; a version
            // listed in two channels appears twice.
            var result = new List<UpdateData>();

            result.AddRange(m_ReleaseVersions);
            result.AddRange(m_BetaVersions);
            result.AddRange(m_TestVersions);

            return result;
        }

        /// <summary>
        /// Mirrors the top-level JSON object; each JsonProperty name must match the server's keys.
        /// </summary>
        [System.Serializable]
        public class RequestResult
        {
            [JsonProperty("release")]
            public UpdateVersion[] release;
            [JsonProperty("beta")]
            public UpdateVersion[] beta;
            [JsonProperty("test")]
            public UpdateVersion[] test;
        }

        /// <summary>
        /// One version entry of a channel as the server sends it; every field arrives as a string.
        /// </summary>
        [System.Serializable]
        public class UpdateVersion
        {
            [JsonProperty("version")]
            public string version;
            [JsonProperty("installer")]
            public string installer;
            [JsonProperty("modified_date")]
            public string modified_date;
            [JsonProperty("change_log")]
            public string change_log;
        }
    }
}
