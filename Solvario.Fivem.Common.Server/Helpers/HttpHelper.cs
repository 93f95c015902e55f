/*
 * Sends one HTTP request through a single HttpClient shared by all instances and returns the
 * numeric status and the body text. A non-empty body is sent as UTF-8 JSON, headers are added
 * without validation, and a null dictionary adds none.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Solvario.Fivem.Common.Server.Models;

namespace Solvario.Fivem.Common.Server.Helpers
{
    public class HttpHelper
    {
        private static readonly HttpClient _client = new HttpClient();

        public async Task<RequestResponse> Request(string url, string method = "GET", string body = "",
            IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (!string.IsNullOrEmpty(body))
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }

            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            // A non-success status does not throw; it is returned in status, and the response is
            // disposed after its body has been read.
            using (var response = await _client.SendAsync(request))
            {
                return new RequestResponse
                {
                    status = (int)response.StatusCode,
                    content = await response.Content.ReadAsStringAsync()
                };
            }
        }
    }
}
