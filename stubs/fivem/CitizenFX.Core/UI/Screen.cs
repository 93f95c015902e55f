// Stand-in for FiveM's CitizenFX.Core.UI Screen (client build): notifications and help text, printed as the player sees them.
#if CLIENT
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core.UI
{
    public static class Screen
    {
        /// <summary>Prints "[id] notify text" (line breaks shown as \n).</summary>
        public static void ShowNotification(string message, bool blinking = false)
        {
            Machine.Current.Print("notify " + Machine.OneLine(message));
        }

        /// <summary>Shows help text this frame; "[id] help text" is printed when it changes, "[id] help -" when it stops.</summary>
        public static void DisplayHelpTextThisFrame(string helpText)
        {
            Machine.Current.ShowHelp(helpText);
        }
    }
}
#endif
