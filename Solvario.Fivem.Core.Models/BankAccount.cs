/*
 * A bank account tied to a character by CharacterId, with its balance held as a double.
 */
namespace Solvario.Fivem.Core.Models
{
    public class BankAccount
    {
        public int BankAccountId { get; set; }
        public int CharacterId { get; set; }
        public string AccountName { get; set; }
        public string FinancialInstitution { get; set; }
        public double Balance { get; set; }
    }
}
