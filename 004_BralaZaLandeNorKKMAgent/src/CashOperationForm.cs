/*
 * Base dialog for cash operations. The user enters an amount, OK calls the overridable
 * CreateDocument and then closes the dialog with OK, and Cancel closes it without building
 * anything.
 */
using System;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Общая форма внесения и изъятия: сумма; документ печатается под текущим кассиром.
    /// </summary>
    public partial class CashOperationForm : Form
    {
        protected readonly IniFile IniFile;

        public CashOperationForm(IniFile iniFile)
        {
            InitializeComponent();
            IniFile = iniFile;
        }

        protected decimal Sum
        {
            get { return sumNumericUpDown.Value; }
        }

        protected string CashierPwd
        {
            // Read from the ini file on every access; a missing key gives an empty string.
            get { return IniFile.ReadINI("Default", "CashierPwd"); }
        }

        protected virtual void CreateDocument()
        {
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            // A zero amount keeps the dialog open with a warning.
            if (Sum <= 0)
            {
                MessageBox.Show("Укажите сумму!", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            CreateDocument();
            DialogResult = DialogResult.OK;
        }
    }
}
