/*
 * Carries the framework user settings parsed from JSON and passed to the DMV page on every open.
 */
namespace Core.Vehicles.Client
{
    public class FrameworkUserSettings
    {
        public string CurrentFrameworkVersion { get; set; }
        public bool IsCloudSpawningEnabled { get; set; }
        public bool IsDarkModeEnabled { get; set; }
    }
}
