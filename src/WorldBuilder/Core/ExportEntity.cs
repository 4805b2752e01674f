using System.Collections.Generic;
using Newtonsoft.Json;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Core
{
    /// <summary>An object of the location as saved in the location file: its name and its data components.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ExportEntity
    {
        [JsonProperty("EntityIdentifier")] private string m_EntityIdentifier;

        /// <summary>
        /// TypeNameHandling.Auto writes a type name for each item whose runtime type is not
        /// DataComponentBase itself, so each component reads back as its own subclass.
        /// </summary>
        [JsonProperty("DataComponents", ItemTypeNameHandling = TypeNameHandling.Auto)] private List<DataComponentBase> m_DataComponents = new List<DataComponentBase>();

        /// <summary>
        /// Json.NET builds the entity here; the field initializer leaves an empty list if the JSON
        /// has no DataComponents.
        /// </summary>
        [JsonConstructor]
        private ExportEntity() { }

        public ExportEntity(string entityIdentifier, List<DataComponentBase> components)
        {
            m_EntityIdentifier = entityIdentifier;
            m_DataComponents = components;
        }

        public string GetEntityIdentifier() => m_EntityIdentifier;

        public List<DataComponentBase> GetDataComponents() => m_DataComponents;
    }
}
