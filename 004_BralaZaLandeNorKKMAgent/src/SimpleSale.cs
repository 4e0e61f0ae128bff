/*
 * Runs a sale form: the cashier picks catalog products from a list, by GTIN search or by barcode
 * scan, and builds receipt rows that end up in a FiscalCheck. Scans come either from a port
 * scanner, marshalled to the UI thread, or as fast keystrokes gathered in keyboard (HID) mode, and
 * HandleScannedData sends short codes to GTIN lookup and long ones to the marking-code box. A
 * marked product is kept only after its normalized code and price pass a check by a local agent
 * endpoint. The cash and card boxes are kept summing to the receipt total, and confirming stores
 * the check in Check and closes the form with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using BralaZa.LandeNor.Hardware.Common;
using BralaZa.LandeNor.Hardware.Scanners;
using BralaZa.LandeNor.KKMAgent.Data;
using BralaZa.LandeNor.Piot;
using Newtonsoft.Json;

namespace BralaZa.LandeNor.KKMAgent
{
    public partial class SimpleSale : Form
    {
        private ProductCatalog _catalog;
        /// <summary>
        /// Catalog list loaded once in the constructor; it is both the combo box data source and
        /// the list that GTIN lookup searches.
        /// </summary>
        private List<ProductItem> _products;
        /// <summary>
        /// Product currently chosen in the combo box, or null; every add path returns early when it
        /// is null.
        /// </summary>
        private ProductItem _selectedProduct;
        /// <summary>
        /// Receipt rows in the order they were added. Grid row i always shows _currentRows[i], and
        /// removal relies on that to delete the same index from both.
        /// </summary>
        private List<CheckRow> _currentRows = new List<CheckRow>();
        /// <summary>
        /// Normalized marking codes already on this receipt, used to refuse a second add of the
        /// same code; removing a row frees its code again.
        /// </summary>
        private HashSet<string> _currentReceiptCodes = new HashSet<string>();
        private ScannerManagerBase _scanner;
        /// <summary>
        /// May be null; the scanner setup and the tax number fall back when it is, while the
        /// marking check catches the resulting exception.
        /// </summary>
        private IniFile _iniFile;

        /// <summary>
        /// True once keystrokes are read as scanner input instead of a port scanner; FormClosing
        /// uses it to know whether to detach the KeyPress handler.
        /// </summary>
        private bool _hidMode;
        /// <summary>
        /// Characters of the keyboard-mode scan in progress, flushed on carriage return or dropped
        /// after a pause.
        /// </summary>
        private StringBuilder _hidBuffer = new StringBuilder();
        private DateTime _lastKeyTime;

        /// <summary>
        /// Filled only by ConfirmBtn_Click, just before the form closes with DialogResult.OK.
        /// </summary>
        public FiscalCheck Check;

        public SimpleSale(IniFile iniFile)
        {
            InitializeComponent();
            _iniFile = iniFile;
            _catalog = new ProductCatalog();

            _products = _catalog.GetAll();
            productComboBox.DataSource = _products;
            productComboBox.DisplayMember = "Name";
            productComboBox.ValueMember = "Gtin";

            // The handler is attached before the selection is cleared, so the reset to -1 also
            // goes through FillSelectedProduct and leaves the item fields consistent.
            productComboBox.SelectedIndexChanged += ProductComboBox_SelectedIndexChanged;
            productComboBox.SelectedIndex = -1;

            cashPaymentTextBox.TextChanged += CashPaymentTextBox_TextChanged;
            cardPaymentTextBox.TextChanged += CardPaymentTextBox_TextChanged;

            // Quantity and price edits both recompute the per-line sum shown in
            // singleTotalTextBox.
            qtyNumericUpDown.ValueChanged += UpdateSingleTotal;
            priceTextBox.TextChanged += UpdateSingleTotal;

            ClearSelectedProduct();
        }

        private void SimpleSale_Load(object sender, EventArgs e)
        {
            InitScanner();
        }

        private void InitScanner()
        {
            if (_iniFile == null)
                return;

            // A non-empty ScannerPort selects a port scanner; an empty value, or a constructor
            // that throws, leads to keyboard mode instead. With no ini file at all neither mode is
            // set up.
            string port = _iniFile.ReadINI("Default", "ScannerPort");
            if (!string.IsNullOrEmpty(port))
            {
                try
                {
                    _scanner = new ScannerManagerBase(port);
                    _scanner.DataRecived += Scanner_DataRecived;
                    _hidMode = false;
                    return;
                }
                catch
                {
                    // Если сканер на порту недоступен — переходим на сканер в режиме клавиатуры
                }
            }

            EnableHidMode();
        }

        private void EnableHidMode()
        {
            _hidMode = true;
            // KeyPreview makes the form see every keystroke before the focused control does; the
            // handler does not set Handled, so the characters still reach that control.
            KeyPreview = true;
            KeyPress += SimpleSale_KeyPress;
        }

        private void Scanner_DataRecived(object sender, DataRecivedEventArgs e)
        {
            // BeginInvoke needs a live window handle, so data arriving before the handle exists or
            // after disposal is dropped.
            if (!IsHandleCreated || IsDisposed)
                return;

            // DataReceived приходит из фонового потока порта — обновляем UI только из главного
            BeginInvoke((Action)(() =>
            {
                HandleScannedData(e.Data);
            }));
        }

        private void SimpleSale_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!_hidMode)
                return;

            // A carriage return ends the scan; only a non-blank buffer counts, so a bare Enter
            // does nothing here.
            if (e.KeyChar == '\r')
            {
                string data = _hidBuffer.ToString();
                _hidBuffer.Clear();

                if (!string.IsNullOrWhiteSpace(data))
                    HandleScannedData(data);
                return;
            }

            var now = DateTime.Now;

            // Сканер вводит символы подряд; долгая пауза означает начало нового ввода
            if ((now - _lastKeyTime).TotalMilliseconds > 100)
                _hidBuffer.Clear();

            _lastKeyTime = now;

            // Control characters are skipped but still reset the timer above.
            if (!char.IsControl(e.KeyChar))
                _hidBuffer.Append(e.KeyChar);
        }

        private void HandleScannedData(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode))
                return;

            // The length test below runs on the trimmed text, so surrounding spaces never push a
            // short code past 20.
            barcode = barcode.Trim();

            // КМ маркированного товара обычно заметно длиннее EAN-13 (13 символов)
            if (barcode.Length > 20)
            {
                markingCodeTextBox.Text = barcode;

                // Если товар уже выбран и он маркируется — запускаем добавление позиции
                if (_selectedProduct != null && _selectedProduct.IsMarked)
                {
                    AddPositionBtn_Click(null, null);
                }
            }
            else
            {
                // Считаем, что это GTIN/EAN
                gtinTextBox.Text = barcode;
                FindProductByGtin();
            }
        }

        private void ProductComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillSelectedProduct();
        }

        private void FillSelectedProduct()
        {
            // A null selection (index -1) clears every item field instead of filling them.
            _selectedProduct = productComboBox.SelectedItem as ProductItem;

            if (_selectedProduct == null)
            {
                ClearSelectedProduct();
                return;
            }

            unitTextBox.Text = _selectedProduct.Unit;
            priceTextBox.Text = _selectedProduct.DefaultPrice.ToString("0.00");

            // A marked product locks the price to its catalog value and the quantity to 1, one
            // marking code per unit, and opens the marking-code box.
            markingCodeTextBox.Enabled = _selectedProduct.IsMarked;

            priceTextBox.ReadOnly = _selectedProduct.IsMarked;

            if (_selectedProduct.IsMarked)
            {
                qtyNumericUpDown.Value = 1;
                qtyNumericUpDown.Enabled = false;
            }
            else
            {
                qtyNumericUpDown.Enabled = true;
            }

            // Setting the price text already recomputes the sum, but the quantity may have changed
            // too, so the sum is refreshed once more here.
            UpdateSingleTotal(null, null);
        }

        private void FindByGtinBtn_Click(object sender, EventArgs e)
        {
            FindProductByGtin();
        }

        private void GtinTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                FindProductByGtin();
                e.SuppressKeyPress = true;
            }
        }

        private void FindProductByGtin()
        {
            string gtin = gtinTextBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(gtin))
                return;

            // Exact string match on the trimmed text; the first catalog item with that GTIN wins.
            var product = _products.FirstOrDefault(p => p.Gtin == gtin);

            if (product == null)
            {
                MessageBox.Show("Товар с таким GTIN не найден.");
                return;
            }

            // Selecting the item fires SelectedIndexChanged, which fills unit, price and marking
            // state through FillSelectedProduct.
            productComboBox.SelectedItem = product;
            gtinTextBox.Clear();
        }

        private void AddPositionBtn_Click(object sender, EventArgs e)
        {
            // Also called with null arguments straight from HandleScannedData after a marking-code
            // scan.
            if (_selectedProduct == null)
                return;

            string markingCode = null;
            PiotCheckResponseDto piotResult = null;
            

            // Если товар вообще может быть маркированным — проверяем через ПиОТ
            if (_selectedProduct.IsMarked)
            {
                markingCode = markingCodeTextBox.Text.Trim();

                // Нормализуем КМ, чтобы совпадало с тем, как его продаём во время фискализации
                markingCode = Helper.NormalizeMarkingCode(markingCode);

                // The empty check comes after normalization, so input that normalizes to blank is
                // refused as missing.
                if (string.IsNullOrWhiteSpace(markingCode))
                {
                    MessageBox.Show("Введите код маркировки.");
                    return;
                }

                // The duplicate check runs on the normalized code, the same form that is stored
                // below. Two raw scans that normalize to the same string count as one code.
                if (_currentReceiptCodes.Contains(markingCode))
                {
                    MessageBox.Show("Данный код уже добавлен в чек.");
                    return;
                }

                // For marked products the price box holds the catalog price written as "0.00" and
                // the quantity is fixed at 1, so this is the single unit price sent to the agent.
                var salePriceForCheck = decimal.Parse(priceTextBox.Text) * qtyNumericUpDown.Value;

                // Проверяем через ПиОТ прямо при добавлении позиции
                piotResult = CheckMarkingViaAgent(markingCode, salePriceForCheck);

                if (piotResult.success)
                {
                    // The price is replaced only when the check succeeded, a suggested price came
                    // back and grayZone is false; the new text also refreshes the line sum.
                    if (piotResult.suggestedPrice.HasValue && piotResult.grayZone == false)
                    {
                        priceTextBox.Text = piotResult.suggestedPrice.Value.ToString("0.00");

                        salePriceForCheck = piotResult.suggestedPrice.Value * qtyNumericUpDown.Value;
                        UpdateSingleTotal(null, null);

                        Console.WriteLine(
                            $"Цена автоматически скорректирована по данным ПиОТ: {piotResult.suggestedPrice.Value:0.00}");
                    }
                }

                // Если КМ официально считается неисправным — добавлять его нельзя
                if (!piotResult.success)
                {
                    // A failed check shows the agent's message, plus the minimum price when one
                    // was returned; the code is not recorded, and the selection and item fields
                    // are reset so the cashier starts again from the GTIN box.
                    var msg = piotResult.userMessage;

                    if (piotResult.suggestedPrice.HasValue)
                    {
                        msg += Environment.NewLine + Environment.NewLine +
                               $"Минимально допустимая цена — {piotResult.suggestedPrice.Value:0.00} ₽." +
                               Environment.NewLine +
                               "Измените цену товара и повторите продажу.";
                    }

                    MessageBox.Show(msg);

                    // КМ не добавляем в чек, но цену НЕ трогаем —
                    // пользователь уже видел её, пусть сам решит, что менять.
                    markingCodeTextBox.Clear();
                    UpdateReceiptTotal();
                    productComboBox.SelectedIndex = -1;
                    ClearSelectedProduct();
                    gtinTextBox.Focus();
                    return;
                }

                // Помечаем КМ как использованный в текущем чеке
                _currentReceiptCodes.Add(markingCode);

            }

            // На этот момент цена могла уже измениться, если ПиОТ предложил suggestedPrice
            if (!decimal.TryParse(priceTextBox.Text, out var salePrice))
            {
                MessageBox.Show("Введите цену товара.");
                return;
            }

            // 13 is used when there is no ini file, or its key is missing or not an integer.
            int taxNum = 13;
            // TryParse writes 0 into taxNum when it fails, which is why 13 is assigned again here.
            if(_iniFile != null && !int.TryParse(_iniFile.ReadINI("Default", "TaxNumber"), out taxNum))
                taxNum = 13;
            
            

            var row = new CheckRow
            {
                GoodsName = _selectedProduct.Name,
                CountUnit = _selectedProduct.Unit,
                Qty = (double)qtyNumericUpDown.Value,
                Price = salePrice,
                PriceWithDiscount = salePrice,
                MarkingCode = markingCode,
                Departament = 1,
                TaxNumber = taxNum,
                PaymentItemSign = _selectedProduct.PaymentItemSign
            };

            _currentRows.Add(row);

            // Cells follow the grid's column order: product, quantity, price, line total, marking
            // code.
            receiptGrid.Rows.Add(
                row.GoodsName,
                row.Qty,
                row.PriceWithDiscount.ToString("0.00"),
                (row.PriceWithDiscount * (decimal)row.Qty).ToString("0.00"),
                row.MarkingCode
            );

            markingCodeTextBox.Clear();
            UpdateReceiptTotal();

            // After each add the item fields are cleared and focus returns to the GTIN box, ready
            // for the next scan.
            productComboBox.SelectedIndex = -1;
            ClearSelectedProduct();
            gtinTextBox.Focus();
        }

        private void RemovePositionBtn_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row is ever selected.
            if (receiptGrid.SelectedRows.Count == 0)
                return;

            // The grid index is used on _currentRows too, relying on the two lists being added to
            // and removed from in step.
            int index = receiptGrid.SelectedRows[0].Index;

            var row = _currentRows[index];

            // Freeing the code lets the same marking code be added again later on this receipt.
            if (!string.IsNullOrWhiteSpace(row.MarkingCode))
                _currentReceiptCodes.Remove(row.MarkingCode);

            _currentRows.RemoveAt(index);
            receiptGrid.Rows.RemoveAt(index);

            UpdateReceiptTotal();
        }

        private void ConfirmBtn_Click(object sender, EventArgs e)
        {
            
            if (_currentRows.Count == 0)
            {
                MessageBox.Show("Добавьте хотя бы одну позицию.");
                return;
            }
            
            var clientName = clientNameTextBox.Text.Trim();
            
            // The check holds the same list object as _currentRows. Unparsable payment text
            // becomes 0, and without an ini file the cashier name and password are null.
            Check = new FiscalCheck
            {
                CheckRows = _currentRows,
                CashPayment = ParseDecimalSafe(cashPaymentTextBox.Text),
                CardPayment = ParseDecimalSafe(cardPaymentTextBox.Text),
                ClientName = clientName,
                IsOfflineSale = true,
                IsNeedToPrint = true,
                CashierName = _iniFile?.ReadINI("Default", "CashierName"),
                CashierPwd = _iniFile?.ReadINI("Default", "CashierPwd"),
                CustomerPhone = clientPhoneTextBox.Text.Trim()
            };

            // Check is set before the dialog result, so it is ready when the form returns OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Helpers

        private void ClearSelectedProduct()
        {
            _selectedProduct = null;
            productComboBox.SelectedIndex = -1;
            productComboBox.SelectedItem = null;
            productComboBox.Text = "";

            unitTextBox.Clear();
            // Clearing the price fires its TextChanged handler, which empties the line sum as
            // well.
            priceTextBox.Clear();
            singleTotalTextBox.Clear();
            markingCodeTextBox.Clear();
            markingCodeTextBox.Enabled = false;
            qtyNumericUpDown.Value = 1;
        }

        private void UpdateSingleTotal(object sender, EventArgs e)
        {
            // Example: price 40.00 with quantity 2.5 gives "100.00"; blank or unparsable price
            // text shows an empty sum.
            if (!decimal.TryParse(priceTextBox.Text, out var price))
            {
                singleTotalTextBox.Text = "";
                return;
            }

            var total = price * qtyNumericUpDown.Value;
            singleTotalTextBox.Text = total.ToString("0.00");
        }

        private void UpdateReceiptTotal()
        {
            // The old total is read before being overwritten; it is what tells a cash box still
            // holding the form's own prefill apart from a sum the cashier typed.
            decimal previousTotal = ParseDecimalSafe(totalTextBox.Text);
            decimal total = _currentRows.Sum(r => r.PriceWithDiscount * (decimal)r.Qty);
            totalTextBox.Text = total.ToString("0.00");

            if (!decimal.TryParse(cashPaymentTextBox.Text, out var cash))
                cash = 0;
            if (!decimal.TryParse(cardPaymentTextBox.Text, out var card))
                card = 0;

            // Cash follows the full total while card reads zero and cash reads zero, is unparsable
            // or still holds the form's own prefill (the previous total). Otherwise the card part
            // stays (capped at the new total) and cash takes the rest, so the payments keep
            // matching the total.
            if (card == 0 && (cash == 0 || cash == previousTotal))
            {
                cashPaymentTextBox.Text = total.ToString("0.00");
                cardPaymentTextBox.Text = "0.00";
            }
            else
                CardPaymentTextBox_TextChanged(null, null);
        }

        private decimal ParseDecimalSafe(string value)
        {
            // Uses the current culture, the same one ToString("0.00") writes with, so the form's
            // own formatted sums parse back.
            if (!decimal.TryParse(value, out var result))
                result = 0;
            return result;
        }

        private PiotCheckResponseDto CheckMarkingViaAgent(string markingCode, decimal salePrice)
        {
            string url = null;
            try
            {
                using (var http = new HttpClient())
                {
                    string serverPort = _iniFile.ReadINI("Default", "ServerPort");
                    // Posts to the agent on the local machine at the ini's ServerPort, with a JSON
                    // body holding the code and the sale price.
                    url = "http://127.0.0.1:" + serverPort + "/hardware/checkMarkingCodeViaTspiot";
                    var content = new StringContent(
                        JsonConvert.SerializeObject(new { markingCode = markingCode, salePrice = salePrice }),
                        Encoding.UTF8,
                        "application/json");

                    // Waits synchronously on the UI thread, so the form stops responding until the
                    // agent replies or HttpClient times out.
                    var responseText = http.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
                    // The agent's JSON is read into PiotCheckResponseDto. The success, grayZone,
                    // suggestedPrice and userMessage fields drive the logic above; an empty reply
                    // counts as a failed check.
                    return JsonConvert.DeserializeObject<PiotCheckResponseDto>(responseText)
                           ?? new PiotCheckResponseDto { userMessage = "Агент не вернул результат проверки кода маркировки." };
                }
            }
            catch (Exception ex)
            {
                // No agent on the port, a reply that is not the agent's JSON or no ini file: the
                // check fails and the code is not added.
                return new PiotCheckResponseDto
                {
                    success = false,
                    userMessage = "Ошибка проверки кода маркировки через агент: " + (ex.InnerException ?? ex).Message
                };
            }
        }

        #endregion

        private void SimpleSale_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_scanner != null)
            {
                // Detaching before Dispose stops late port data from reaching a closing form and
                // releases the scanner.
                _scanner.DataRecived -= Scanner_DataRecived;
                _scanner.Dispose();
                _scanner = null;
            }

            if (_hidMode)
                KeyPress -= SimpleSale_KeyPress;
        }

        /// <summary>
        /// Guards against re-entry: each payment handler writes the other box, which would fire the
        /// other handler and bounce back without this flag.
        /// </summary>
        private bool _paymentUpdating = false;

        /// <summary>
        /// Card is capped at the total and cash takes the rest. With a total of 1000.00, card 300
        /// gives cash 700.00, and card 1500 becomes card 1000.00 with cash 0.00. Unparsable text
        /// counts as 0. The box being typed in is rewritten only when its sum is capped, so the
        /// caret stays where the cashier types.
        /// </summary>
        private void CardPaymentTextBox_TextChanged(object sender, EventArgs e)
        {
            // The flag is reset in finally, so an exception while writing a box cannot leave both
            // payment boxes permanently ignored.
            if (_paymentUpdating) return;
            _paymentUpdating = true;

            try
            {
                var total = ParseDecimalSafe(totalTextBox.Text);
                var card = ParseDecimalSafe(cardPaymentTextBox.Text);

                if (card > total)
                {
                    card = total;
                    cardPaymentTextBox.Text = card.ToString("0.00");
                }

                var cash = total - card;

                cashPaymentTextBox.Text = cash.ToString("0.00");
            }
            finally
            {
                _paymentUpdating = false;
            }
        }

        /// <summary>
        /// Mirror of the card handler: cash is capped at the total and card takes the rest. With a
        /// total of 1000.00, cash 250 gives card 750.00, and cash 1200 becomes cash 1000.00 with
        /// card 0.00.
        /// </summary>
        private void CashPaymentTextBox_TextChanged(object sender, EventArgs e)
        {
            if (_paymentUpdating) return;
            _paymentUpdating = true;

            try
            {
                var total = ParseDecimalSafe(totalTextBox.Text);
                var cash = ParseDecimalSafe(cashPaymentTextBox.Text);

                // Only a capped sum rewrites the box being typed in, so the caret is not disturbed
                // otherwise.
                if (cash > total)
                {
                    cash = total;
                    cashPaymentTextBox.Text = cash.ToString("0.00");
                }

                var card = total - cash;

                cardPaymentTextBox.Text = card.ToString("0.00");
            }
            finally
            {
                _paymentUpdating = false;
            }
        }


    }

}
