using CitizenFX.Core;
using static CitizenFX.Core.Native.API;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solvario.Fivem.Common.Server.Models;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Common.Server.Helpers;

namespace Solvario.Fivem.Core.Framework.Server.Api
{
    /// <summary>
    /// Static HTTP wrapper for the backend API. Every path is relative to _baseUrl and is sent with
    /// the shared key and JSON content-type headers.
    /// </summary>
    public class ApiClient : Common.Server.ServerCommonScript
    {
        #region Configuration

        /// <summary>
        /// Read once when the type initialises, so changing the api_local convar later has no
        /// effect. Only "true", in any letter case, selects the local server.
        /// </summary>
        private static readonly string _apiUrl = GetConvar("api_local", "false").ToLower() == "true"
            ? "http://localhost:5000"
            : "https://api.dispatch-service.example";

        /// <summary>
        /// Empty when the convar is unset. Requests are still sent, with an empty key header.
        /// </summary>
        private static readonly string _apiKey = GetConvar("seltaria_api_key", "");
        internal static string _baseUrl = $"{_apiUrl}/api/";
        /// <summary>
        /// One dictionary shared by all requests, so changing it changes the headers of every call.
        /// </summary>
        internal static readonly Dictionary<string, string> _headers = new Dictionary<string, string>
        {
            {"X-SELTARIA-FIVEMKEY", _apiKey },
            {"Content-Type", "application/json" }
        };

        #endregion

        #region Methods

        /// <summary>
        /// Performs an HTTP request to the specified path using default headers
        /// </summary>
        /// <param name="url">The URL to request</param>
        /// <param name="method">The HTTP method to use for this request. Can be GET, POST, PUT, or DELETE. Default is GET</param>
        /// <param name="bodyData">A JSON string representing the body of the request. Can be left empty if not used</param>
        public static async Task<string> PerformAsync(string url, string method = "GET", string bodyData = "")
        {
            // An unescaped '#' would start a URL fragment and cut off the path. For example,
            // "AB#12" becomes "AB%2312". No other character is escaped.
            var correctUrl = (_baseUrl + url).Replace("#", "%23");
            var result = await _httpHelper.Request(correctUrl, method, bodyData, _headers);
            // Only the body is returned and the status is dropped. Use PerformAsyncResponse when
            // the caller needs the status.
            return result.content;
        }

        /// <param name="url">The URL to request</param>
        /// <param name="method">The HTTP method to use for this request. Can be GET, POST, PUT, or DELETE. Default is GET</param>
        /// <param name="bodyData">A JSON string representing the body of the request. Can be left empty if not used</param>
        public static async Task<RequestResponse> PerformAsyncResponse(string url, string method = "GET", string bodyData = "")
        {
            var correctUrl = (_baseUrl + url).Replace("#", "%23");
            var result = await _httpHelper.Request(correctUrl, method, bodyData, _headers);
            return result;
        }

        #endregion
    }
}
