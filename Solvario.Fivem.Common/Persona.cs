/*
 * Picks random first names by sex and random last names from fixed lists of ten, using one shared
 * Random.
 */
using System;

namespace Solvario.Fivem.Common
{
    /// <summary>
    /// Random names for fake identities.
    /// </summary>
    public static class Persona
    {
        /// <summary>
        /// A single shared instance, so calls in quick succession draw from one sequence instead of
        /// each creating a new generator.
        /// </summary>
        private static readonly Random _random = new Random();

        private static readonly string[] MaleFirstNames =
            { "James", "Michael", "Robert", "David", "Daniel", "Thomas", "Marcus", "Kevin", "Tyler", "Jason" };

        private static readonly string[] FemaleFirstNames =
            { "Mary", "Jennifer", "Linda", "Sarah", "Jessica", "Emily", "Ashley", "Megan", "Laura", "Nicole" };

        private static readonly string[] LastNames =
            { "Smith", "Johnson", "Williams", "Brown", "Miller", "Davis", "Garcia", "Wilson", "Moore", "Taylor" };

        public static string GetFirstName(bool isMale)
        {
            var names = isMale ? MaleFirstNames : FemaleFirstNames;
            // Next(names.Length) yields 0 to 9 here, so every name in the chosen list can be
            // picked and the index never passes the end.
            return names[_random.Next(names.Length)];
        }

        public static string GetLastName()
        {
            return LastNames[_random.Next(LastNames.Length)];
        }
    }
}
