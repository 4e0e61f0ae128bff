/*
 * Cash-removal dialog built on CashOperationForm. CreateDocument packs the base form's Sum and
 * CashierPwd into a Remove document.
 */
using BralaZa.LandeNor.Hardware.Common;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Изъятие наличных из меню агента.
    /// </summary>
    public class RemoveCashForm : CashOperationForm
    {
        /// <summary>
        /// Stays null until CreateDocument runs.
        /// </summary>
        public Remove Remove { get; private set; }

        public RemoveCashForm(IniFile iniFile) : base(iniFile)
        {
            Text = "Изъятие";
        }

        protected override void CreateDocument()
        {
            Remove = new Remove { Sum = Sum, CashierPwd = CashierPwd };
        }
    }
}
