/*
 * Result of HttpHelper.Request: the numeric HTTP status and the body text.
 */
namespace Solvario.Fivem.Common.Server.Models
{
    public class RequestResponse
    {
        public int status { get; set; }
        public string content { get; set; }
    }
}
