using Newtonsoft.Json;
using System;

namespace IxviDex.Entities
{
    /// <summary>
    /// A fabrication work item, told apart by its globally unique id.
    /// </summary>
    [Serializable]
    public class FabProDataMessage
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "globally_unique_id")]
        public string GloballyUniqueId { get; set; }
    }
}
