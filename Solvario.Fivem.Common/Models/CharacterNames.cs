namespace Solvario.Fivem.Common.Models
{
    public class CharacterNames
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int DeptType { get; set; }

        public string FullName => $"{FirstName} {LastName}";

        /// <summary>
        /// Department types 1 to 3 are the first responders.
        /// </summary>
        public bool IsFirstResponder => DeptType >= 1 && DeptType <= 3;
    }
}
