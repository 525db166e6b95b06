/*
 * Models a FabPro reply whose results are the created and not modified objects, and marks one kind
 * of failure as ignorable: a 502 Bad Gateway whose body is not a JSON object but an HTML proxy
 * error page. The check strips line breaks and spaces from the body and from both expected
 * fragments before searching, so page formatting does not affect the match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxviDex.Entities.Responses
{
    public class FabProResponse : IIgnorableErrorResponse
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "created")]
        public List<FabProDataMessage> Created { get; set; } = new List<FabProDataMessage>();

        [JsonProperty(PropertyName = "not_modified")]
        public List<FabProDataMessage> NotModified { get; set; } = new List<FabProDataMessage>();

        [JsonIgnore]
        public List<FabProDataMessage> ResultData => Created.Concat(NotModified).ToList();

        public bool IgnoreErrorResponse { get; set; }
        public bool IsIgnorableError(ErrorResponse errorResponse) =>
            errorResponse.Is502ProxyError();
    }

    public static class FabProResponseExtensions
    {
        public static bool Is502ProxyError(this ErrorResponse errorResponse)
        {
            if (errorResponse.Status != HttpStatusCode.BadGateway) return false;
            
            // A body that parses as a JSON object rules out the proxy page, so the error is not
            // ignorable.
            if (tryParse(errorResponse.Content, out _))
                return false;
            
            
            return contentContains502ProxyErrorTitleAndBody(errorResponse.Content);
        }

        /// <summary>
        /// Only JsonReaderException is caught and turned into false; any other exception reaches
        /// the caller.
        /// </summary>
        static bool tryParse(string jsonString, out JObject obj)
        {
            obj = null;
            try
            {
                obj = JObject.Parse(jsonString);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        /// <summary>
        /// Both fragments must appear; with spaces removed the title becomes
        /// &lt;title&gt;502ProxyError&lt;/title&gt;, so it matches however the page spreads spaces
        /// and line breaks.
        /// </summary>
        static bool contentContains502ProxyErrorTitleAndBody(string errorResponseContent)
        {
            System.Func<string, string> replacementFunc =
                s => s
                    .Replace("\r\n", "")
                    .Replace("\n", "")
                    .Replace(" ", "");
            
            var responseString = replacementFunc.Invoke(errorResponseContent);
            
            return new List<string>()
                {
                    "<title>502 Proxy Error</title>",
                    "<p>The proxy server received an invalid response from an upstream server."
                }
                .All(x => responseString
                    .Contains(replacementFunc(x)));
        }
    }
}
