/*
 * A playable character of a user, with department, identity, date of birth and cash. Its license
 * and vehicle lists start empty rather than null, so callers can add to or enumerate them at once.
 */
using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Core.Models
{
    public class Character
    {
        public int CharacterId { get; set; }
        public int UserId { get; set; }
        public int DepartmentId { get; set; }
        public Department Department { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        public double CashOnHand { get; set; }
        public List<CharacterLicense> Licenses { get; set; } = new List<CharacterLicense>();
        public List<Vehicle> Vehicles { get; set; } = new List<Vehicle>();
    }
}
