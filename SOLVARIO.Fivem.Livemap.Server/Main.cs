/*
 * Streams this server's live state to a remote Socket.IO service. The constructor starts the
 * connection, client update events fill a dictionary of player records keyed by handle, and
 * disconnects move each leaving player's ids into a pending dropped list. A tick loop first waits
 * until shortly after the next minute begins. It then sends weather, time and every player record
 * about every 2.4 seconds, followed by any pending drops.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using SOLVARIO.Fivem.Livemap.Models;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server;
using SocketIOClient;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo

namespace SOLVARIO.Fivem.Livemap.Server
{
    public class Main : ServerCommonScript
    {
        internal SocketIO _socket;
        internal string _lastWeather = "CLEAR";
        internal int _lastHours;
        internal int _lastMinutes;
        internal bool _tickInitialized;
        internal readonly List<DroppedPlayerInfo> _droppedPlayers = new List<DroppedPlayerInfo>();
        internal readonly Dictionary<string, PlayerData> _players = new Dictionary<string, PlayerData>();

        public Main() { Connect(); }

        [Tick]
        internal async Task MainTick()
        {
            if (!_tickInitialized)
            {
                // At 12:59, min becomes 60 and wraps to 0, so polling each second continues until
                // the clock shows minute 0 with at least 10 seconds.
                int min = DateTime.Now.Minute + 1;
                if (min > 59) min = 0;
                while (DateTime.Now.Minute != min || DateTime.Now.Second < 10) await Delay(1000);

                // Returning here lets the next tick start sending immediately, with alignment done
                // only once.
                _tickInitialized = true;
                return;
            }

            if (_socket != null && _socket.Connected)
            {
                await _socket.EmitAsync("update", new
                {
                    weather = _lastWeather,
                    hours = _lastHours,
                    minutes = _lastMinutes,
                    players = _players.Values,
                });

                if (_droppedPlayers.Count > 0)
                {
                    // The copy fixes what is sent; RemoveRange then removes only that many from
                    // the front, so drops added during the awaits stay for the next tick.
                    var droppedPlayers = _droppedPlayers.ToArray();
                    await _socket.EmitAsync("drop players", new
                    {
                        players = droppedPlayers,
                    });
                    
                    _droppedPlayers.RemoveRange(0, droppedPlayers.Length);
                }

                // Connected ticks pace updates at 2.4 seconds; without a connection the tick polls
                // at twice that interval.
                await Delay(2400);
            }
            else
            {
                await Delay(4800);
            }
        }

        [EventHandler("onResourceStop")]
        internal void OnResourceStop(string name)
        {
            // The event fires for every resource, so only this resource's own stop closes the
            // socket.
            if (name != API.GetCurrentResourceName()) return;
            if (_socket == null) return;
            if (!_socket.Connected) return;
            
            try
            {
                _socket.DisconnectAsync();
            }
            catch (Exception e)
            {
                Debug.WriteLine("LIVEMAP: Failed to disconnect: " + e);
            }
        }


        [EventHandler("SOLVARIO:Server:Livemap:PlayerUpdate")]
        internal void UpdatePlayer([FromSource] Player source, string json)
        {
            var player = Json.Parse<PlayerData>(json);

            if (player == null)
            {
                Debug.WriteLine("Provided JSON could not be cast to type PlayerData");
                Debug.WriteLine(json ?? "");
                return;
            }
                
            // Later updates overwrite the earlier record for the same handle, keeping at most one
            // entry per player.
            _players[source.Handle] = player;
        }

        [EventHandler("playerDropped")]
        internal void OnPlayerDropped([FromSource] Player player)
        {
            PlayerData playerData = null;
            if (_players.ContainsKey(player.Handle))
            {
                playerData = _players[player.Handle];
                _players.Remove(player.Handle);
            }

            // A player who never sent an update is still reported, with userId 0.
            _droppedPlayers.Add(new DroppedPlayerInfo
            {
                userId = playerData?.userId ?? 0,
                steamId = player.GetSteamId(),
                discordId = player.GetDiscordId(),
            });
        }
        
        /// <summary>
        /// Called unawaited from the constructor; errors are logged, not rethrown. With no API key,
        /// _socket stays null and the tick only idles.
        /// </summary>
        internal async void Connect()
        {
            var apiKey = API.GetConvar("seltaria_api_key", "");
            if (apiKey.Length == 0)
            {
                Debug.WriteLine("Cannot initiate connection, missing API key");
                return;
            }

            var local = API.GetConvar("api_local", "false");
            // Only "true", in any letter case, selects unencrypted ws to localhost; any other
            // value uses wss to the remote host.
            var endpoint = local.ToLower() == "true" ? "localhost:5000" : "livemap-api.example:26366";
            var serviceName = API.GetConvar("seltaria_service_name", "");
            var url = (local.ToLower() == "true" ? "ws://" : "wss://") + endpoint + "/livemap";

            // The key and service name travel as query parameters on the connection handshake.
            _socket = new SocketIO(url, new SocketIOOptions
            {
                EIO = 4,
                Path = "/socket/",
                Query = new Dictionary<string, string>
                {
                    { "apiKey", apiKey },
                    { "serviceName", serviceName },
                },
            });
            
            _socket.OnConnected += (sender, e) => { Debug.WriteLine("LIVEMAP: Connected!"); };

            _socket.OnDisconnected += (sender, e) => { Debug.WriteLine("LIVEMAP: Disconnected: " + e); };
            _socket.OnError += (sender, e) => { Debug.WriteLine("LIVEMAP: Error: " + e); };

            _socket.On("unauthorized", (res) => 
            {
                Debug.WriteLine("LIVEMAP: Unauthorized: " + res);
            });
            
            try
            {
                await _socket.ConnectAsync();
            }
            catch (Exception e)
            {
                Debug.WriteLine("LIVEMAP: Failed to connect. An exception was thrown and caught.");
                Debug.WriteLine(e.ToString());
            }
        }
    }
}
