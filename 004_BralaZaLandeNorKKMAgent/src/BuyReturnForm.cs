/*
 * Runs a return dialog: the user picks a catalog product from the list, by typed GTIN or by scan,
 * sets quantity and price, and on confirm the form fills a BuyReturn object, sets DialogResult.OK
 * and closes. Scans come either from a serial-port scanner, whose events are marshalled onto the
 * UI thread, or, when no port is configured or opening it throws, from keystrokes buffered in HID
 * mode. Both scan paths end in HandleScannedData, which sends long codes to the marking field and
 * short ones to the GTIN lookup. Any change to quantity or price recomputes the total through
 * UpdateTotal, and closing the form unhooks and disposes the scanner.
 */
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.Scanners;
using BralaZa.LandeNor.KKMAgent.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    public partial class BuyReturnForm : Form
    {
        /// <summary>
        /// Collects HID keystrokes until Enter; it is cleared on Enter and whenever more than 100
        /// ms pass between keys.
        /// </summary>
        private readonly StringBuilder _hidBuffer = new StringBuilder();
        /// <summary>
        /// Created in confirmBtn_Click if the caller did not set it; it is fully filled only when
        /// the dialog ends with DialogResult.OK.
        /// </summary>
        public BuyReturn BuyReturn;
        decimal total;
        IniFile IniFile;

        ProductCatalog _catalog;
        List<ProductItem> _products;
        ProductItem _selectedProduct;
        ScannerManagerBase _scanner;
        bool _hidMode;
        DateTime _lastKeyTime;

        public BuyReturnForm(IniFile iniFile)
        {
            InitializeComponent();
            this.IniFile = iniFile;

            _catalog = new ProductCatalog();
            _products = _catalog.GetAll();
            productComboBox.DataSource = _products;
            productComboBox.DisplayMember = "Name";
            productComboBox.ValueMember = "Gtin";

            findByGtinBtn.Click += (s, e) => FindProductByGtin();
            productComboBox.SelectedIndexChanged += ProductComboBox_SelectedIndexChanged;
            qtyNumericUpDown.ValueChanged += qtyNumericUpDown_ValueChanged;
            priceTextBox.TextChanged += priceTextBox_TextChanged;
            confirmBtn.Click += confirmBtn_Click;
            FormClosing += BuyReturnForm_FormClosing;

            // Binding the DataSource may already have selected the first item before the handlers
            // were attached; resetting to -1 now fires the handler, which runs
            // ClearSelectedProduct and disables the marking field.
            productComboBox.SelectedIndex = -1;
        }

        private void BuyReturnForm_Load(object sender, EventArgs e)
        {
            // Shows zero in currency format until a price is entered.
            totalTextBox.Text = $"{0:C}";
            InitScanner();
        }

        private void ClearSelectedProduct()
        {
            _selectedProduct = null;
            unitTextBox.Clear();
            priceTextBox.Clear();
            markingCodeTextBox.Clear();
            markingCodeTextBox.Enabled = false;
            UpdateTotal();
        }

        private void ProductComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _selectedProduct = productComboBox.SelectedItem as ProductItem;

            if (_selectedProduct == null)
            {
                ClearSelectedProduct();
                return;
            }

            unitTextBox.Text = _selectedProduct.Unit;
            priceTextBox.Text = _selectedProduct.DefaultPrice.ToString("0.00");

            // A marked product enables the marking field and locks quantity at 1; any other
            // product clears and disables that field and unlocks quantity.
            markingCodeTextBox.Enabled = _selectedProduct.IsMarked;
            if (!_selectedProduct.IsMarked)
            {
                markingCodeTextBox.Clear();
            }

            if (_selectedProduct.IsMarked)
            {
                qtyNumericUpDown.Value = 1;
                qtyNumericUpDown.Enabled = false;
            }
            else
            {
                qtyNumericUpDown.Enabled = true;
            }
            UpdateTotal();
        }

        private void FindProductByGtin()
        {
            string gtin = gtinTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(gtin))
            {
                return;
            }

            // Exact string match on the trimmed input; if GTINs repeat, the first item in the list
            // wins.
            var match = _products.FirstOrDefault(x => x.Gtin == gtin);
            if (match == null)
            {
                MessageBox.Show("Товар не найден.");
                return;
            }

            // Setting SelectedItem fires SelectedIndexChanged, which fills unit, price and total.
            productComboBox.SelectedItem = match;
            gtinTextBox.Clear();
        }

        private void confirmBtn_Click(object sender, EventArgs e)
        {
            if (BuyReturn == null)
                BuyReturn = new BuyReturn();
            // This blocks only a marked product that has no code; with no product selected, the
            // return goes ahead.
            if (_selectedProduct != null && _selectedProduct.IsMarked && string.IsNullOrWhiteSpace(markingCodeTextBox.Text))
            {
                MessageBox.Show("Введите код маркировки.");
                return;
            }

            decimal price = 0m;
            // If parsing fails, TryParse sets price to 0.
            decimal.TryParse(priceTextBox.Text, out price);

            // Used when there is no ini file, or its key is missing or unparsable.
            int taxNumber = 13;
            // A failed TryParse sets taxNumber to 0, so it is set back to the default here.
            if (this.IniFile != null && !int.TryParse(this.IniFile.ReadINI("Default", "TaxNumber"), out taxNumber))
            {
                taxNumber = 13;
            }
            BuyReturn.TaxNumber = taxNumber;

            // ProductName gets the product name when a product is selected, and the typed reason
            // only when none is.
            string reason = "";
            if (_selectedProduct != null)
            {
                reason = _selectedProduct.Name;
            }
            else
            {
                reason = reasonTextBox.Text.Trim();
            }

            BuyReturn.ProductName = reason;
            BuyReturn.Price = price;
            BuyReturn.Qty = (double)qtyNumericUpDown.Value;
            BuyReturn.MarkingCode = markingCodeTextBox.Text.Trim();
            BuyReturn.ClientName = clientNameTextBox.Text.Trim();
            BuyReturn.IsNeedToPrint = true;

            // 0 means cash and 1 means card.
            BuyReturn.PayType = cashRadioButton.Checked ? 0 : 1;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void UpdateTotal()
        {
            // An empty or unparsable price zeroes the total and blanks the display; e.g. qty 3 and
            // a price that parses to 12.5 give 37.5, shown in the current culture's currency
            // format.
            if (!decimal.TryParse(priceTextBox.Text, out decimal price))
            {
                total = 0;
                totalTextBox.Text = "";
                return;
            }

            total = qtyNumericUpDown.Value * price;
            totalTextBox.Text = $"{total:C}";
        }

        private void qtyNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdateTotal();
        }

        private void priceTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateTotal();
        }
        private void InitScanner()
        {
            // With no ini file, neither a serial scanner nor HID mode is set up, so scans are not
            // handled.
            if (this.IniFile == null) { return; }

            var scannerPort = this.IniFile.ReadINI("Default", "ScannerPort");
            if (!string.IsNullOrEmpty(scannerPort))
            {
                try
                {
                    _scanner = new ScannerManagerBase(scannerPort);
                    _scanner.DataRecived += Scanner_DataRecived;
                    _hidMode = false;
                }
                catch
                {
                    // If opening the port throws, keyboard HID mode is used instead.
                    EnableHidMode();
                }
            }
            else
            {
                EnableHidMode();
            }
        }

        /// <summary>
        /// Сканирую в HID режиме, чтобы работал сканер без COM порта.
        /// EN: I use HID mode so the scanner works without a COM port.
        /// </summary>
        private void EnableHidMode()
        {
            _hidMode = true;
            // KeyPreview gives the form each keystroke before the focused control, so a scan is
            // caught in any field; Handled is not set, so the characters also reach that control.
            KeyPreview = true;
            KeyPress += BuyReturnForm_KeyPress;
        }

        private void Scanner_DataRecived(object sender, DataRecivedEventArgs e)
        {
            // The form may already be closed when the event arrives; BeginInvoke needs a live
            // handle and runs the handling on the UI thread.
            if (!this.IsHandleCreated || this.IsDisposed) return;

            this.BeginInvoke(new Action(() =>
            {
                HandleScannedData(e.Data);
            }));
        }

        private void BuyReturnForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!_hidMode) return;

            if (e.KeyChar == (char)Keys.Enter)
            {
                string barcode = _hidBuffer.ToString();
                _hidBuffer.Clear();
                if (!string.IsNullOrWhiteSpace(barcode))
                {
                    HandleScannedData(barcode);
                }
                return;
            }

            DateTime now = DateTime.Now;
            // A gap over 100 ms starts a new buffer: keys at 0, 20 and 40 ms build one code, while
            // a key 300 ms later starts fresh.
            if ((now - _lastKeyTime).TotalMilliseconds > 100)
            {
                _hidBuffer.Clear();
            }
            _lastKeyTime = now;

            if (!char.IsControl(e.KeyChar))
            {
                _hidBuffer.Append(e.KeyChar);
            }
        }

        private void HandleScannedData(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return;

            barcode = barcode.Trim();

            // Codes longer than 20 characters go to the marking field; shorter ones, such as a
            // 13-digit code, go to the GTIN lookup.
            if (barcode.Length > 20)
            {
                markingCodeTextBox.Text = barcode;
                return;
            }

            gtinTextBox.Text = barcode;
            FindProductByGtin();
        }

        private void BuyReturnForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_scanner != null)
            {
                _scanner.DataRecived -= Scanner_DataRecived;
                _scanner.Dispose();
                _scanner = null;
            }

            // The KeyPress handler is attached only in HID mode.
            if (_hidMode)
            {
                KeyPress -= BuyReturnForm_KeyPress;
            }
        }
    }
}
