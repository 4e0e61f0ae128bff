using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Подтверждение оператором печати документа (настройка IsNeedConfirmOperation): OK - печатать, Отмена - отказ.
    /// </summary>
    public partial class ConfirmDocumentForm : Form
    {
        public ConfirmDocumentForm(string title, string document)
        {
            InitializeComponent();
            Text = title;
            documentTextBox.Text = document;
        }
    }
}
