/*
 * Carries one player's position, heading, street, vehicle and account details as settable
 * properties, with no logic of its own.
 */
namespace SOLVARIO.Fivem.Livemap.Models
{
    public class PlayerData
    {
        public float x { get; set; }
        public float y { get; set; }
        public float z { get; set; }

        public float heading { get; set; }

        public bool inVehicle { get; set; }

        public string streetName { get; set; }

        public string currentName { get; set; }

        public int serverId { get; set; }

        /// <summary>
        /// Vehicle fields start as empty strings and -1, so an object built without vehicle data
        /// holds these values rather than null or zero.
        /// </summary>
        public string vehicleName { get; set; } = "";
        public string vehiclePlate { get; set; } = "";
        public int vehicleClass { get; set; } = -1;
        public long userId { get; set; }
        public int departmentType { get; set; }
        public string userName { get; set; }
        public bool isSupervisor { get; set; }
    }
}
