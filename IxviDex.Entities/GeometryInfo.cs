/*
 * Describes a geometry item with three strings that Json.NET reads and writes under the snake_case
 * keys coordinate_description, description and type.
 */
using Newtonsoft.Json;
using System;

namespace IxviDex.Entities
{
    [Serializable]
    public class GeometryInfo
    {
        [JsonProperty(PropertyName = "coordinate_description")]
        public string CoordinateDescription { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string GeometryType { get; set; }
    }
}
