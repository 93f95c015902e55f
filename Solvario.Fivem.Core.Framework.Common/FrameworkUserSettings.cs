/*
 * Carries one user's framework settings: a version string and two on/off switches, for cloud
 * spawning and dark mode.
 */
namespace Solvario.Fivem.Core.Framework.Common
{
    public class FrameworkUserSettings
    {
        public string CurrentFrameworkVersion { get; set; }
        public bool IsCloudSpawningEnabled { get; set; }
        public bool IsDarkModeEnabled { get; set; }
    }
}
