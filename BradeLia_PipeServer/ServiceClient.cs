/*
 * Sends JSON POST requests to the upload service through one shared HttpClient and turns each
 * answer into a result and error pair. A success deserializes the body into T, or a new T when it
 * reads as null. A failure builds an ErrorResponse from the body, adds the status, reason and raw
 * text, then lets T mark it ignorable.
 */
using IxviDex.Entities.Responses;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BradeLia_PipeServer
{
    /// <summary>
    /// Requests to the upload service, relative to a batch's api url.
    /// </summary>
    internal static class ServiceClient
    {
        private static readonly HttpClient client = new HttpClient();

        internal static HttpContent Json(object body) =>
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>
        /// A failed request gives an ErrorResponse, unless the answer type calls it ignorable: then
        /// the answer comes back with IgnoreErrorResponse set and no error.
        /// </summary>
        internal static async Task<(T Result, ErrorResponse Error)> PostAsync<T>(string apiUrl, string path, HttpContent content, CancellationToken token)
            where T : new()
        {
            // The trim keeps one slash at the join: apiUrl "a/" with path "b" gives "a/b".
            using (var answer = await client.PostAsync(apiUrl.TrimEnd('/') + "/" + path, content, token))
            {
                var body = await answer.Content.ReadAsStringAsync(token);
                if (answer.IsSuccessStatusCode)
                    return (JsonConvert.DeserializeObject<T>(body) ?? new T(), null);

                var error = readError(body);
                error.Status = answer.StatusCode;
                // A message read from the body wins; the reason phrase only fills an empty one.
                error.Message ??= answer.ReasonPhrase;
                error.Content = body;

                var result = new T();
                // The check sees only the error, since this fresh T holds nothing from the body.
                if (result is IIgnorableErrorResponse ignorable && ignorable.IsIgnorableError(error))
                {
                    ignorable.IgnoreErrorResponse = true;
                    return (result, null);
                }
                return (result, error);
            }
        }

        private static ErrorResponse readError(string body)
        {
            try
            {
                return JsonConvert.DeserializeObject<ErrorResponse>(body) ?? new ErrorResponse();
            }
            catch (JsonException)
            {
                // A body that isn't JSON still yields an error, filled in by the caller.
                return new ErrorResponse();
            }
        }
    }
}
