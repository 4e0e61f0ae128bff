/*
 * Edits the agent's settings. The constructor fills every Tag-marked control, at any depth of the
 * form, from the [Default] section of the ini file. It binds the cashier grid to a copy of
 * ServerForm's shared cashier list. OK checks the server port, writes each tagged control back and
 * replaces the shared list with the rows that have a login, then saves it.
 */
using BralaZa.LandeNor.KKMAgent.Data;
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Настройки агента: ключи секции [Default] ini файла (имя ключа в Tag элемента) и список кассиров AMAN (users.txt).
    /// </summary>
    public partial class Settings : Form
    {
        private readonly IniFile iniFile;
        private readonly BindingList<CashierData> cashiers;

        public Settings(IniFile iniFile)
        {
            InitializeComponent();
            this.iniFile = iniFile;

            kkmTypeComboBox.Items.AddRange(new object[] { "АТОЛ", "Азимут", "ШТРИХ-М", "АТОЛ 10", "AMAN" });
            kkmPortComboBox.Items.AddRange(SerialPort.GetPortNames());
            string port = iniFile.ReadINI("Default", "KKMPort");
            // The saved port is added even when it is not attached now, so that selecting it below
            // finds a matching item.
            if (!String.IsNullOrEmpty(port) && !kkmPortComboBox.Items.Contains(port))
                kkmPortComboBox.Items.Add(port);

            foreach (Control control in KeyControls(this))
            {
                string value = iniFile.ReadINI("Default", (string)control.Tag);
                if (control is CheckBox checkBox)
                    checkBox.Checked = Boolean.TryParse(value, out bool isChecked) && isChecked;
                else if (control is ComboBox comboBox)
                    comboBox.SelectedItem = value;
                else
                    control.Text = value;
            }

            // The grid edits a copy, so closing without OK leaves ServerForm.Cashiers unchanged.
            if (ServerForm.Cashiers.Count == 0)
                ServerForm.LoadCashiersFromFile();
            cashiers = new BindingList<CashierData>(ServerForm.Cashiers.ToList());
            cashiersGrid.DataSource = cashiers;
        }

        //Элементы, которые хранят значения ключей ini файла
        private static System.Collections.Generic.IEnumerable<Control> KeyControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control.Tag is string)
                    yield return control;
                // The search goes into every control, tagged or not, so tagged fields inside
                // panels are found; a tagged container is yielded and also searched.
                foreach (Control child in KeyControls(control))
                    yield return child;
            }
        }

        private void addCashierBtn_Click(object sender, EventArgs e)
        {
            cashiers.AddNew();
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            // Nothing is written until the server port parses as an int; no other field is
            // checked.
            if (!int.TryParse(serverPortTextBox.Text, out _))
            {
                MessageBox.Show("Порт сервера должен быть числом!", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            foreach (Control control in KeyControls(this))
            {
                string value = control is CheckBox checkBox ? checkBox.Checked.ToString() : control.Text;
                iniFile.Write("Default", (string)control.Tag, value);
            }

            ServerForm.Cashiers.Clear();
            // Rows with an empty login, such as blank rows added by the button, are dropped.
            ServerForm.Cashiers.AddRange(cashiers.Where(x => !String.IsNullOrEmpty(x.Login)));
            ServerForm.SaveCashiersToFile();

            DialogResult = DialogResult.OK;
        }
    }
}
