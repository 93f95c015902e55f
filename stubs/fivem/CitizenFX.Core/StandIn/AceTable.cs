// Stand-in for FXServer's ACE permission system (client and server builds): add_ace / add_principal from server.cfg.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core.StandIn
{
    internal sealed class AceTable
    {
        private readonly List<(string Principal, string Object, bool Allow)> _aces = new List<(string, string, bool)>();
        private readonly List<(string Child, string Parent)> _principals = new List<(string, string)>();

        public AceTable(JArray aces, JArray principals)
        {
            foreach (var ace in aces ?? new JArray())
            {
                _aces.Add(((string)ace["principal"], (string)ace["object"], (bool)ace["allow"]));
            }

            foreach (var principal in principals ?? new JArray())
            {
                _principals.Add(((string)principal["child"], (string)principal["parent"]));
            }
        }

        /// <summary>The principals of a player: player.id, identifier.type:value for each identifier, builtin.everyone, and their parents.</summary>
        public HashSet<string> Expand(int serverId, IEnumerable<string> identifiers)
        {
            var result = new HashSet<string> { "builtin.everyone", $"player.{serverId}" };
            foreach (var identifier in identifiers)
            {
                result.Add("identifier." + identifier);
            }

            var pending = new Queue<string>(result);
            while (pending.Count > 0)
            {
                var child = pending.Dequeue();
                foreach (var link in _principals.Where(p => p.Child == child))
                {
                    if (result.Add(link.Parent))
                    {
                        pending.Enqueue(link.Parent);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Whether the principals may use the object: the most specific matching ace (the object or a dotted prefix) decides,
        /// deny winning at the same level; command.* objects are allowed unless denied.
        /// </summary>
        public bool IsAllowed(HashSet<string> principals, string aceObject)
        {
            var parts = aceObject.Split('.');
            for (var length = parts.Length; length > 0; length--)
            {
                var prefix = string.Join(".", parts.Take(length));
                var matching = _aces.Where(a => principals.Contains(a.Principal) &&
                    (string.Equals(a.Object, prefix, System.StringComparison.OrdinalIgnoreCase))).ToList();
                if (matching.Count > 0)
                {
                    return matching.All(a => a.Allow);
                }
            }

            return aceObject.StartsWith("command.") || aceObject == "command";
        }
    }
}
