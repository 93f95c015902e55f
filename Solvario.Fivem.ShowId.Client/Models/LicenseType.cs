/*
 * License kinds, whose names are matched through ToString against the type strings of stored
 * licenses.
 */
namespace Solvario.Fivem.ShowId.Client.Models
{
    public enum LicenseType
    {
        DRIVERS,
        CDL,
        HUNTING,
        BOATING,
        CCW,
    }
}
