/*
 * Json.NET shape of a conduit reply with data, created, not_modified and updated conduit lists, an
 * ignore_revisions number that may be null, and an error text.
 */
using IxviDex.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace IxviDex.Entities.Responses
{
    public class ConduitResponse
    {
        [JsonProperty(PropertyName = "data")]
        public ICollection<ConduitDataMessage> Data { get; set; } = new List<ConduitDataMessage>();

        [JsonProperty(PropertyName = "created")]
        public ICollection<ConduitDataMessage> Created { get; set; } = new List<ConduitDataMessage>();

        [JsonProperty(PropertyName = "not_modified")]
        public ICollection<ConduitDataMessage> NotModified { get; set; } = new List<ConduitDataMessage>();

        [JsonProperty(PropertyName = "updated")]
        public ICollection<ConduitDataMessage> Updated { get; set; } = new List<ConduitDataMessage>();

        [JsonProperty(PropertyName = "ignore_revisions")]
        public int? IgnoreRevisions { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        /// <summary>
        /// Builds a new list on each read, with created first, then updated, then not modified,
        /// leaving out Data; Json.NET skips it, and Concat throws if any of those three lists was
        /// set to null.
        /// </summary>
        [JsonIgnore]
        public List<ConduitDataMessage> ResultData => Created.Concat(Updated).Concat(NotModified).ToList();
    }
}
