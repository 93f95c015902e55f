/*
 * Lets the local player show a driver's license, a generated fake license or a department badge to
 * a nearby player, and displays the ones others show. Framework events fill a cache of the user,
 * the character, a per-type license map and the badge. The show handlers read that cache, play a
 * wallet handover animation and send the license or badge as JSON to the server along with the
 * recipient's server id. The incoming display handlers parse that JSON, take a headshot of the
 * sender and pass both to the NUI page. The last license received is remembered so /viewlastid can
 * show it again.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using CitizenFX.Core.UI;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Models;
using Solvario.Fivem.ShowId.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.ShowId.Client
{
    public class Main : ClientCommonScript
    {
        /// <summary>
        /// Animation dictionary and clip that PassWallet plays while the wallet prop is held.
        /// </summary>
        internal const string ID_ANIM_DICT = "random@atm_robbery@return_wallet_male";
        internal const string ID_ANIM_NAME = "return_wallet_positive_b_player";

        /// <summary>
        /// Prop that is spawned and attached to the ped only for the length of the handover.
        /// </summary>
        internal readonly Model WALLET_MODEL = new Model("prop_ld_wallet_01");
        private readonly Random _random = new Random();
        
        /// <summary>
        /// Cache set by the framework events. Every show handler checks _character before using it,
        /// and only the badge handler checks _user.
        /// </summary>
        internal User _user;
        internal Badge _badge;
        internal Character _character;
        /// <summary>
        /// The last generated fake identity, replaced on every fake-ID show.
        /// </summary>
        internal Character _previousFakeCharacter;
        internal CharacterLicense _previousFakeCharacterLicense;
        /// <summary>
        /// Rebuilt by OnCharacterChanged with one entry per license type the character holds.
        /// OnShowId reads its DRIVERS entry.
        /// </summary>
        internal readonly Dictionary<LicenseType, License> _licenses = new Dictionary<LicenseType, License>();
        /// <summary>
        /// Arguments of the last OnDisplayId call, kept so /viewlastid can replay them.
        /// </summary>
        internal int _lastPlayer;
        internal bool _lastIdFake;
        internal string _lastLicense;

        /// <summary>
        /// Registers chat autocomplete hints for five commands.
        /// </summary>
        public Main()
        {
            TriggerEvent("chat:addSuggestion", "/id", "Shows your character's Name and Date of Birth.");
            TriggerEvent("chat:addSuggestion", "/showbadge", "Shows your badge to a nearby player.");
            TriggerEvent("chat:addSuggestion", "/showid", "Shows your license to a nearby player.");
            TriggerEvent("chat:addSuggestion", "/showfakeid", "Shows your license to a nearby player.");
            TriggerEvent("chat:addSuggestion", "/viewlastid", "Review the last license you were shown.");
        }

        [Command("viewlastid")]
        internal void OnShowLastId()
        {
            // Runs the full display path again with the stored JSON, fake flag and sender, so the
            // headshot is fetched again.
            OnDisplayId(_lastLicense, _lastIdFake, _lastPlayer);
        }

        [Command("id")]
        internal void OnId()
        {
            // Does nothing until a character has been received.
            if (_character == null)
                return;

            Screen.ShowNotification("~o~Name: " + _character.FirstName + " " + _character.LastName + "\nDOB: " +
                                    _character.DateOfBirth.ToShortDateString(), true);
        }
        
        internal async Task DisplayIdTick()
        {
            
        }

        [EventHandler("PD:Client:ShowId:Display")]
        internal void OnShowId(int recipientHandle)
        {
            // Only a driver's license can be shown here, so the type is fixed to DRIVERS.
            LicenseType licenseType = LicenseType.DRIVERS;
            Player player;
            // A handle of 0 means the target is picked automatically. It is the closest other
            // player whose squared 2D distance is at most 30 (about 5.5 units) and who, when the
            // local player is in a vehicle, is not in that same vehicle. Any other handle indexes
            // Players directly.
            if (recipientHandle == 0)
                player = Players.Where(p =>
                        p != null && Entity.Exists(p.Character) &&
                        p != ClientPlayer && p.Character.Position.DistanceToSquared2D(ClientPed.Position) <= 30f &&
                        (Entity.Exists(ClientCurrentVehicle) ? p.Character.CurrentVehicle != ClientCurrentVehicle : true))
                    .OrderBy(p => p.Character.Position.DistanceTo(ClientPed.Position)).FirstOrDefault();
            else
                player = Players[recipientHandle];
            
            // Null means no player passed the nearby filter, or the given handle found no one.
            if (player == null)
            {
                Screen.ShowNotification("~r~No one found to show your license to.", true);
                return;
            }

            if (_character == null)
            {
                Screen.ShowNotification("~r~Unable to find your character. Please ensure it is a civilian character setup through the framework and DMV with a license.", true);
                return;
            }
            // The check uses the character's raw license list and the string "DRIVERS". The
            // payload sent below comes from _licenses, which was built from that same list.
            var license = _character.Licenses?.FirstOrDefault(x => x.CharacterId == _character.CharacterId && x.LicenseType == "DRIVERS");
            if (license != null)
            {
                Screen.ShowNotification("~o~Drivers License\nName: " + _character.FirstName + " " + _character.LastName + "\nDOB: " + _character.DateOfBirth.ToShortDateString(), false);
                PassWallet();
                // The last argument, false, marks the license as real.
                TriggerServerEvent("PD:Server:ShowId:Display", player.ServerId,
                    Json.Stringify(_licenses[licenseType]), false);
            }
            else
                Screen.ShowNotification("~r~You do not have a Drivers License. Create one with \"/dmv\", then resleect the character.", true);
        }

        [EventHandler("PD:Client:ShowId:DisplayFake")]
        internal void OnShowFakeId(int recipientHandle)
        {
            Player player;
            if (recipientHandle == 0)
                player = Players.Where(p =>
                        p != null && Entity.Exists(p.Character) &&
                        p != ClientPlayer && p.Character.Position.DistanceToSquared2D(ClientPed.Position) <= 30f &&
                        (Entity.Exists(ClientCurrentVehicle) ? p.Character.CurrentVehicle != ClientCurrentVehicle : true))
                    .OrderBy(p => p.Character.Position.DistanceTo(ClientPed.Position)).FirstOrDefault();
            else
                player = Players[recipientHandle];
            
            if (player == null)
            {
                Screen.ShowNotification("~r~No one found to show your license to.", true);
                return;
            }
            
            if (_character == null)
            {
                Screen.ShowNotification("~r~Unable to find your character. Please ensure it is a civilian character setup through the framework and DMV with a license.", true);
                return;
            }
            
            var license = _character.Licenses?.FirstOrDefault(x => x.CharacterId == _character.CharacterId && x.LicenseType == "DRIVERS");
            if (license == null)
            { 
                Screen.ShowNotification("~r~You do not have a Drivers License. Create one with \"/dmv\", then resleect the character.", true); 
                return;
            }

            // A fresh fake identity on each call. It keeps the real birth year with a random month
            // and a day from 1 to 27, which every month accepts. The first name comes from Persona
            // by whether the gender is "M", and the id runs from 1 to 9998.
            _previousFakeCharacter = new Character
            {
                DateOfBirth = new DateTime(_character.DateOfBirth.Year, _random.Next(1, 12), _random.Next(1, 28)),
                Gender = _character.Gender,
                FirstName = Persona.GetFirstName(_character.Gender == "M"),
                LastName = Persona.GetLastName(),
                CharacterId = _random.Next(1, 9999)
            };
            
            // The issue date is 1 to 7 years back and the expiry 1 to 7 years ahead, using the
            // same month and day ranges as the birth date.
            _previousFakeCharacterLicense = new CharacterLicense 
            {
                CharacterId = _previousFakeCharacter.CharacterId,
                IssuedAt = new DateTime(DateTime.Now.Year - _random.Next(1, 8), _random.Next(1, 12), _random.Next(1, 28)),
                ExpiresAt = new DateTime(DateTime.Now.Year + _random.Next(1, 8), _random.Next(1, 12), _random.Next(1, 28))
            };

            Screen.ShowNotification("~o~Fake ID\nName: " + _previousFakeCharacter.FirstName + " " + _previousFakeCharacter.LastName + "\nDOB: " + _previousFakeCharacter.DateOfBirth.ToShortDateString(), false);
            PassWallet();
            // Same server event as a real license, but flagged true as fake.
            TriggerServerEvent("PD:Server:ShowId:Display", player.ServerId,
                Json.Stringify(new License(LicenseType.DRIVERS, _previousFakeCharacter, _previousFakeCharacterLicense,
                    GetLicenseExtras(LicenseType.DRIVERS))), true);
        }

        [EventHandler("PD:Client:ShowId:DisplayBadge")]
        internal void OnShowBadge(int recipientHandle)
        {
            Player player;
            if (recipientHandle == 0)
                player = Players.Where(p =>
                        p != null && Entity.Exists(p.Character) &&
                        p != ClientPlayer && p.Character.Position.DistanceToSquared2D(ClientPed.Position) <= 30f &&
                        (Entity.Exists(ClientCurrentVehicle) ? p.Character.CurrentVehicle != ClientCurrentVehicle : true))
                    .OrderBy(p => p.Character.Position.DistanceTo(ClientPed.Position)).FirstOrDefault();
            else
                player = Players[recipientHandle];
            
            if (player == null)
            {
                Screen.ShowNotification("~r~No one found to show your badge to.", true);
                return;
            }
            
            if (_character == null)
            {
                Screen.ShowNotification("~r~Unable to find your character. Please ensure it is a first responder character setup through the framework.", true);
                return;
            }
            
            // The stored numeric department type is cast to DepartmentType, and UNASSIGNED means
            // the character has no badge.
            if ((DepartmentType)_character.Department.Type == DepartmentType.UNASSIGNED)
            {
                Screen.ShowNotification("~r~You do not have a Badge.", true);
                return;
            }
            
            if (_user == null)
            {
                Screen.ShowNotification("~r~Unable to find your portal account. This can only be fixed by reconnecting.", true);
                return;
            }
            
            // The notification reads the cached _badge, while the payload is a new Badge built
            // from the current character and user.
            Screen.ShowNotification("~o~Badge: " + _badge.Rank + " " + _badge.FirstName + " " + _badge.LastName, false);
            PassWallet();
            
            TriggerServerEvent("PD:Server:ShowId:DisplayBadge", player.ServerId,
                Json.Stringify(new Badge(_character, _user, ClientPlayer.ServerId)), false);
        }

        [EventHandler("PD:Client:ShowId:DisplayId")]
        internal async void OnDisplayId(string licenseObj, bool isFake, int srcHandle)
        {
            // Stored before parsing so that /viewlastid replays exactly the JSON that arrived.
            _lastLicense = licenseObj;
            _lastIdFake = isFake;
            _lastPlayer = srcHandle;
            
            var license = Json.Parse<License>(licenseObj);
            // If the sender is no longer in Players, the headshot is an empty string and
            // GetHeadshot is not called.
            var headshot = Players[srcHandle] == null ? "" : await GetHeadshot(Players[srcHandle].Character);
            SendNuiMessage(Json.Stringify(new
            {
                type = "displayLicense",
                headshot = headshot,
                license = license,
                player = srcHandle,
                isFake = isFake
            }));
        }

        /// <summary>
        /// Same flow as OnDisplayId but for badges, and nothing is remembered for replay.
        /// </summary>
        [EventHandler("PD:Client:ShowId:ShowBadge")]
        internal async void OnDisplayBadge(int sourceId, string badgeObj)
        {
            var badge = Json.Parse<Badge>(badgeObj);
            var headshot = Players[sourceId] == null ? "" : await GetHeadshot(Players[sourceId].Character);
            SendNuiMessage(Json.Stringify(new
            {
                type = "displayBadge",
                headshot = headshot,
                badge = badge,
                player = sourceId
            }));
        }

        [EventHandler("PD:Client:Vehicles:onCharacterReload")]
        internal void OnCharacterLicenseChange(string character)
        {
            // A reload rebuilds the cache exactly as a character change does.
            OnCharacterChanged(character);
        }

        [EventHandler("PD:Framework:UserChanged")]
        internal void OnUserLoaded(string user)
        {
            _user = Json.Parse<User>(user);
        }

        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string character)
        {
            // Replaces the whole cache. _licenses is cleared first so that license types the new
            // character lacks do not linger.
            _character = Json.Parse<Character>(character);

            _licenses.Clear();
            if (_character.Licenses != null && _character.Licenses.Count > 0)
            {
                // Each LicenseType name is compared with the license's type string, so CDL matches
                // "CDL". Only the first match per type is kept.
                foreach (LicenseType licenseType in Enum.GetValues(typeof(LicenseType)))
                {
                    var characterLicense = _character.Licenses.FirstOrDefault(l => l.LicenseType == licenseType.ToString());
                    if (characterLicense != null)
                        _licenses.Add(licenseType, new License(licenseType, _character, characterLicense, GetLicenseExtras(licenseType)));
                }
            }
            
            // The Badge constructor reads _user, so the user event needs to arrive before a
            // character with a department is loaded.
            _badge = (DepartmentType) _character.Department.Type == DepartmentType.UNASSIGNED
                ? null
                : new Badge(_character, _user, ClientPlayer.ServerId);
        }

        /// <summary>
        /// Runs without being awaited by its callers, so the show handlers send their payload while
        /// the animation is still playing.
        /// </summary>
        internal async void PassWallet()
        {
            var ped = ClientPed;
            // No animation or prop is used unless the ped is on foot.
            if (!ped.IsOnFoot)
                return;
            await ped.Task.PlayAnimation(ID_ANIM_DICT, ID_ANIM_NAME, 2f, 2f, 2700, (AnimationFlags)51, 0f);
            var wallet = await World.CreateProp(WALLET_MODEL, ped.Position, false, false);
            // Collision is turned off so the prop attached to the ped cannot collide with
            // anything.
            wallet.IsCollisionEnabled = false;
            // Attached with zero offset and rotation to bone index 28422 of the ped.
            API.AttachEntityToEntity(wallet.Handle, ped.Handle, API.GetPedBoneIndex(ped.Handle, 28422), 0f, 0f, 0f, 0f, 0f, 0f, false, true, true, true, 0, true);
            // The wallet exists for about 2 seconds, a little less than the 2700 ms clip, and is
            // then deleted.
            await BaseScript.Delay(2000);
            wallet.Delete();
        }

        /// <summary>
        /// Registers a headshot and polls it up to 10 times at 200 ms each, about 2 seconds. It
        /// then reads the texture dictionary name whether or not the headshot became ready.
        /// </summary>
        internal async Task<string> GetHeadshot(Ped ped)
        {
            var timeout = 10;
            var headShot = API.RegisterPedheadshot(ped.Handle);
            while (timeout > 0 && (!API.IsPedheadshotReady(headShot) || !API.IsPedheadshotValid(headShot)))
            {
                timeout--;
                await BaseScript.Delay(200);
            }

            var result = API.GetPedheadshotTxdString(headShot);
            // Unregistered right after the name is read; the caller receives only the string.
            API.UnregisterPedheadshot(headShot);

            return result;
        }

        /// <summary>
        /// Only CDL differs: its Class becomes "A M1" with the default M1 endorsements. Every other
        /// type keeps "C" and "M1".
        /// </summary>
        internal LicenseExtras GetLicenseExtras(LicenseType licenseType)
        {
            var licenseExtras = new LicenseExtras();
            if (licenseType == LicenseType.CDL)
            {
                licenseExtras = new LicenseExtras { Class = "A M1" };
            }
            return licenseExtras;
        }
    }
}
