/*
 * Lists stored offline sales in one grid and shows the items of the current sale in a second grid.
 * The export button marks each selected sale through the repository and then reloads the list.
 */
using BralaZa.LandeNor.KKMAgent.Data;
using System;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Автономные продажи: список, позиции выбранной продажи и отметка о выгрузке в CRM.
    /// </summary>
    public partial class OfflineSalesForm : Form
    {
        private readonly OfflineSaleRepository repository = new OfflineSaleRepository();

        public OfflineSalesForm()
        {
            InitializeComponent();
            LoadSales();
        }

        private void LoadSales()
        {
            salesGrid.DataSource = repository.GetList();
        }

        private void salesGrid_SelectionChanged(object sender, EventArgs e)
        {
            var sale = salesGrid.CurrentRow?.DataBoundItem as OfflineSaleListItem;
            // The items grid is cleared when no row is current, when the row is not an
            // OfflineSaleListItem, or when GetById returns null.
            itemsGrid.DataSource = sale == null ? null : repository.GetById(sale.Id)?.Items;
        }

        private void markExportedBtn_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in salesGrid.SelectedRows)
            {
                repository.MarkAsExported(((OfflineSaleListItem)row.DataBoundItem).Id);
            }
            // The list is reloaded once, after the loop, because rebinding inside it would replace
            // the rows being enumerated.
            LoadSales();
        }
    }
}
