/*
 * Moves the player into a property behind a screen fade: loads its IPL if it has one, teleports to
 * its coordinate, records the property and preview flag, and starts the instancing tick. Only
 * outside preview is the server told; the finish event is raised after fading back in.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using CitizenFX.Core.UI;

using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Core.Models;

namespace Solvario.Fivem.Framework.Properties.Client
{
    public partial class Main
    {
        internal async void EnterProperty(CharacterProperty characterProperty, bool preview = false)
        {
            var property = characterProperty?.Property;
            // Bails out before any fade, so an unusable property leaves the screen faded in.
            if (property?.Coordinate == null)
            {
                Screen.ShowNotification("~r~This property cannot be entered right now. (error)~s~");
                return;
            }

            await ClientPed.FadeOut();

            if (property.PropertyHasIPL)
            {
                API.RequestIpl(property.PropertyIPL);
            }

            ClientPed.Position = new Vector3(property.Coordinate.X, property.Coordinate.Y, property.Coordinate.Z);

            _currentCharacterProperty = characterProperty;
            _isPreviewingProperty = preview;
            _isLoadedIntoProperty = true;
            // The fields are set before the tick is added, so its first run sees them.
            Tick += InstancingTick;

            // the server relays knocks of visitors to the ownership the player is in
            if (!preview)
            {
                TriggerServerEvent("PD:Server:Properties:EnterProperty", Json.Stringify(characterProperty));
            }

            await ClientPed.FadeIn();

            TriggerEvent("PD:Client:Properties:FinishEnterOrExitProperty");
        }
    }
}
