/*
 * Each tick, sends the local player's position, heading, street, user fields and vehicle details
 * to the server as JSON when the player has moved more than one unit horizontally or has entered
 * or left a vehicle. The fields keep the last sent position and vehicle state between ticks. The
 * first tick also waits for the wall-clock minute to roll over before later ticks settle into
 * 2.5-second pauses.
 */
using System;
using System.Threading.Tasks;
using CitizenFX.Core;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using SOLVARIO.Fivem.Livemap.Models;

namespace SOLVARIO.Fivem.Livemap.Client
{
    public class Main : ClientCommonScript
    {
        #region Fields

        internal bool _wasInVehicle;
        
        internal bool _tickInitialized;
        
        internal Vector3 _lastPosition = Vector3.Zero;
        
        #endregion

        #region Public Methods and Operators

        [Tick]
        internal async Task MainTick()
        {
            var ped = ClientPed;
            if (!ped.Exists())
            {
                await Delay(2500);
                return;
            }

            var isInVehicle = ped.IsSittingInVehicle();
            // Height is ignored, so purely vertical movement never triggers an update.
            var distanceTo = ped.Position.DistanceTo2D(_lastPosition);

            if (distanceTo > 1 || isInVehicle != _wasInVehicle)
            {
                var player = ClientPlayer;
                var playerState = player.State;
                int userId = playerState.Get("UserId") ?? -1;
                // A missing UserId reads as -1; returning before _lastPosition changes makes the
                // next tick retry the same update.
                if (!player.IsValid() || userId == -1)
                {
                    await Delay(2500);
                    return;
                }

                _lastPosition = ped.Position;

                var data = new PlayerData
                {
                    x = _lastPosition.X,
                    y = _lastPosition.Y,
                    z = _lastPosition.Z,
                    heading = ped.CorrectHeading(),
                    inVehicle = isInVehicle,
                    currentName = player.Name,
                    serverId = player.ServerId,
                    userId = userId,
                    departmentType = (int) (playerState.Get("DepartmentType") ?? -1),
                    userName = GetPlayerName(player),
                    streetName = ped.GetStreetAndCrossWholeAtEntityPosition(" - "),
                };

                if (isInVehicle)
                {
                    var vehicle = ClientCurrentVehicle;

                    data.vehicleName = vehicle.LocalizedName;
                    data.vehiclePlate = vehicle.Mods.LicensePlate;
                    data.vehicleClass = (int) vehicle.ClassType;
                }

                // Updated only when an update is sent, so a skipped tick still detects the vehicle
                // change later.
                _wasInVehicle = isInVehicle;
                TriggerServerEvent("SOLVARIO:Server:Livemap:PlayerUpdate", Json.Stringify(data));
            }

            if (!_tickInitialized)
            {
                // For example, at 14:59 min becomes 60, wraps to 0, and the loop below waits until
                // 15:00.
                int min = DateTime.Now.Minute + 1;
                if (min > 59)
                {
                    min = 0;
                }

                while (DateTime.Now.Minute != min)
                {
                    await Delay(1000);
                }

                // Returning here skips the 2.5-second delay for this tick.
                _tickInitialized = true;
                return;
            }

            await Delay(2500);
        }

        #endregion
    }
}
