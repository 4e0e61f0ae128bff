/*
 * Cash insertion dialog. Insert is filled from the entered sum and the ini cashier password only
 * when OK is pressed with a positive sum, and stays null otherwise.
 */
using BralaZa.LandeNor.Hardware.Common;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Внесение наличных из меню агента.
    /// </summary>
    public class InsertCashForm : CashOperationForm
    {
        public Insert Insert { get; private set; }

        public InsertCashForm(IniFile iniFile) : base(iniFile)
        {
            Text = "Внесение";
        }

        protected override void CreateDocument()
        {
            Insert = new Insert { Sum = Sum, CashierPwd = CashierPwd };
        }
    }
}
