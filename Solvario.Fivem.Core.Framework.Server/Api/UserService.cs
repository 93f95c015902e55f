/*
 * Looks up a user's whitelist record by Steam and Discord identifiers through the backend API. It
 * returns null on a blank response or on any exception.
 */
using System.Threading.Tasks;
using Solvario.Fivem.Common;
using Solvario.Fivem.Core.Models;

namespace Solvario.Fivem.Core.Framework.Server.Api
{
    public static class UserService
    {
        public static async Task<User> GetUserFromLicense(string steam, string discord)
        {
            try
            {
                // Both identifiers are sent together in one query string and neither is checked
                // here. Interpolating a null identifier yields an empty parameter.
                var result = await ApiClient.PerformAsync($"users/getWhitelistStateByIdentifier?steam={steam}&discord={discord}", HttpMethod.GET, "");
                
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var user = Json.Parse<User>(result);
                    return user;
                }

                return null;

            }
            catch
            {
                return null;
            }
        }
    }
}
