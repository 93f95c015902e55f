/*
 * Per-type Class and Endorsements values, which default to C and M1.
 */
namespace Solvario.Fivem.ShowId.Client.Models
{
    public class LicenseExtras
    {
        public string Class { get; set; } = "C";
        public string Endorsements { get; set; } = "M1";
    }
}
