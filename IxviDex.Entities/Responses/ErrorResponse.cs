/*
 * Error reply holding an HTTP status code, a message and the raw content text, read and written by
 * Json.NET under status, message and content.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace IxviDex.Entities.Responses
{
    [Serializable]
    public class ErrorResponse
    {
        [JsonProperty("status")]
        public HttpStatusCode Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("content")] 
        public string Content { get; set; }
    }
}
