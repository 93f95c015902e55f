using CitizenFX.Core;
using CitizenFX.Core.Native;

namespace Solvario.Fivem.Common.Client
{
    public static class Controls
    {
        /// <summary>
        /// Keys by the GTA V control they have in the default keyboard layout.
        /// </summary>
        public enum Keys
        {
            E = 38,
            T = 245,
            Y = 246,
            N = 249
        }

        public static bool IsKeyJustPressed(Keys key)
        {
            return API.IsControlJustPressed(0, (int)key);
        }

        public static bool IsControlJustPressed(Control control)
        {
            return Game.IsControlJustPressed(0, control);
        }
    }
}
