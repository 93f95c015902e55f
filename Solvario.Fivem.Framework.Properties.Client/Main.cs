/*
 * Runs the client side of a property system on FiveM. At construction it asks the server for
 * addresses and properties, then draws entrance markers and map blips, opens the property menu
 * near an entrance and offers an exit marker while inside. Each player's ped carries decorators
 * for the current instance number and the preview flag. InstancingTick reads these on every player
 * and conceals anyone who should not share the view. A character change reloads that character's
 * owned properties, which restyles the blips, and the knock and invite events carry the door-knock
 * exchange between visitor, server and owner. Entering, previewing, exiting and ResetInstance all
 * read and write _currentCharacterProperty, _isLoadedIntoProperty and _isPreviewingProperty, so
 * these fields change together.
 */
using CitizenFX.Core;
using CitizenFX.Core.UI;
using CitizenFX.Core.Native;

using MenuAPI;

using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Models;
using Solvario.Fivem.Framework.Properties.Client.Menus;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.Framework.Properties.Client
{
    public partial class Main: ClientCommonScript
    {
        /// <summary>
        /// Model hash of the ped when the instance decorators were last written. A different hash
        /// in InstancingTick makes it write them again.
        /// </summary>
        internal int _instancedModelHash;
        /// <summary>
        /// Decorator names shared by every client, so each client can read another player's
        /// instance and preview state straight from that player's ped.
        /// </summary>
        internal readonly string PREVIEW_MODE_DECOR = "previewmode";
        internal readonly string CURRENT_INSTANCE_DECOR = "currentinstance";

        /// <summary>
        /// Server IDs of players accepted into this property. InstancingTick keeps them visible
        /// whatever their instance, and ResetInstance empties the list.
        /// </summary>
        internal List<int> _invitedPlayers = new List<int>();
        /// <summary>
        /// Properties owned by the current character, filled by LoadCharacterProperties. Matching
        /// an address's AddressId against these decides the owned colors for markers and blips.
        /// </summary>
        internal List<CharacterProperty> _characterProperties = new List<CharacterProperty>();
        internal ICollection<Property> _properties = new List<Property>();
        internal ICollection<PropertyAddress> _addresses = new List<PropertyAddress>();
        /// <summary>
        /// Blips keyed by AddressId, so CreateBlips can delete the old set and UpdateBlips can
        /// restyle each one in place.
        /// </summary>
        internal Dictionary<int, Blip> _propertyBlips = new Dictionary<int, Blip>();
        
        internal bool _isNearProperty = false;
        internal bool _isNearExit = false;
        /// <summary>
        /// True while inside a property. It switches DrawItemsTick from entrance markers to the
        /// exit marker and lets CheckLocationTick reset the instance.
        /// </summary>
        internal bool _isLoadedIntoProperty = false;
        internal bool _blipsCreated = false;
        internal bool _hasActiveKnockRequest = false;
        internal bool _isPreviewingProperty = false;
        /// <summary>
        /// Position and heading from before a preview, written by PreviewProperty and restored by
        /// ExitProperty.
        /// </summary>
        internal float _previewReturnHeading = 0.0f;
        internal Vector3 _previewReturnPosition = new Vector3();
        internal User _currentUser = null;
        internal Character _currentCharacter = null;
        internal CharacterProperty _currentCharacterProperty = null;
        internal Menu _currentMenu = null;
        /// <summary>
        /// Closest address within 1.5 units, refreshed by CheckLocationTick. OpenPropertyMenu
        /// returns at once while this is null.
        /// </summary>
        internal PropertyAddress _nearestAddress = null;

        public Main()
        {
            // The server answers asynchronously, so the collections stay empty until the callbacks
            // run, and the ticks idle in the meantime.
            LoadPropertyData();

            // Decor type 3 is an integer and type 2 a boolean, matching the DecorSetInt and
            // DecorSetBool calls made later. Both names are registered here, before any write.
            API.DecorRegister(CURRENT_INSTANCE_DECOR, 3);
            API.DecorRegister(PREVIEW_MODE_DECOR, 2);
        }

        /// <summary>
        /// Runs every frame once addresses exist. Until then each pass sleeps one second.
        /// </summary>
        [Tick]
        internal async Task DrawItemsTick()
        {
            if (_addresses == null || !_addresses.Any())
            {
                await BaseScript.Delay(1000); // wait one second
                return;
            }

            // Blips are built only once, the first time addresses are present. Later ownership
            // changes go through UpdateBlips instead.
            if (!_blipsCreated && _addresses.Any() && _characterProperties != null)
            {
                CreateBlips();
                _blipsCreated = true;
            }
            
            Vector3 pedPos = ClientPed.Position;

            if (!_isLoadedIntoProperty)
            {
                foreach (PropertyAddress address in _addresses.Where(a => a.Coordinate != null))
                {
                    Vector3 coPos = new Vector3(address.Coordinate.X, address.Coordinate.Y, address.Coordinate.Z);
                    // Squared distance avoids a square root per address. 2500 is 50 units squared,
                    // so markers draw within 50 units, and 4 is 2 units squared for the
                    // interaction prompt.
                    float dist = pedPos.DistanceToSquared(coPos);
                    
                    if (dist < 2500.0f)
                    {
                        bool isOwned = _characterProperties?.Any(p => p.Property.AddressId == address.AddressId) == true;
                        // Owned addresses get a green marker (0,255,0) and all others a blue one
                        // (0,100,255), both at alpha 150.
                        int r = 0, g = isOwned ? 255 : 100, b = isOwned ? 0 : 255;

                        World.DrawMarker(MarkerType.VerticalCylinder, coPos, Vector3.Zero, Vector3.Zero, new Vector3(1f, 1f, 1f), Color.FromArgb(150, r, g, b));

                        if (dist <= 4f)
                        {
                            Screen.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to interact with this property");
                            // IsControlJustPressed reports only the frame of the press, so holding
                            // the key does not reopen the menu each frame.
                            if (Controls.IsControlJustPressed(Control.Context))
                            {
                                OpenPropertyMenu();
                            }
                        }
                    }
                }
            }

            if (_isLoadedIntoProperty)
            {
                if (_currentCharacterProperty?.Property?.Coordinate != null)
                {
                    Vector3 exitPos = new Vector3(_currentCharacterProperty.Property.Coordinate.X, _currentCharacterProperty.Property.Coordinate.Y, _currentCharacterProperty.Property.Coordinate.Z);
                    float dist = pedPos.DistanceToSquared(exitPos);
                    
                    // 10000 is 100 units squared, so the red exit marker draws across a whole
                    // interior. The exit prompt again needs 2 units (4 squared).
                    if (dist < 10000.0f)
                    {
                        World.DrawMarker(MarkerType.VerticalCylinder, exitPos, Vector3.Zero, Vector3.Zero, new Vector3(1f, 1f, 1f), Color.FromArgb(150, 255, 0, 0));

                        if (dist <= 4f)
                        {
                            Screen.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to exit the property");
                            if (Controls.IsControlJustPressed(Control.Context))
                            {
                                ExitProperty();
                            }
                        }
                    }

                    // The preview banner shows only while previewing and only when the property
                    // has a coordinate.
                    if(_isPreviewingProperty)
                    {
                        Screen.DisplayHelpTextThisFrame("~y~PROPERTY PREVIEW~s~ - Viewing property");
                    }
                }
            }
        }

        /// <summary>
        /// The closing 500 ms delay makes this run about twice a second. Exceptions are logged and
        /// the delay still runs afterwards.
        /// </summary>
        [Tick]
        internal async Task CheckLocationTick()
        {
            try
            {
                Ped ped = ClientPed;
                if (ped == null || !ped.Exists() || _addresses == null || !_addresses.Any())
                {
                    await BaseScript.Delay(1000);
                    return;
                }

                Vector3 pedPos = ped.Position;

                // Find a property within reach
                _nearestAddress = _addresses.Where(a => a.Coordinate != null && Vector3.Distance(pedPos, new Vector3(a.Coordinate.X, a.Coordinate.Y, a.Coordinate.Z)) <= 1.5f).OrderBy(a => Vector3.Distance(pedPos, new Vector3(a.Coordinate.X, a.Coordinate.Y, a.Coordinate.Z))).FirstOrDefault();
                // OpenPropertyMenu needs this address set, so the menu can open only within 1.5
                // units, although DrawItemsTick already shows the prompt at 2 units.
                _isNearProperty = _nearestAddress != null;
                // The exit point is the property's own coordinate, the same point DrawItemsTick
                // uses for the red exit marker.
                _isNearExit = _currentCharacterProperty?.Property?.Coordinate != null && Vector3.Distance(pedPos, new Vector3(_currentCharacterProperty.Property.Coordinate.X, _currentCharacterProperty.Property.Coordinate.Y, _currentCharacterProperty.Property.Coordinate.Z)) <= 1.5f;

                // resets the instance when out of a property and not in vmenu noclip
                if (API.IsInteriorScene() == false && _isLoadedIntoProperty == true && !(Exports["vMenu"]?.IsNoclipActive() ?? false))
                {
                    // The player is flagged as inside but is no longer in an interior scene,
                    // meaning they left without using the exit marker, so the instance is cleared.
                    // While the external menu export reports noclip as active, the reset is
                    // skipped.
                    ResetInstance();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);
            }
            await BaseScript.Delay(500);
        }

        /// <summary>
        /// Has no Tick attribute here. ResetInstance removes it from Tick and then runs one pass
        /// directly. Each pass compares every remote player's decorators with the local ones and
        /// sets concealment through NetworkConcealPlayer.
        /// </summary>
        internal async Task InstancingTick()
        {
            Ped ped = ClientPed;
            int handle = ped.Handle;
            if (ped == null || !ped.Exists())
            {
                await BaseScript.Delay(1000);
                return;
            }

            if (_currentCharacterProperty != null)
            {
                // Decorators are rewritten when the instance is 0 or the ped model has changed
                // since the last write. During a preview the instance number is not written and
                // stays 0, so only the preview flag marks the player.
                if (ped.Model.Hash != _instancedModelHash || API.DecorGetInt(handle, CURRENT_INSTANCE_DECOR) == 0)
                {
                    if(!_isPreviewingProperty)
                    {
                        // For example, CharacterPropertyId 42 gives instance 1042.
                        API.DecorSetInt(handle, CURRENT_INSTANCE_DECOR, GetPropertyInstanceNumber(_currentCharacterProperty.CharacterPropertyId));
                    }
                    API.DecorSetBool(ped.Handle, PREVIEW_MODE_DECOR, _isPreviewingProperty);
                    _instancedModelHash = ped.Model.Hash;
                }
            }

            int currentInstance = API.DecorGetInt(handle, CURRENT_INSTANCE_DECOR);
            bool isPreview = API.DecorGetBool(handle, PREVIEW_MODE_DECOR);
            Player[] players = Players.ToArray();

            foreach (Player player in players)
            {
                try
                {
                    Ped targetPed = player.Character;
                    int targetHandle = targetPed.Handle;

                    int serverId = player.ServerId;
                    // The local player is skipped, so the local ped is never concealed.
                    if (player == null || serverId == ClientPlayer.ServerId || targetPed == null)
                    {
                        continue;
                    }

                    // Visibility rules. Two players at instance 0 see each other. A previewer sees
                    // other previewers and players at 0, but not players in an instance. A player
                    // in instance 1042 sees others in 1042 or on the invite list, and never sees
                    // previewers. Any other case stays hidden: for example a local player at 0 and
                    // a target at 1042.
                    int targetInstance = API.DecorGetInt(targetHandle, CURRENT_INSTANCE_DECOR);
                    bool targetIsPreview = API.DecorGetBool(targetHandle, PREVIEW_MODE_DECOR);
                    bool shouldBeVisible = false;

                    // Rules
                    if (currentInstance == 0 && targetInstance == 0)
                    {
                        shouldBeVisible = true;
                    }
                    else if(isPreview)
                    {
                        if(targetIsPreview)
                        {
                            shouldBeVisible = true;
                        }
                        else if(targetInstance != 0)
                        {
                            shouldBeVisible = false;
                        }
                        else if(targetInstance == 0)
                        {
                            shouldBeVisible = true;
                        }
                    }
                    else if(currentInstance != 0)
                    {
                        if (targetIsPreview)
                        {
                            shouldBeVisible = false;
                        }
                        else if (currentInstance == targetInstance || _invitedPlayers.Contains(serverId))
                        {
                            shouldBeVisible = true;
                        }
                    }
                    
                    int playerHandle = player.Handle;
                    bool isConcealed = API.NetworkIsPlayerConcealed(playerHandle);
                    // Concealment is changed only when it differs from the wanted state, so
                    // players who are already correct need no native call.
                    if (!shouldBeVisible && !isConcealed)
                    {
                        API.NetworkConcealPlayer(playerHandle, true, true);
                    }
                    else if (shouldBeVisible && isConcealed)
                    {
                        API.NetworkConcealPlayer(playerHandle, false, false);
                    }
                }
                catch { }
            }

            // The instancing check runs once per second.
            await BaseScript.Delay(1000);
        }

        [EventHandler("PD:Framework:UserChanged")]
        internal void OnUserChanged(string json)
        {
            _currentUser = Json.Parse<User>(json);
        }

        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            // The parsed character is stored before LoadCharacterProperties runs, because that
            // method reads its CharacterId.
            _currentCharacter = Json.Parse<Character>(json);

            // Ownership belongs to a character, so owned properties reload and the blips are
            // restyled when the server callback arrives.
            LoadCharacterProperties();
        }

        [EventHandler("PD:Client:Properties:EnterProperty")]
        internal void OnEnterProperty(string ownershipJson)
        {
            CharacterProperty charProp = Json.Parse<CharacterProperty>(ownershipJson);
            // A payload that parses to null is ignored, and no entry happens.
            if(charProp == null)
            {
                return;
            }

            EnterProperty(charProp);
        }

        [EventHandler("PD:Client:Properties:InviteAccepted")]
        internal void OnInviteAccepted(int plyrServerId)
        {
            // The Contains check keeps a single entry per server ID when the accept event repeats.
            if(!_invitedPlayers.Contains(plyrServerId))
            {
                _invitedPlayers.Add(plyrServerId);
            }
        }

        // Knock received by owner!
        [EventHandler("PD:Client:Properties:EntryRequestResult")]
        internal void OnEntryRequestResult(bool success, string message)
        {
            // The pending-knock flag is cleared whatever the outcome. The result message is shown
            // green on success and red otherwise.
            _hasActiveKnockRequest = false;
            Screen.ShowNotification(success ? $"~g~{message}~s~" : $"~r~{message}~s~");
        }

        // Knocker receives an error
        [EventHandler("PD:Client:Properties:KnockResponseError")]
        internal void OnKnockResponseError(string message)
        {
            Screen.ShowNotification($"~y~{message} ~r~(Error visiting)");
        }

        // Knocker receives an response
        [EventHandler("PD:Client:Properties:KnockResponse")]
        internal void OnKnockResponse(bool accepted, string ownerName)
        {
            Screen.ShowNotification(accepted ? $"~g~{ownerName} granted you access to their home!~s~" : $"~r~{ownerName} denied you access to their home~s~");
        }

        // Knock accepted? tell owner person entered.
        [EventHandler("PD:Client:Properties:VisitorEntered")]
        internal void OnVisitorEntered(string visitorName)
        {
            Screen.ShowNotification($"~g~{visitorName} has entered your property~s~");
        }

        // knock request to owner
        [EventHandler("PD:Client:Properties:KnockReceived")]
        internal async void OnKnockReceived(int visitorServerId, string visitorName)
        {
            Audio.PlaySoundFrontend("DOOR_BUZZ", "MP_PLAYER_APARTMENT");

            Screen.ShowNotification($"~y~{visitorName}~s~ is at your door!");

            // Waits up to 15000 ms of game time for the owner's answer. The prompt returns null
            // when no key is pressed in time.
            bool? response = await ShowKnockPrompt(visitorName, 15000);

            // Only an explicit Y grants access. Pressing N and timing out (null) both send false
            // to the server.
            if (response == true)
            {
                TriggerServerEvent("PD:Server:Properties:RespondToKnock", visitorServerId, true);
                Screen.ShowNotification($"~g~You granted {visitorName} access to your property~s~");
            }
            else
            {
                TriggerServerEvent("PD:Server:Properties:RespondToKnock", visitorServerId, false);
                Screen.ShowNotification($"~o~knock from {visitorName} denied~s~");
            }
        }

        internal void OpenPropertyMenu()
        {
            // Needs a loaded character and an address already found by CheckLocationTick.
            if (_currentCharacter == null || _nearestAddress == null || !_addresses.Any())
            {
                return;
            }

            Vector3 pedPos = ClientPed.Position;
            // The nearest address within 2 units is recomputed from the current position, because
            // the value from CheckLocationTick can be up to half a second old.
            _nearestAddress = _addresses.Where(a => a.Coordinate != null).Select(a => new { Address = a, Distance = Vector3.Distance(pedPos, new Vector3(a.Coordinate.X, a.Coordinate.Y, a.Coordinate.Z))}).Where(a => a.Distance <= 2f).OrderBy(a => a.Distance).FirstOrDefault()?.Address;
            if (_nearestAddress == null)
            {
                return;
            }

            List<Property> properties = _properties.Where(p => p.AddressId == _nearestAddress.AddressId).ToList();
            List<CharacterProperty> characterProperties = _characterProperties.Where(p => p.Property.AddressId == _nearestAddress.AddressId).ToList();
            // Passes the full ownership list and the subset at this address, plus this script so
            // menu actions can call back into it.
            _currentMenu = PropertiesMenu.CreateMainMenu(_characterProperties, characterProperties, properties, _nearestAddress, _currentCharacter, this);
            if (_currentMenu != null)
            {
                _currentMenu.OpenMenu();
                // The open flag is set only when the menu was actually built.
                PropertiesMenu._isAnyMenuOpen = true;
            }
        }

        internal void CreateBlips()
        {
            // Existing blips are deleted first, so calling this again does not leave duplicate
            // blips on the map.
            foreach(var blip in _propertyBlips.Values)
            {
                if (blip != null && blip.Exists())
                {
                    blip.Delete();
                }
            }

            _propertyBlips.Clear();

            if (_addresses == null || !_addresses.Any())
            {
                return;
            }

            foreach(PropertyAddress address in _addresses.Where(a => a.Coordinate != null))
            {
                // Same ownership test as DrawItemsTick: any owned property whose
                // Property.AddressId matches this address.
                bool owner = _characterProperties?.Any(p => p.Property.AddressId == address.AddressId) == true;
                Vector3 coords = new Vector3(address.Coordinate.X, address.Coordinate.Y, address.Coordinate.Z);

                Blip blip = World.CreateBlip(coords);
                blip.Sprite = owner ? BlipSprite.Safehouse : BlipSprite.SafehouseForSale;
                blip.Color = owner ? BlipColor.Blue : BlipColor.White;
                blip.Name = owner ? "Owned Property" : "Property";
                // Short-range blips appear on the minimap only near the player.
                blip.IsShortRange = true;
                blip.Scale = 0.8f;

                _propertyBlips[address.AddressId] = blip;
            }
        }

        internal void UpdateBlips()
        {
            // With no blips yet, this falls back to building the full set.
            if(_propertyBlips == null || !_propertyBlips.Any())
            {
                CreateBlips();
                return;
            }

            // Only addresses already in the dictionary are restyled. Addresses that arrive after
            // the first build get no blip from this loop.
            foreach(var kvp in _propertyBlips)
            {
                var addressId = kvp.Key;
                var blip = kvp.Value;

                if (blip != null && blip.Exists())
                {
                    bool owner = _characterProperties?.Any(p => p.Property.AddressId == addressId) == true;

                    blip.Sprite = owner ? BlipSprite.Safehouse : BlipSprite.SafehouseForSale;
                    blip.Color = owner ? BlipColor.Blue : BlipColor.White;
                    blip.Name = owner ? "Owned Property" : "Property";
                }
            }
        }

        internal int GetPropertyInstanceNumber(int characterPropertyId)
        {
            // The offset keeps every non-negative id away from 0, which means outside any
            // property. For example, id 42 gives 1042.
            return 1000 + characterPropertyId;
        }

        internal void LoadCharacterProperties()
        {
            if (_currentCharacter == null)
            {
                return;
            }

            Action<string> propertiesCallback = delegate (string propertiesJson)
            {
                try
                {
                    // An empty response keeps the previous list. A null parse is logged, and
                    // UpdateBlips still runs; its null-conditional checks then treat every address
                    // as unowned.
                    if (!string.IsNullOrEmpty(propertiesJson))
                    {
                        _characterProperties = Json.Parse<List<CharacterProperty>>(propertiesJson);
                        if (_characterProperties == null)
                        {
                            Debug.WriteLine($"Provided JSON could not be cast to type CharacterProperty: {propertiesJson}");
                        }
                        UpdateBlips();
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }
            };

            // The request is keyed by the current character's CharacterId, so the list always
            // belongs to whoever was active when it was asked for.
            TriggerServerCallback("PD:Server:Framework:Properties:GetCharacterProperties", propertiesCallback, _currentCharacter.CharacterId);
        }

        internal void LoadPropertyData()
        {
            Action<string> addressesCallback = delegate (string addressesJson)
            {
                try
                {
                    if (!string.IsNullOrEmpty(addressesJson))
                    {
                        // An empty response leaves the earlier address list untouched. A null
                        // parse is logged and stored as null, and the ticks then idle again.
                        _addresses = Json.Parse<ICollection<PropertyAddress>>(addressesJson);
                        if (_addresses == null)
                        {
                            Debug.WriteLine($"Provided JSON could not be cast to type PropertyAddress: {addressesJson}");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }
            };

            // The address and property requests run independently. DrawItemsTick needs only
            // addresses to start, while _properties is read when the menu opens.
            TriggerServerCallback("PD:Server:Framework:Properties:GetAddresses", addressesCallback);

            Action<string> propertiesCallback = delegate (string propertiesJson)
            {
                try
                {
                    if (!string.IsNullOrEmpty(propertiesJson))
                    {
                        _properties = Json.Parse<ICollection<Property>>(propertiesJson);
                        if (_properties == null)
                        {
                            Debug.WriteLine($"Provided JSON could not be cast to type Property: {propertiesJson}");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }
            };

            TriggerServerCallback("PD:Server:Framework:Properties:GetProperties", propertiesCallback);
        }

        internal void ResetInstance()
        {
            try
            {
                // Writing 0 and false at once makes every client's InstancingTick treat this
                // player as outside.
                API.DecorSetInt(ClientPed.Handle, CURRENT_INSTANCE_DECOR, 0);
                API.DecorSetBool(ClientPed.Handle, PREVIEW_MODE_DECOR, false);

                var property = _currentCharacterProperty?.Property;
                bool hasIpl = property?.PropertyHasIPL ?? false;
                // Removing the IPL, disabling the interior and sending the server exit notice all
                // happen only for properties flagged PropertyHasIPL.
                if (hasIpl)
                {
                    Vector3 coords = new Vector3(property.Coordinate.X, property.Coordinate.Y, property.Coordinate.Z);

                    API.RemoveIpl(property.PropertyIPL);
                    API.DisableInterior(API.GetInteriorAtCoords(coords.X, coords.Y, coords.Z), true);

                    TriggerServerEvent("PD:Server:Properties:ExitProperty");
                }

                // Because this clears the current property, ExitProperty reads the property before
                // calling here.
                _invitedPlayers.Clear();
                _currentCharacterProperty = null;
                _isLoadedIntoProperty = false;
                _isPreviewingProperty = false;

                // The instancing tick is removed from the Tick list, and a single pass then runs
                // against the cleared decorators.
                Tick -= InstancingTick;
                _ = InstancingTick();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);
            }
        }

        internal void PreviewProperty(Property property)
        {
            // Without a coordinate there is nowhere to enter, so the player gets a notification
            // and stays in place.
            if(property.Coordinate == null)
            {
                Screen.ShowNotification("~r~No one came to your assistance to show you the property. (error)~s~");
                return;
            }

            // The return point is stored before entering, so ExitProperty can bring the ped back
            // to it.
            _previewReturnPosition = ClientPed.Position;
            _previewReturnHeading = ClientPed.Heading;
            _isPreviewingProperty = true;

            // A placeholder ownership with id -1. InstancingTick never turns it into an instance
            // number, because previews skip that write.
            CharacterProperty charProperty = new CharacterProperty
            {
                Property = property,
                CharacterPropertyId = -1
            };

            // The extra true argument marks this entry as a preview.
            EnterProperty(charProperty, true);
        }

        internal async void ExitProperty()
        {
            // Captured before ResetInstance, which sets _currentCharacterProperty to null.
            var property = _currentCharacterProperty?.Property;

            // preview mode, exit the ipl and teleport back
            if(_isPreviewingProperty)
            {
                // During a preview the instance is cleared first. The ped is then faded out, moved
                // back to the stored position and heading, and faded in.
                ResetInstance();
                
                await ClientPed.FadeOut();
                
                ClientPed.Position = _previewReturnPosition;
                ClientPed.Heading = _previewReturnHeading;

                await ClientPed.FadeIn();
                
                _currentCharacterProperty = null;
            }
            else
            {
                ResetInstance();

                if (property != null)
                {
                    // The screen fades out over 1000 ms, and the delay below waits for that fade
                    // to finish before the ped moves.
                    API.DoScreenFadeOut(1000);

                    await BaseScript.Delay(1000);

                    // The exit point is the first entryway. With no entryway the ped stays where
                    // it is and only the fade-in happens.
                    var entry = property.Entryways?.FirstOrDefault();
                    if (entry != null)
                    {
                        var coords = new Vector3(
                            entry.X,
                            entry.Y,
                            entry.Z
                        );

                        API.RemoveIpl(property.PropertyIPL);
                        API.RefreshInterior(API.GetInteriorAtCoords(coords.X, coords.Y, coords.Z));

                        ClientPed.Position = coords;
                        // The ped ragdolls for 2000 ms on arrival, and the screen then stays dark
                        // for another 5000 ms before fading in.
                        API.SetPedToRagdoll(ClientPed.Handle, 2000, 2000, 0, false, false, false);

                        await BaseScript.Delay(5000);
                    }

                    API.DoScreenFadeIn(1000);
                }
            }
            
            // This finish event is raised on both the preview path and the normal path.
            TriggerEvent("PD:Client:Properties:FinishEnterOrExitProperty");
        }

        /// <summary>
        /// Polls once per frame through Delay(0): Y returns true, N returns false, and neither
        /// before timeoutMs returns null. For example, a start at GameTime 120000 with 15000 ms
        /// stops once GameTime reaches 135000.
        /// </summary>
        internal async Task<bool?> ShowKnockPrompt(string visitorName, int timeoutMs)
        {
            bool? res = null;
            long startTime = Game.GameTime;

            while(Game.GameTime - startTime < timeoutMs)
            {
                Screen.DisplayHelpTextThisFrame($"~y~{visitorName}~s~ is at the door! Press ~g~Y~s~ to accept, or ~r~N~s~ to deny.");

                if (Controls.IsKeyJustPressed(Controls.Keys.Y))
                {
                    res = true;
                    break;
                }

                if (Controls.IsKeyJustPressed(Controls.Keys.N))
                {
                    res = false;
                    break;
                }

                await BaseScript.Delay(0);
            }

            return res;
        }
    }
}
