using System;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Общая форма внесения и изъятия: сумма и кассир (по умолчанию кассир из настроек).
    /// </summary>
    public partial class CashOperationForm : Form
    {
        protected readonly IniFile IniFile;

        public CashOperationForm(IniFile iniFile)
        {
            InitializeComponent();
            IniFile = iniFile;
            cashierTextBox.Text = iniFile.ReadINI("Default", "CashierName");
        }

        protected decimal Sum
        {
            get { return sumNumericUpDown.Value; }
        }

        protected string CashierName
        {
            get { return cashierTextBox.Text; }
        }

        protected string CashierPwd
        {
            get { return IniFile.ReadINI("Default", "CashierPwd"); }
        }

        protected virtual void CreateDocument()
        {
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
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
