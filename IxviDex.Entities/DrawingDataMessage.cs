using Newtonsoft.Json;
using System;

namespace IxviDex.Entities
{
    /// <summary>
    /// One drawing of a package; the body of a drawing upload, under the service's field names.
    /// </summary>
    [Serializable]
    public class DrawingDataMessage
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "original_name")]
        public string OriginalName { get; set; }

        [JsonProperty(PropertyName = "package_id")]
        public int? PackageId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string DrawingName { get; set; }

        [JsonProperty(PropertyName = "area")]
        public string Area { get; set; }

        [JsonProperty(PropertyName = "due_date")]
        public int? DueDate { get; set; }

        [JsonProperty(PropertyName = "job_id")]
        public int? JobId { get; set; }

        /// <summary>
        /// Path of the drawing's MAJ file, null when it has none.
        /// </summary>
        public string MajPath { get; set; }
    }
}
