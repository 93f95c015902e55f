// Stand-in for FiveM's CitizenFX.Core Player, PlayerList and IdentifierCollection (client and server builds): only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core
{
#if CLIENT
    /// <summary>A player as a client sees it: Handle is the client-side player index, ServerId the server's id.</summary>
    public sealed class Player : IEquatable<Player>
    {
        public Player(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        private ClientPlayerData Data => Machine.Current.PlayerByIndex(Handle);

        public int ServerId => Data?.ServerId ?? -1;

        public string Name => Data?.Name ?? "**Invalid**";

        public Ped Character => Data == null ? null : new Ped(Data.PedHandle);

        public StateBag State => new StateBag($"player:{ServerId}");

        public bool Equals(Player other) => !(other is null) && other.Handle == Handle;

        public override bool Equals(object obj) => obj is Player other && Equals(other);

        public override int GetHashCode() => Handle;

        public static bool operator ==(Player left, Player right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Player left, Player right) => !(left == right);
    }

    /// <summary>Every connected player; the indexer takes a server id.</summary>
    public sealed class PlayerList : IEnumerable<Player>
    {
        public Player this[int netId]
        {
            get
            {
                return Machine.Current.ClientPlayers.TryGetValue(netId, out var data) ? new Player(data.Index) : null;
            }
        }

        public IEnumerator<Player> GetEnumerator() =>
            Machine.Current.ClientPlayers.Values.OrderBy(p => p.ServerId).Select(p => new Player(p.Index)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
#endif

#if SERVER
    /// <summary>A connected player as the server sees it: Handle is the server id as a string.</summary>
    public sealed class Player : IEquatable<Player>
    {
        private readonly ServerPlayerData _data;

        internal Player(int serverId)
        {
            Machine.Current.ServerPlayers.TryGetValue(serverId, out _data);
            _data = _data ?? new ServerPlayerData { Id = serverId, Name = "", Identifiers = new string[0] };
        }

        public string Handle => _data.Id.ToString();

        public string Name => _data.Name;

        public IdentifierCollection Identifiers => new IdentifierCollection(_data.Identifiers);

        public string EndPoint => _data.EndPoint;

        public int Ping => _data.Ping;

        public Ped Character => new Ped(_data.PedHandle, _data);

        public StateBag State => new StateBag($"player:{_data.Id}");

        public void TriggerEvent(string eventName, params object[] args) => BaseScript.SendClientEvent(_data.Id, eventName, args);

        /// <summary>Disconnects the player with that reason.</summary>
        public void Drop(string reason)
        {
            Machine.Current.Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "drop", ["id"] = _data.Id, ["reason"] = reason ?? "" });
        }

        public bool Equals(Player other) => !(other is null) && other._data.Id == _data.Id;

        public override bool Equals(object obj) => obj is Player other && Equals(other);

        public override int GetHashCode() => _data.Id;

        public static bool operator ==(Player left, Player right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Player left, Player right) => !(left == right);
    }

    /// <summary>Every joined player; the indexer takes a server id (null when no such player).</summary>
    public sealed class PlayerList : IEnumerable<Player>
    {
        public Player this[int netId]
        {
            get
            {
                return Machine.Current.ServerPlayers.TryGetValue(netId, out var data) && data.Joined ? new Player(netId) : null;
            }
        }

        public IEnumerator<Player> GetEnumerator() =>
            Machine.Current.JoinedPlayers.Select(p => new Player(p.Id)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The player's identifiers ("type:value"); the indexer takes a type and gives the value without the prefix.</summary>
    public sealed class IdentifierCollection : IEnumerable<string>
    {
        private readonly string[] _identifiers;

        internal IdentifierCollection(string[] identifiers)
        {
            _identifiers = identifiers ?? new string[0];
        }

        public string this[string type]
        {
            get
            {
                var found = _identifiers.FirstOrDefault(i => i.StartsWith(type + ":", StringComparison.OrdinalIgnoreCase));
                return found?.Substring(type.Length + 1);
            }
        }

        public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>)_identifiers).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
#endif
}
