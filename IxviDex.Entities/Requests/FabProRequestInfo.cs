/*
 * Request body that Json.NET writes as a data array of FabPro objects plus an ignore_revisions
 * number, which may be null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IxviDex.Entities.Requests
{
    public class FabProRequestInfo
    {
        [JsonProperty(PropertyName = "data")]
        public ICollection<FabProDataMessage> Data { get; set; } = new List<FabProDataMessage>();

        [JsonProperty(PropertyName = "ignore_revisions")]
        public int? IgnoreRevisions { get; set; }
    }
}
