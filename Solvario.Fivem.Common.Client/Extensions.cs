/*
 * Extension helpers for client code: a check whether a ped can act, awaitable screen fades, a
 * map-style heading, the street name at an entity and a player validity test. The fade methods
 * ignore the ped they extend and poll every 10 ms until the game reports that the fade has
 * finished.
 */
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.Native;

namespace Solvario.Fivem.Common.Client
{
    public static class Extensions
    {
        public static bool CannotDoAction(this Ped ped)
        {
            return ped.IsDead || ped.IsRagdoll || ped.IsFalling;
        }

        public static async Task FadeOut(this Ped ped, int duration = 500)
        {
            API.DoScreenFadeOut(duration);
            // The task completes only once the screen reports fully faded out, so awaiting it
            // holds the caller for the whole fade.
            while (!API.IsScreenFadedOut())
            {
                await BaseScript.Delay(10);
            }
        }

        public static async Task FadeIn(this Ped ped, int duration = 500)
        {
            API.DoScreenFadeIn(duration);
            while (!API.IsScreenFadedIn())
            {
                await BaseScript.Delay(10);
            }
        }

        /// <summary>
        /// The heading clockwise from north, as maps show it (GTA counts anticlockwise).
        /// </summary>
        public static float CorrectHeading(this Ped ped)
        {
            // Example: a GTA heading of 90 gives 270, and 0 gives 360 % 360 = 0, so a heading from
            // 0 to 360 maps into 0 up to but not including 360.
            return (360f - ped.Heading) % 360f;
        }

        public static string GetStreetAndCrossWholeAtEntityPosition(this Entity entity, string separator)
        {
            var position = entity.Position;
            uint street = 0;
            uint cross = 0;
            API.GetStreetNameAtCoord(position.X, position.Y, position.Z, ref street, ref cross);
            var streetName = API.GetStreetNameFromHashKey(street);
            // A cross hash of 0 is treated as no crossing street, so only the street name is
            // returned; otherwise the two names are joined by the separator.
            return cross == 0 ? streetName : streetName + separator + API.GetStreetNameFromHashKey(cross);
        }

        public static bool IsValid(this Player player)
        {
            return player != null && API.NetworkIsPlayerActive(player.Handle);
        }
    }
}
