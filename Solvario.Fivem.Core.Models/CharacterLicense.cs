/*
 * A license held by a character, with an issue date and optional expiry, revocation and suspension
 * dates, each null when not set.
 */
using System;

namespace Solvario.Fivem.Core.Models
{
    public class CharacterLicense
    {
        public int LicenseId { get; set; }
        public int CharacterId { get; set; }
        public string LicenseType { get; set; }
        public string DisplayId { get; set; }
        public DateTime IssuedAt { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public DateTime? RevokedDate { get; set; }
        public DateTime? SuspendedUntilDate { get; set; }
    }
}
