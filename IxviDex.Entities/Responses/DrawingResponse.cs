/*
 * Json.NET form of a drawing returned by the API, convertible either to a full drawing data
 * message or to the smaller response data message.
 */
using IxviDex.Entities.Messages.DataMessages;
using IxviDex.Entities.Messages.DataMessages.Responses;
using Newtonsoft.Json;

namespace IxviDex.Entities.Responses
{
    public class DrawingResponse
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        /// <summary>
        /// Defaults to the text NULL rather than a null reference, so a reply lacking the area key
        /// still yields that string.
        /// </summary>
        [JsonProperty(PropertyName = "area")]
        public string Area { get; set; } = "NULL";

        [JsonProperty(PropertyName = "due_date")]
        public int? DueDate { get; set; }

        [JsonProperty(PropertyName = "job_id")]
        public int? JobId { get; set; }

        [JsonProperty(PropertyName = "package_id")]
        public int? PackageId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "original_name")]
        public string OriginalName { get; set; }

        /// <summary>
        /// Name becomes DrawingName here and in AsDrawingResponse; all seven fields are carried
        /// over.
        /// </summary>
        public DrawingDataMessage AsDrawingInfo() =>
            new DrawingDataMessage
            {
                Id = Id,
                Area = Area,
                DueDate = DueDate,
                JobId = JobId,
                PackageId = PackageId,
                DrawingName = Name,
                OriginalName = OriginalName
            };

        /// <summary>
        /// Keeps only the id, original name, package id and name; the area, due date and job id are
        /// dropped.
        /// </summary>
        public DrawingResponseDataMessage AsDrawingResponse() =>
            new DrawingResponseDataMessage(Id, OriginalName, PackageId, Name);
    }
}
