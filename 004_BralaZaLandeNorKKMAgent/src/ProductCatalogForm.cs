/*
 * Loads all catalog products into a binding list that backs an editable grid, gives new rows
 * default values, and writes the list back through the catalog on save. The payment-item-sign
 * column is a combo box whose choices are the fixed list plus any codes already found in the data.
 */
using BralaZa.LandeNor.KKMAgent.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Справочник товаров (ProductCatalog): просмотр, правка и сохранение.
    /// </summary>
    public partial class ProductCatalogForm : Form
    {
        private readonly ProductCatalog catalog = new ProductCatalog();
        /// <summary>
        /// Shared by the grid and saveBtn_Click, so grid edits land in these same objects.
        /// </summary>
        private readonly BindingList<ProductItem> products;

        //Признак предмета расчета (тег 1212)
        private readonly List<PaymentItemSignItem> paymentItemSigns = new List<PaymentItemSignItem>
        {
            new PaymentItemSignItem { Value = 1, Text = "Товар" },
            new PaymentItemSignItem { Value = 2, Text = "Подакцизный товар" },
            new PaymentItemSignItem { Value = 3, Text = "Работа" },
            new PaymentItemSignItem { Value = 4, Text = "Услуга" },
            new PaymentItemSignItem { Value = 10, Text = "Платеж" },
            new PaymentItemSignItem { Value = 30, Text = "Подакцизный товар без КМ" },
            new PaymentItemSignItem { Value = 31, Text = "Подакцизный товар с КМ" },
            new PaymentItemSignItem { Value = 32, Text = "Товар без КМ" },
            new PaymentItemSignItem { Value = 33, Text = "Товар с КМ" },
        };

        public ProductCatalogForm()
        {
            InitializeComponent();
            products = new BindingList<ProductItem>(catalog.GetAll());
            // Serves both addBtn and the grid. A new row starts with an empty GTIN, so it is
            // dropped on save unless a GTIN is entered.
            products.AddingNew += (s, e) => e.NewObject = new ProductItem { Gtin = String.Empty, Name = String.Empty, Unit = "шт" };

            // Adds codes that are in the data but not in the fixed list, labelled by their number
            // (a product with sign 7 gets Value 7, Text "7"). Without this, the combo cell cannot
            // show that value and the grid raises DataError.
            foreach (int sign in products.Select(x => x.PaymentItemSign).Distinct())
            {
                if (!paymentItemSigns.Any(x => x.Value == sign))
                    paymentItemSigns.Add(new PaymentItemSignItem { Value = sign, Text = sign.ToString() });
            }
            // The combo source is set before the grid is bound at 228, so rows find their choices.
            colPaymentItemSign.DataSource = paymentItemSigns;
            colPaymentItemSign.ValueMember = "Value";
            colPaymentItemSign.DisplayMember = "Text";

            productsGrid.DataSource = products;
        }

        private void addBtn_Click(object sender, EventArgs e)
        {
            products.AddNew();
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            // Commits the cell still being edited, so the value is in the list before filtering.
            productsGrid.EndEdit();
            // Rows whose GTIN is null, empty or whitespace are not passed to SaveAll.
            catalog.SaveAll(products.Where(x => !String.IsNullOrWhiteSpace(x.Gtin)).ToList());
            DialogResult = DialogResult.OK;
        }
    }
}
