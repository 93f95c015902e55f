/*
 * Wraps the backend's property endpoints. Each method builds a relative path, sends it through
 * ApiClient.PerformAsync with a verb from HttpMethod, and parses the response text with Json.Parse
 * into the model types. Only the POST sends a body; every other call sends an empty string. Every
 * read and the create catch any exception and return null, so a null result covers network, server
 * and parse failures alike. The delete logs its failures instead and returns nothing.
 */
using CitizenFX.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solvario.Fivem.Common;
using Solvario.Fivem.Core.Models;

namespace Solvario.Fivem.Core.Framework.Server.Api
{
    public static class PropertyService
    {
        /// <summary>
        /// The address id goes into the path, so 7 gives property/ownerships/byAddress/7. Unlike
        /// the other readers, this one returns a concrete List rather than an ICollection.
        /// </summary>
        public static async Task<List<CharacterProperty>> GetOwnershipsByAddress(int addressId)
        {
            try
            {
                var result = await ApiClient.PerformAsync($"property/ownerships/byAddress/{addressId}", HttpMethod.GET, "");

                var properties = Json.Parse<List<CharacterProperty>>(result);
                return properties;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ICollection<Property>> GetProperties()
        {
            try
            {
                var result = await ApiClient.PerformAsync("property/getProperties", HttpMethod.GET, "");

                var properties = Json.Parse<ICollection<Property>>(result);
                return properties;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ICollection<PropertyAddress>> GetPropertyAddresses()
        {
            try
            {
                var result = await ApiClient.PerformAsync("property/getAddresses", HttpMethod.GET, "");

                var properties = Json.Parse<ICollection<PropertyAddress>>(result);
                return properties;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the same CharacterProperty records as GetOwnershipsByAddress, but looks them up
        /// by the owning character id through the ownedBy path.
        /// </summary>
        public static async Task<ICollection<CharacterProperty>> GetCharacterProperties(int characterId)
        {
            try
            {
                var result = await ApiClient.PerformAsync($"property/ownerships/ownedBy/{characterId}", HttpMethod.GET, "");

                var characterProperties = Json.Parse<ICollection<CharacterProperty>>(result);
                return characterProperties;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<CharacterProperty> GetPropertyOwnershipById(int ownershipId)
        {
            try
            {
                var result = await ApiClient.PerformAsync($"property/ownerships/{ownershipId}", HttpMethod.GET, "");

                var characterProperty = Json.Parse<CharacterProperty>(result);
                return characterProperty;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The json argument is sent unchanged as the POST body, so the caller must serialize it
        /// first. A blank or whitespace-only response returns null without calling Json.Parse,
        /// which callers cannot tell apart from a failure.
        /// </summary>
        public static async Task<CharacterProperty> CreatePropertyOwnership(string json)
        {
            try
            {
                var result = await ApiClient.PerformAsync("property/ownership", HttpMethod.POST, json);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    var characterProperty = Json.Parse<CharacterProperty>(result);
                    return characterProperty;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Failures are only written to the server console with the ownership id and are not
        /// rethrown. The awaiting caller therefore gets no signal whether the ownership was
        /// removed.
        /// </summary>
        public static async Task DeletePropertyOwnership(int ownershipId)
        {
            try
            {
                 await ApiClient.PerformAsync($"property/ownership/{ownershipId}", HttpMethod.DELETE, "");
            }
            catch (Exception e)
            {
                Debug.WriteLine($"FRAMEWORK: Could not delete property ownership {ownershipId}: {e.Message}");
            }
        }
    }
}
