/*
 * Makes Json.NET serialize only members that carry a JsonPropertyAttribute. Every other member the
 * default resolver would include is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WorldBuilder.Core
{
    public class JsonPropertyOnlyContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // The inherit flag is false, so the attribute has to appear on the member itself to be
            // checked here.
            return base.CreateProperties(type, memberSerialization)
                .Where(p => p.AttributeProvider.GetAttributes(typeof(JsonPropertyAttribute), false).Any()).ToList();
        }
    }
}
