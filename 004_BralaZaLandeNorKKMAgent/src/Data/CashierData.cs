/*
 * Holds a cashier's full name, login and two password strings, with no behavior.
 */
namespace BralaZa.LandeNor.KKMAgent.Data
{
    public class CashierData
    {
        public string FullName { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string PasswordInFitness { get; set; }
    }
}
