/*
 * License data built from a character, one of its stored licenses and the per-type extras. It is
 * serialized for another client and parsed back through the empty constructor.
 */
using Solvario.Fivem.Core.Models;
using System;

namespace Solvario.Fivem.ShowId.Client.Models
{
    public class License
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime Dob { get; set; }
        public string Gender { get; set; }
        public DateTime Issued { get; set; }
        public DateTime? Expires { get; set; }
        public string LicenseId { get; set; }
        public string DisplayId { get; set; }
        public LicenseType LicenseType { get; set; }
        /// <summary>
        /// The constructor overwrites the Class and Endorsements defaults from LicenseExtras. It
        /// never sets Address or Restrictions, so they keep these values.
        /// </summary>
        public string Class { get; set; } = "C";
        public string Endorsements { get; set; } = "M1";
        public string Address { get; set; } = "999 Jode Lane Los Santos, SA 99999";
        public string Restrictions { get; set; } = "None";

        public License(LicenseType type, Character ch, CharacterLicense license, LicenseExtras licenseExtras)
        {
            FirstName = ch.FirstName;
            LastName = ch.LastName;
            Dob = ch.DateOfBirth;
            Gender = ch.Gender;
            Issued = license.IssuedAt;
            Expires = license.ExpiresAt;
            // "A" followed by the character id padded to eight digits, so 42 gives A00000042.
            LicenseId = $"A{ch.CharacterId:D8}";
            DisplayId = license.DisplayId;
            LicenseType = type;
            Class = licenseExtras.Class;
            Endorsements = licenseExtras.Endorsements;
        }
        
        public License()
        {
        } 
    }
}
