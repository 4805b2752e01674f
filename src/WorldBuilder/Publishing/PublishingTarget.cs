using Newtonsoft.Json;

namespace WorldBuilder.Publishing
{
    /// <summary>A place an export is published to; publishing plugins derive their own targets. Stored in the project's publishing target list.</summary>
    public class PublishingTarget
    {
        /// <summary>
        /// Protected so that plugin targets can set them; they start empty rather than null.
        /// </summary>
        [JsonProperty("Name")]
        protected string m_Name = "";
        [JsonProperty("Description")]
        protected string m_Description = "";
        [JsonProperty("Domain")]
        protected string m_Domain = "";

        [JsonIgnore]
        public string Name => m_Name;
        [JsonIgnore]
        public string Description => m_Description;
        [JsonIgnore]
        public string Domain => m_Domain;

        /// <summary>
        /// Leaves the domain as it is.
        /// </summary>
        public void ChangeBasic(string name, string description)
        {
            m_Name = name;
            m_Description = description;
        }

        public void ChangeBasic(string name, string description, string domain)
        {
            ChangeBasic(name, description);
            m_Domain = domain;
        }
    }
}
