// Stand-in for FiveM's CitizenFX.Core Debug, Game, World and Audio (client and server builds): only the members this project calls.
using System.Drawing;
using System.Threading.Tasks;
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core
{
    public static class Debug
    {
        /// <summary>Prints "[side] resource: text", every line of a multi-line text prefixed.</summary>
        public static void WriteLine(string message)
        {
            Machine.Current.Log(Machine.Current.CurrentResource, message);
        }

        public static void WriteLine(object message) => WriteLine(message?.ToString() ?? "");

        public static void WriteLine(string format, params object[] args) => WriteLine(string.Format(format, args));
    }

#if CLIENT
    public static class Game
    {
        /// <summary>Milliseconds since this machine started.</summary>
        public static int GameTime => Machine.Current.GameTime;

        public static Player Player => new Player(Machine.Current.Local.Index);

        public static Ped PlayerPed => new Ped(Machine.Current.Local.PedHandle);

        public static bool IsControlJustPressed(int index, Control control) => Machine.Current.IsJustPressed((int)control);

        public static bool IsDisabledControlJustPressed(int index, Control control) => Machine.Current.IsJustPressed((int)control);
    }

    public static class World
    {
        /// <summary>Adds a map blip at the position (printed after the frame, with its properties).</summary>
        public static Blip CreateBlip(Vector3 position)
        {
            var machine = Machine.Current;
            var handle = machine.NewHandle();
            machine.Blips[handle] = new BlipData { Handle = handle, Position = position };
            return new Blip(handle);
        }

        /// <summary>Loads the model (one frame) and creates the prop at the position.</summary>
        public static async Task<Prop> CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            await BaseScript.Delay(0);
            var machine = Machine.Current;
            var data = new EntityData
            {
                Handle = machine.NewHandle(),
                Kind = "prop",
                ModelName = model.Name,
                ModelHash = unchecked((uint)model.Hash),
                Position = position
            };
            machine.Entities[data.Handle] = data;
            machine.Print($"prop add {data.Handle} {model}");
            return new Prop(data.Handle);
        }

        /// <summary>Draws a marker this frame (those within 50 units of the player are printed when the set changes).</summary>
        public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, Color color,
            bool bobUpAndDown = false, bool faceCamera = false, bool rotateY = false, string textueDict = null,
            string textureName = null, bool drawOnEnt = false)
        {
            Machine.Current.DrawMarker(type, pos);
        }
    }

    public static class Audio
    {
        private static int _nextSoundId;

        /// <summary>Plays a frontend sound (printed as the player hears it).</summary>
        public static int PlaySoundFrontend(string soundFile, string soundSet = null)
        {
            Machine.Current.Print($"sound {soundFile} {soundSet ?? "-"}");
            return ++_nextSoundId;
        }
    }
#endif
}
