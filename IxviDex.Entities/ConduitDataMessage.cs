using Newtonsoft.Json;
using System;

namespace IxviDex.Entities
{
    /// <summary>
    /// Bend data of a conduit, told apart by its globally unique id.
    /// </summary>
    [Serializable]
    public class ConduitDataMessage
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "globally_unique_id")]
        public string GloballyUniqueId { get; set; }
    }
}
