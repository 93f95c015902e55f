/*
 * DMV scenarios for the vehicles resource: who may open the DMV, registering vehicles from the
 * current car or by hand, the checks on vehicles and plates, and the driver's licence. A "vehicle"
 * console line seats the player in a car given by plate, model, class and colour. Each DMV_OPEN_UI
 * payload carries the character with its Vehicles and Licenses, which the tests read after the
 * changes.
 */
using System.Linq;
using Xunit;

namespace Solvario.Fivem.Tests
{
    [Collection("host")]
    public class DmvTests
    {
        [Fact]
        public void OnlyCiviliansOpenTheDmv()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            // With no character, and then as John, /dmv is refused; only Jane, a civilian, opens
            // the UI.
            s.Send("1 command dmv");
            s.Expect("[1] nui chat ", "FrameworkChatMsgRed", "You must be playing as a Civilian character");
            s.PlayAs(1, "John");
            s.Send("1 command dmv");
            s.Expect("[1] nui chat ", "FrameworkChatMsgRed", "You must be playing as a Civilian character");
            s.SwitchTo(1, "Jane");
            s.Send("1 command dmv");
            Assert.Equal("Jane", (string)s.Nui(1, "vehicles", "DMV_OPEN_UI")["Character"]["FirstName"]);
            s.Expect("[1] focus vehicles true true");
        }

        [Fact]
        public void RegistersEditsAndDeletesVehicles()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            s.Send("1 vehicle XYZ789 Sultan Sports MetallicRed");
            s.Post(1, "vehicles", "registerCurrentVehicle", new { });
            // The newly registered vehicle is the last one in the character's list.
            var vehicle = s.Nui(1, "vehicles", "DMV_OPEN_UI")["Character"]["Vehicles"].Last;
            Assert.Equal("XYZ789", (string)vehicle["Plate"]);
            Assert.Equal("MetallicRed", (string)vehicle["Colour"]);

            s.Post(1, "vehicles", "registerVehicleManually", new { plate = "MAN123", colour = "Blue", model = "Blista", stolen = "true" });
            var manual = s.Nui(1, "vehicles", "DMV_OPEN_UI")["Character"]["Vehicles"].Last;
            // Sending stolen as "true" gives the vehicle a StolenFromDate.
            Assert.NotNull((string)manual["StolenFromDate"]);

            // The edit is matched by VehicleId, so the plate itself can change, here from MAN123
            // to MAN124.
            s.Post(1, "vehicles", "editVehicle", new { plate = "MAN124", colour = "Green", model = "Blista", stolen = "false", vehicleId = (string)manual["VehicleId"] });
            Assert.Contains(s.Nui(1, "vehicles", "DMV_OPEN_UI")["Character"]["Vehicles"], v => (string)v["Plate"] == "MAN124");

            s.Post(1, "vehicles", "deleteVehicle", new { vehicleId = (string)manual["VehicleId"] });
            Assert.DoesNotContain(s.Nui(1, "vehicles", "DMV_OPEN_UI")["Character"]["Vehicles"], v => (string)v["Plate"] == "MAN124");
            s.ExpectApi($"DELETE /api/vehicle/delete/{manual["VehicleId"]} 204");
        }

        [Fact]
        public void VehicleChecks()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "Jane");
            // Being in no vehicle, and then being in a plane, both count as having no valid
            // vehicle.
            s.Post(1, "vehicles", "registerCurrentVehicle", new { });
            s.Expect("[1] nui vehicles ", "You are not in a valid vehicle");
            s.Send("1 vehicle PLANE1 Luxor Planes MetallicWhite");
            s.Post(1, "vehicles", "registerCurrentVehicle", new { });
            s.Expect("[1] nui vehicles ", "You are not in a valid vehicle");
            // OIL999 is refused because it holds the letters O and I.
            s.Send("1 vehicle OIL999 Sultan Sports MetallicRed");
            s.Post(1, "vehicles", "registerCurrentVehicle", new { });
            s.Expect("[1] nui vehicles ", "invalid character ('O' or 'I')");
            // ABC123 is already registered, and a manual entry without a model fails with a
            // generic error.
            s.Post(1, "vehicles", "registerVehicleManually", new { plate = "ABC123", colour = "Red", model = "Sultan", stolen = "false" });
            s.Expect("[1] nui vehicles ", "This license plate has already been registered");
            s.Post(1, "vehicles", "registerVehicleManually", new { plate = "NEW123", colour = "Red", stolen = "false" });
            s.Expect("[1] nui vehicles ", "An error occurred updating your vehicle details.");
        }

        [Fact]
        public void CreatesAndChangesTheDriversLicence()
        {
            using var s = new Session();
            s.Connect(Session.Alice);
            s.PlayAs(1, "John");
            s.Post(1, "vehicles", "createLicense", new { });
            var license = s.Nui(1, "vehicles", "DMV_OPEN_UI")["Character"]["Licenses"].Single();
            Assert.Equal("DRIVERS", (string)license["LicenseType"]);
            s.Send("1 command id");
            s.Send("1 listen PD:Framework:CharacterChanged");
            s.Post(1, "vehicles", "editLicenseState", new { state = "suspended", iss = "2024-01-01", exp = "2030-01-01", licenseId = (string)license["LicenseId"] });
            // The CharacterChanged event carries the character as a JSON string, hence the escaped
            // quotes. Only the leading 20 of the suspension date is checked, while the expiry must
            // match exactly.
            var changed = s.Expect("[1] event PD:Framework:CharacterChanged ");
            Assert.Contains("SuspendedUntilDate\\\":\\\"20", changed);
            Assert.Contains("ExpiresAt\\\":\\\"2030-01-01", changed);
            // Without licenseId the licence edit fails.
            s.Post(1, "vehicles", "editLicenseState", new { state = "valid", iss = "2024-01-01", exp = "2030-01-01" });
            s.Expect("[1] nui vehicles ", "An error occurred updating your license.");
        }
    }
}
