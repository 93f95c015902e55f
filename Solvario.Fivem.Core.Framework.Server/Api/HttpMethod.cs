/*
 * String constants for the HTTP verbs passed to ApiClient.PerformAsync.
 */
namespace Solvario.Fivem.Core.Framework.Server.Api
{
    public static class HttpMethod
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
    }
}
