// Stand-in for FiveM's CitizenFX.Core StateBag (client and server builds): global, player and entity state.
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core
{
    /// <summary>
    /// Key/value state. Values are stored serialized, so Get gives a copy in dynamic form (numbers, strings, bools,
    /// ExpandoObject, List&lt;object&gt;). Replicated player state goes between that player's client and the server
    /// (and to the other clients); global state goes from the server to every client; entity state stays on its machine.
    /// </summary>
    public sealed class StateBag
    {
        internal StateBag(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public dynamic Get(string key)
        {
            var json = Machine.Current.GetStateJson(Name, key);
            return json == null ? null : Marshal.ToDynamic(Marshal.Parse(json));
        }

        public void Set(string key, object value, bool replicated)
        {
            Machine.Current.SetState(Name, key, value, replicated);
        }

        public dynamic this[string key]
        {
            get => Get(key);
            set => Set(key, (object)value, true);
        }
    }
}
