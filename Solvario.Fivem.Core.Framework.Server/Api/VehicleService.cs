/*
 * Wraps the backend's vehicle endpoints for lookup by plate, registration, update and deletion.
 * Each call goes through ApiClient.PerformAsync with a verb from HttpMethod. POST and PUT send
 * JSON the caller has already serialized, while the other calls send an empty body. Reads and
 * writes return the parsed Vehicle, or null on a blank response or any exception. The delete logs
 * its failures to the console.
 */
using CitizenFX.Core;
using System;
using System.Threading.Tasks;
using Solvario.Fivem.Common;
using Solvario.Fivem.Core.Models;

namespace Solvario.Fivem.Core.Framework.Server.Api
{
    public static class VehicleService
    {
        /// <summary>
        /// There are three outcomes: null for a blank response or an exception, a parsed Vehicle,
        /// or a new default Vehicle when non-blank text parses to null. Callers that only check for
        /// null will treat that last case as a found vehicle.
        /// </summary>
        public static async Task<Vehicle> GetVehicleByPlateAsync(string licensePlate)
        {
            try
            {
                var result = await ApiClient.PerformAsync($"vehicle/getByPlate/{licensePlate}", HttpMethod.GET, "");

                if (!string.IsNullOrWhiteSpace(result))
                {
                    var vehicle = Json.Parse<Vehicle>(result);
                    return vehicle ?? new Vehicle();
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<Vehicle> RegisterVehicleAsync(string json)
        {
            try
            {
                var result = await ApiClient.PerformAsync("vehicle/register", HttpMethod.POST, json);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    var vehicle = Json.Parse<Vehicle>(result);
                    return vehicle;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// vehicleId goes into the path, so 12 gives vehicle/update/12, while json is the whole PUT
        /// body. The returned Vehicle is parsed from the server's response, not from the input.
        /// </summary>
        public static async Task<Vehicle> UpdateVehicleAsync(int vehicleId, string json)
        {
            try
            {
                var result = await ApiClient.PerformAsync($"vehicle/update/{vehicleId}", HttpMethod.PUT, json);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    var vehicle = Json.Parse<Vehicle>(result);
                    return vehicle;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exceptions are logged with the id and swallowed, so the awaiting caller carries on as if
        /// the delete had succeeded.
        /// </summary>
        public static async Task DeleteVehicleAsync(int vehicleId)
        {
            try
            {
                await ApiClient.PerformAsync($"vehicle/delete/{vehicleId}", HttpMethod.DELETE, "");
            }
            catch (Exception e)
            {
                Debug.WriteLine($"FRAMEWORK: Could not delete vehicle {vehicleId}: {e.Message}");
            }
        }
    }
}
