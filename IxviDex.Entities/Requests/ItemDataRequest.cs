/*
 * Query for items filtered by job, package and drawing ids, serialized by Json.NET with snake_case
 * keys; an id filter left null is omitted from the output, while app_type defaults to fab and
 * is_assigned, include_archived and grouped are always written.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace IxviDex.Entities.Requests
{
    public class ItemDataRequest
    {
        [JsonProperty(PropertyName = "job_ids", NullValueHandling = NullValueHandling.Ignore)]
        public string Job_ids { get; set; }

        [JsonProperty(PropertyName = "package_ids", NullValueHandling = NullValueHandling.Ignore)]
        public string Package_ids { get; set; }

        [JsonProperty(PropertyName = "drawing_ids", NullValueHandling = NullValueHandling.Ignore)]
        public string Drawing_ids { get; set; }

        [JsonProperty(PropertyName = "app_type")]
        public string App_type { get; set; } = "fab";

        [JsonProperty(PropertyName = "is_assigned")]
        public bool Is_assigned { get; set; }

        [JsonProperty(PropertyName = "include_archived")]
        public bool Include_archived { get; set; }

        [JsonProperty(PropertyName = "grouped")]
        public int Grouped { get; set; }

        /// <summary>
        /// Each filter is either a string of ids or null, so a missing job or package id, or a null
        /// or empty drawing id sequence, drops that key from the request.
        /// </summary>
        public ItemDataRequest(int? jobId, int? packageId, IEnumerable<int?> drawingIds)
        {
            Job_ids = jobId.HasValue ? jobId.ToString() : null;
            Package_ids = packageId.HasValue ? packageId.ToString() : null;
            // Drawing ids are joined with commas, so ids 3 and 7 give "3,7".
            Drawing_ids = drawingIds != null && drawingIds.Any()
                ? string.Join(",", drawingIds)
                : null;
        }
    }
}
