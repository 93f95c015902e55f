// Stand-in for the link between FiveM's native host and CitizenFX.Core (client and server builds): strings only.
using System;
using CitizenFX.Core.StandIn;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core
{
    /// <summary>
    /// The entry point the host finds by reflection in each machine's own copy of this assembly.
    /// Everything crossing it is a string: JSON messages with an "op", and printed lines.
    /// </summary>
    public static class HostBridge
    {
        /// <summary>Creates this machine's runtime. print receives output lines; send receives messages for the host.</summary>
        public static void Start(string configJson, Action<string> print, Action<string> send)
        {
            new Machine(JObject.Parse(configJson), print, send);
        }

        /// <summary>Delivers one message from the host (load a resource, an event, a command, input...).</summary>
        public static void Receive(string messageJson)
        {
            var machine = Machine.Current;
            try
            {
                machine.Receive((JObject)Marshal.Parse(messageJson));
                machine.Drain();
            }
            catch (Exception e)
            {
                machine.Error(null, "host message", e);
            }
        }

        /// <summary>Runs one frame: timers, posted continuations, ticks, then what the player sees.</summary>
        public static void Frame()
        {
            var machine = Machine.Current;
            try
            {
                machine.Frame();
            }
            catch (Exception e)
            {
                machine.Error(null, "frame", e);
            }
        }
    }
}
