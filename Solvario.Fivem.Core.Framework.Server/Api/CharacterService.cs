/*
 * Wraps the character and license calls to the remote API. Each method builds a path under the
 * character route and passes it, with an optional JSON body, to ApiClient.PerformAsync. The JSON
 * text that comes back is parsed into the model type. A blank reply or any exception in the
 * request or parsing becomes null, so callers test for null rather than catching. Deletion is the
 * exception: it returns nothing and lets exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solvario.Fivem.Common;
using Solvario.Fivem.Core.Models;

namespace Solvario.Fivem.Core.Framework.Server.Api
{
    public static class CharacterService
    {
        public static async Task<List<Character>> GetCharactersForUserAsync(int userId)
        {
            try
            {
                // The user id goes into the path. PerformAsync adds the base API URL and replaces
                // any '#' with %23 before sending with the shared headers.
                string res = await ApiClient.PerformAsync($"character/getUserCharacters/{userId}");
                // A blank reply gives null rather than an empty list. Main replaces that null with
                // an empty list itself.
                if (!String.IsNullOrWhiteSpace(res))
                {
                    List<Character> chars = Json.Parse<List<Character>>(res);
                    // If the parser yields null, an empty list is returned instead, so only a
                    // blank reply or a failure gives null here.
                    return chars ?? new List<Character>();
                }
                return null;
            }
            catch
            {
                // A failure returns the same null as a blank reply, so callers cannot tell the two
                // apart.
                return null;
            }
        }

        public static async Task<Character> CreateCharacterAsync(string json)
        {
            try
            {
                // The caller's JSON string is sent unchanged as the POST body, so the caller
                // decides its shape.
                string res = await ApiClient.PerformAsync("character/create", "POST", json);
                if (!String.IsNullOrWhiteSpace(res))
                {
                    Character charResult = Json.Parse<Character>(res);
                    return charResult;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<Character> UpdateCharacterAsync(int characterId, string json)
        {
            try
            {
                string res = await ApiClient.PerformAsync($"character/update/{characterId}", "PUT", json);
                if (!String.IsNullOrWhiteSpace(res))
                {
                    Character charResult = Json.Parse<Character>(res);
                    return charResult;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// There is no try/catch here, so a failing request surfaces as an exception in the
        /// awaiting caller. The response body is discarded.
        /// </summary>
        public static async Task DeleteCharacterAsync(int characterId)
        {
            await ApiClient.PerformAsync($"character/delete/{characterId}", "DELETE");
            return;
        }

        public static async Task<CharacterLicense> CreateCharacterLicenseAsync(int characterId, string type)
        {
            try
            {
                // The body is built from an anonymous object whose properties take the parameter
                // names, e.g. characterId 12 and type "DRIVERS" as sent by Main.
                string data = Json.Stringify(new { characterId, type });
                string res = await ApiClient.PerformAsync("character/license", "POST", data);
                if (!String.IsNullOrWhiteSpace(res))
                {
                    var license = Json.Parse<CharacterLicense>(res);
                    return license;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<CharacterLicense> EditCharacterLicenseAsync(int licenseId, string json)
        {
            try
            {
                // The license id goes into the path and the caller's JSON is the PUT body.
                string res = await ApiClient.PerformAsync($"character/license/{licenseId}", "PUT", json);
                if (!String.IsNullOrWhiteSpace(res))
                {
                    var license = Json.Parse<CharacterLicense>(res);
                    return license;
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
