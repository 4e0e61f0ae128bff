namespace BralaZa.LandeNor.KKMAgent
{
    partial class SimpleSale
    {
        private System.ComponentModel.IContainer components = null;

        private System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerForm));

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.searchLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblGtin = new System.Windows.Forms.Label();
            this.gtinTextBox = new System.Windows.Forms.TextBox();
            this.findByGtinBtn = new System.Windows.Forms.Button();
            this.itemLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblProduct = new System.Windows.Forms.Label();
            this.productComboBox = new System.Windows.Forms.ComboBox();
            this.lblQty = new System.Windows.Forms.Label();
            this.qtyNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.lblUnit = new System.Windows.Forms.Label();
            this.unitTextBox = new System.Windows.Forms.TextBox();
            this.lblPrice = new System.Windows.Forms.Label();
            this.priceTextBox = new System.Windows.Forms.TextBox();
            this.lblSum = new System.Windows.Forms.Label();
            this.singleTotalTextBox = new System.Windows.Forms.TextBox();
            this.lblMarking = new System.Windows.Forms.Label();
            this.markingCodeTextBox = new System.Windows.Forms.TextBox();
            this.addPositionBtn = new System.Windows.Forms.Button();
            this.removePositionBtn = new System.Windows.Forms.Button();
            this.receiptGrid = new System.Windows.Forms.DataGridView();
            this.colProduct = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colQty = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMarking = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bottomLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblCash = new System.Windows.Forms.Label();
            this.cashPaymentTextBox = new System.Windows.Forms.TextBox();
            this.lblCard = new System.Windows.Forms.Label();
            this.cardPaymentTextBox = new System.Windows.Forms.TextBox();
            this.lblTotal = new System.Windows.Forms.Label();
            this.totalTextBox = new System.Windows.Forms.TextBox();
            this.confirmBtn = new System.Windows.Forms.Button();
            this.lblClientName = new System.Windows.Forms.Label();
            this.clientNameTextBox = new System.Windows.Forms.TextBox();
            this.lblClientPhone = new System.Windows.Forms.Label();
            this.clientPhoneTextBox = new System.Windows.Forms.TextBox();
            this.rightPanelLayout = new System.Windows.Forms.TableLayoutPanel();
            this.paymentLayout = new System.Windows.Forms.TableLayoutPanel();
            this.totalLayout = new System.Windows.Forms.TableLayoutPanel();
            this.mainLayout.SuspendLayout();
            this.searchLayout.SuspendLayout();
            this.itemLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qtyNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.receiptGrid)).BeginInit();
            this.bottomLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainLayout
            // 
            this.mainLayout.ColumnCount = 1;
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.mainLayout.Controls.Add(this.searchLayout, 0, 0);
            this.mainLayout.Controls.Add(this.itemLayout, 0, 1);
            this.mainLayout.Controls.Add(this.receiptGrid, 0, 2);
            this.mainLayout.Controls.Add(this.bottomLayout, 0, 3);
            this.mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainLayout.Location = new System.Drawing.Point(0, 0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.Padding = new System.Windows.Forms.Padding(10);
            this.mainLayout.RowCount = 4;
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 190F));
            this.mainLayout.Size = new System.Drawing.Size(1200, 820);
            this.mainLayout.TabIndex = 0;
            // 
            // searchLayout
            // 
            this.searchLayout.ColumnCount = 3;
            this.searchLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.searchLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.searchLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 130F));
            this.searchLayout.Controls.Add(this.lblGtin, 0, 0);
            this.searchLayout.Controls.Add(this.gtinTextBox, 1, 0);
            this.searchLayout.Controls.Add(this.findByGtinBtn, 2, 0);
            this.searchLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchLayout.Location = new System.Drawing.Point(13, 13);
            this.searchLayout.Name = "searchLayout";
            this.searchLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.searchLayout.Size = new System.Drawing.Size(1174, 49);
            this.searchLayout.TabIndex = 0;
            // 
            // lblGtin
            // 
            this.lblGtin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblGtin.Location = new System.Drawing.Point(3, 0);
            this.lblGtin.Name = "lblGtin";
            this.lblGtin.Size = new System.Drawing.Size(64, 49);
            this.lblGtin.TabIndex = 0;
            this.lblGtin.Text = "GTIN:";
            this.lblGtin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // gtinTextBox
            // 
            this.gtinTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gtinTextBox.Location = new System.Drawing.Point(73, 3);
            this.gtinTextBox.Name = "gtinTextBox";
            this.gtinTextBox.Size = new System.Drawing.Size(968, 43);
            this.gtinTextBox.TabIndex = 1;
            // 
            // findByGtinBtn
            // 
            this.findByGtinBtn.BackColor = System.Drawing.Color.WhiteSmoke;
            this.findByGtinBtn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.findByGtinBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.findByGtinBtn.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.findByGtinBtn.Location = new System.Drawing.Point(1047, 3);
            this.findByGtinBtn.Name = "findByGtinBtn";
            this.findByGtinBtn.Size = new System.Drawing.Size(124, 43);
            this.findByGtinBtn.TabIndex = 2;
            this.findByGtinBtn.Text = "Найти";
            this.findByGtinBtn.UseVisualStyleBackColor = false;
            this.findByGtinBtn.Click += new System.EventHandler(this.FindByGtinBtn_Click);
            // 
            // itemLayout
            // 
            this.itemLayout.ColumnCount = 8;
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.itemLayout.Controls.Add(this.lblProduct, 0, 0);
            this.itemLayout.Controls.Add(this.productComboBox, 1, 0);
            this.itemLayout.Controls.Add(this.lblQty, 2, 0);
            this.itemLayout.Controls.Add(this.qtyNumericUpDown, 3, 0);
            this.itemLayout.Controls.Add(this.lblUnit, 4, 0);
            this.itemLayout.Controls.Add(this.unitTextBox, 5, 0);
            this.itemLayout.Controls.Add(this.lblPrice, 6, 0);
            this.itemLayout.Controls.Add(this.priceTextBox, 7, 0);
            this.itemLayout.Controls.Add(this.lblSum, 0, 1);
            this.itemLayout.Controls.Add(this.singleTotalTextBox, 1, 1);
            this.itemLayout.Controls.Add(this.lblMarking, 0, 2);
            this.itemLayout.Controls.Add(this.markingCodeTextBox, 1, 2);
            this.itemLayout.Controls.Add(this.addPositionBtn, 6, 2);
            this.itemLayout.Controls.Add(this.removePositionBtn, 7, 2);
            this.itemLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemLayout.Location = new System.Drawing.Point(13, 68);
            this.itemLayout.Name = "itemLayout";
            this.itemLayout.RowCount = 3;
            this.itemLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.itemLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.itemLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.itemLayout.Size = new System.Drawing.Size(1174, 104);
            this.itemLayout.TabIndex = 1;
            // 
            // lblProduct
            // 
            this.lblProduct.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblProduct.Location = new System.Drawing.Point(3, 0);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Size = new System.Drawing.Size(104, 35);
            this.lblProduct.TabIndex = 0;
            this.lblProduct.Text = "Товар:";
            this.lblProduct.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // productComboBox
            // 
            this.productComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.productComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.productComboBox.Location = new System.Drawing.Point(113, 3);
            this.productComboBox.Name = "productComboBox";
            this.productComboBox.Size = new System.Drawing.Size(468, 45);
            this.productComboBox.TabIndex = 1;
            // 
            // lblQty
            // 
            this.lblQty.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblQty.Location = new System.Drawing.Point(587, 0);
            this.lblQty.Name = "lblQty";
            this.lblQty.Size = new System.Drawing.Size(64, 35);
            this.lblQty.TabIndex = 2;
            this.lblQty.Text = "Кол-во:";
            this.lblQty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // qtyNumericUpDown
            // 
            this.qtyNumericUpDown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qtyNumericUpDown.Location = new System.Drawing.Point(657, 3);
            this.qtyNumericUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.qtyNumericUpDown.Name = "qtyNumericUpDown";
            this.qtyNumericUpDown.Size = new System.Drawing.Size(84, 43);
            this.qtyNumericUpDown.TabIndex = 3;
            this.qtyNumericUpDown.DecimalPlaces = 3;
            this.qtyNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // lblUnit
            // 
            this.lblUnit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUnit.Location = new System.Drawing.Point(747, 0);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(54, 35);
            this.lblUnit.TabIndex = 4;
            this.lblUnit.Text = "Ед.";
            this.lblUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // unitTextBox
            // 
            this.unitTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unitTextBox.Location = new System.Drawing.Point(807, 3);
            this.unitTextBox.Name = "unitTextBox";
            this.unitTextBox.ReadOnly = true;
            this.unitTextBox.Size = new System.Drawing.Size(84, 43);
            this.unitTextBox.TabIndex = 5;
            // 
            // lblPrice
            // 
            this.lblPrice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPrice.Location = new System.Drawing.Point(897, 0);
            this.lblPrice.Name = "lblPrice";
            this.lblPrice.Size = new System.Drawing.Size(134, 35);
            this.lblPrice.TabIndex = 6;
            this.lblPrice.Text = "Цена";
            this.lblPrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // priceTextBox
            // 
            this.priceTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.priceTextBox.Location = new System.Drawing.Point(1037, 3);
            this.priceTextBox.Name = "priceTextBox";
            this.priceTextBox.Size = new System.Drawing.Size(134, 43);
            this.priceTextBox.TabIndex = 7;
            // 
            // lblSum
            // 
            this.lblSum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSum.Location = new System.Drawing.Point(3, 35);
            this.lblSum.Name = "lblSum";
            this.lblSum.Size = new System.Drawing.Size(104, 35);
            this.lblSum.TabIndex = 8;
            this.lblSum.Text = "Сумма:";
            this.lblSum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // singleTotalTextBox
            // 
            this.singleTotalTextBox.Location = new System.Drawing.Point(113, 38);
            this.singleTotalTextBox.Name = "singleTotalTextBox";
            this.singleTotalTextBox.ReadOnly = true;
            this.singleTotalTextBox.Size = new System.Drawing.Size(160, 43);
            this.singleTotalTextBox.TabIndex = 9;
            this.singleTotalTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMarking
            // 
            this.lblMarking.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMarking.Location = new System.Drawing.Point(3, 70);
            this.lblMarking.Name = "lblMarking";
            this.lblMarking.Size = new System.Drawing.Size(104, 45);
            this.lblMarking.TabIndex = 10;
            this.lblMarking.Text = "КМ:";
            this.lblMarking.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // markingCodeTextBox
            // 
            this.itemLayout.SetColumnSpan(this.markingCodeTextBox, 5);
            this.markingCodeTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.markingCodeTextBox.Location = new System.Drawing.Point(113, 73);
            this.markingCodeTextBox.Name = "markingCodeTextBox";
            this.markingCodeTextBox.Size = new System.Drawing.Size(778, 43);
            this.markingCodeTextBox.TabIndex = 11;
            // 
            // addPositionBtn
            // 
            this.addPositionBtn.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.addPositionBtn.BackColor = System.Drawing.Color.DodgerBlue;
            this.addPositionBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.addPositionBtn.ForeColor = System.Drawing.Color.White;
            this.addPositionBtn.Location = new System.Drawing.Point(897, 73);
            this.addPositionBtn.Name = "addPositionBtn";
            this.addPositionBtn.Size = new System.Drawing.Size(130, 39);
            this.addPositionBtn.TabIndex = 12;
            this.addPositionBtn.Text = "Добавить";
            this.addPositionBtn.UseVisualStyleBackColor = false;
            this.addPositionBtn.Click += new System.EventHandler(this.AddPositionBtn_Click);
            // 
            // removePositionBtn
            // 
            this.removePositionBtn.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.removePositionBtn.BackColor = System.Drawing.Color.IndianRed;
            this.removePositionBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.removePositionBtn.ForeColor = System.Drawing.Color.White;
            this.removePositionBtn.Location = new System.Drawing.Point(1037, 73);
            this.removePositionBtn.Name = "removePositionBtn";
            this.removePositionBtn.Size = new System.Drawing.Size(130, 39);
            this.removePositionBtn.TabIndex = 13;
            this.removePositionBtn.Text = "Удалить";
            this.removePositionBtn.UseVisualStyleBackColor = false;
            this.removePositionBtn.Click += new System.EventHandler(this.RemovePositionBtn_Click);
            // 
            // receiptGrid
            // 
            this.receiptGrid.AllowUserToAddRows = false;
            this.receiptGrid.AllowUserToResizeRows = false;
            this.receiptGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.receiptGrid.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Gainsboro;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 10F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.receiptGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.receiptGrid.ColumnHeadersHeight = 46;
            this.receiptGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colProduct,
            this.colQty,
            this.colPrice,
            this.colTotal,
            this.colMarking});
            this.receiptGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.receiptGrid.EnableHeadersVisualStyles = false;
            this.receiptGrid.Location = new System.Drawing.Point(13, 178);
            this.receiptGrid.MultiSelect = false;
            this.receiptGrid.Name = "receiptGrid";
            this.receiptGrid.RowHeadersVisible = false;
            this.receiptGrid.RowHeadersWidth = 82;
            this.receiptGrid.RowTemplate.Height = 32;
            this.receiptGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.receiptGrid.ReadOnly = true;
            this.receiptGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.receiptGrid.Size = new System.Drawing.Size(1174, 509);
            this.receiptGrid.TabIndex = 2;
            // 
            // colProduct
            // 
            this.colProduct.HeaderText = "Товар";
            this.colProduct.MinimumWidth = 10;
            this.colProduct.Name = "colProduct";
            // 
            // colQty
            // 
            this.colQty.HeaderText = "Кол-во";
            this.colQty.MinimumWidth = 10;
            this.colQty.Name = "colQty";
            // 
            // colPrice
            // 
            this.colPrice.HeaderText = "Цена";
            this.colPrice.MinimumWidth = 10;
            this.colPrice.Name = "colPrice";
            // 
            // colTotal
            // 
            this.colTotal.HeaderText = "Сумма";
            this.colTotal.MinimumWidth = 10;
            this.colTotal.Name = "colTotal";
            // 
            // colMarking
            // 
            this.colMarking.HeaderText = "КМ";
            this.colMarking.MinimumWidth = 10;
            this.colMarking.Name = "colMarking";
            // 
            // bottomLayout
            // 
            this.bottomLayout.ColumnCount = 6;
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 280F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 220F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 280F));
            this.bottomLayout.Controls.Add(this.lblClientName, 0, 0);
            this.bottomLayout.Controls.Add(this.clientNameTextBox, 1, 0);
            this.bottomLayout.Controls.Add(this.lblClientPhone, 2, 0);
            this.bottomLayout.Controls.Add(this.clientPhoneTextBox, 3, 0);
            this.bottomLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bottomLayout.Location = new System.Drawing.Point(13, 693);
            this.bottomLayout.Name = "bottomLayout";
            this.bottomLayout.RowCount = 3;
            this.bottomLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.bottomLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.bottomLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.bottomLayout.Size = new System.Drawing.Size(1174, 114);
            this.bottomLayout.TabIndex = 3;
            // 
            // lblClientName
            // 
            this.lblClientName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblClientName.Location = new System.Drawing.Point(3, 0);
            this.lblClientName.Name = "lblClientName";
            this.lblClientName.Size = new System.Drawing.Size(84, 40);
            this.lblClientName.TabIndex = 7;
            this.lblClientName.Text = "Клиент:";
            this.lblClientName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // clientNameTextBox
            // 
            this.clientNameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clientNameTextBox.Location = new System.Drawing.Point(93, 3);
            this.clientNameTextBox.Name = "clientNameTextBox";
            this.clientNameTextBox.Size = new System.Drawing.Size(424, 43);
            this.clientNameTextBox.TabIndex = 8;
            // 
            // lblClientPhone
            // 
            this.lblClientPhone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblClientPhone.Location = new System.Drawing.Point(273, 0);
            this.lblClientPhone.Name = "lblClientPhone";
            this.lblClientPhone.Size = new System.Drawing.Size(64, 40);
            this.lblClientPhone.Text = "Телефон:";
            this.lblClientPhone.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // clientPhoneTextBox
            // 
            this.clientPhoneTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clientPhoneTextBox.Location = new System.Drawing.Point(343, 3);
            this.clientPhoneTextBox.Name = "clientPhoneTextBox";
            this.clientPhoneTextBox.Size = new System.Drawing.Size(174, 43);
            this.clientPhoneTextBox.TabIndex = 9;
            // 
            // rightPanelLayout
            // 
            this.rightPanelLayout.ColumnCount = 1;
            this.rightPanelLayout.RowCount = 3;
            this.rightPanelLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.rightPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.rightPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.rightPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.rightPanelLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // paymentLayout
            // 
            this.paymentLayout.ColumnCount = 2;
            this.paymentLayout.RowCount = 2;
            this.paymentLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.paymentLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.paymentLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.paymentLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            // 
            // lblCash
            // 
            this.lblCash.Location = new System.Drawing.Point(3, 0);
            this.lblCash.Name = "lblCash";
            this.lblCash.Size = new System.Drawing.Size(84, 20);
            this.lblCash.TabIndex = 0;
            this.lblCash.Text = "Наличные:";
            this.lblCash.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cashPaymentTextBox
            // 
            this.cashPaymentTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cashPaymentTextBox.Location = new System.Drawing.Point(93, 3);
            this.cashPaymentTextBox.Name = "cashPaymentTextBox";
            this.cashPaymentTextBox.Size = new System.Drawing.Size(174, 43);
            this.cashPaymentTextBox.TabIndex = 1;
            // 
            // lblCard
            // 
            this.lblCard.Location = new System.Drawing.Point(273, 0);
            this.lblCard.Name = "lblCard";
            this.lblCard.Size = new System.Drawing.Size(64, 20);
            this.lblCard.TabIndex = 2;
            this.lblCard.Text = "Карта:";
            this.lblCard.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cardPaymentTextBox
            // 
            this.cardPaymentTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cardPaymentTextBox.Location = new System.Drawing.Point(343, 3);
            this.cardPaymentTextBox.Name = "cardPaymentTextBox";
            this.cardPaymentTextBox.Size = new System.Drawing.Size(174, 43);
            this.cardPaymentTextBox.TabIndex = 3;
            // 
            // lblTotal
            // 
            this.lblTotal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTotal.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Bold);
            this.lblTotal.Location = new System.Drawing.Point(523, 0);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(368, 45);
            this.lblTotal.TabIndex = 4;
            this.lblTotal.Text = "ИТОГО";
            this.lblTotal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalTextBox
            // 
            this.totalTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.totalTextBox.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold);
            this.totalTextBox.Location = new System.Drawing.Point(894, 0);
            this.totalTextBox.Margin = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.totalTextBox.Name = "totalTextBox";
            this.totalTextBox.ReadOnly = true;
            this.totalTextBox.Size = new System.Drawing.Size(280, 71);
            this.totalTextBox.TabIndex = 5;
            this.totalTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.bottomLayout.Controls.Add(this.lblClientName, 0, 0);
            this.bottomLayout.Controls.Add(this.clientNameTextBox, 1, 0);
            this.bottomLayout.Controls.Add(this.rightPanelLayout, 5, 0);
            this.bottomLayout.SetRowSpan(this.rightPanelLayout, 3);
            // 
            // confirmBtn
            // 
            this.confirmBtn.BackColor = System.Drawing.Color.ForestGreen;
            this.confirmBtn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.confirmBtn.FlatAppearance.BorderSize = 0;
            this.confirmBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.confirmBtn.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.confirmBtn.ForeColor = System.Drawing.Color.White;
            this.confirmBtn.Location = new System.Drawing.Point(897, 48);
            this.confirmBtn.Name = "confirmBtn";
            this.confirmBtn.Size = new System.Drawing.Size(274, 63);
            this.confirmBtn.TabIndex = 6;
            this.confirmBtn.Text = "ПРОДАТЬ";
            this.confirmBtn.UseVisualStyleBackColor = false;
            this.confirmBtn.Click += new System.EventHandler(this.ConfirmBtn_Click);
            this.paymentLayout.Controls.Add(this.lblCash, 0, 0);
            this.paymentLayout.Controls.Add(this.cashPaymentTextBox, 1, 0);
            this.paymentLayout.Controls.Add(this.lblCard, 0, 1);
            this.paymentLayout.Controls.Add(this.cardPaymentTextBox, 1, 1);
            this.rightPanelLayout.Controls.Add(this.paymentLayout, 0, 0);
            this.paymentLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCash.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCard.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // totalLayout
            // 
            this.totalLayout.ColumnCount = 2;
            this.totalLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.totalLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.totalLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.totalLayout.RowCount = 1;
            this.totalLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.lblTotal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.totalTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.totalLayout.Controls.Add(this.lblTotal, 0, 0);
            this.totalLayout.Controls.Add(this.totalTextBox, 1, 0);
            this.rightPanelLayout.Controls.Add(this.totalLayout, 0, 1);
            this.confirmBtn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightPanelLayout.Controls.Add(this.confirmBtn, 0, 2);
            // 
            // SimpleSale
            // 
            this.ClientSize = new System.Drawing.Size(1200, 820);
            this.Controls.Add(this.mainLayout);
            this.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.Name = "SimpleSale";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Продажа";
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SimpleSale_FormClosing);
            this.Load += new System.EventHandler(this.SimpleSale_Load);
            this.mainLayout.ResumeLayout(false);
            this.searchLayout.ResumeLayout(false);
            this.searchLayout.PerformLayout();
            this.itemLayout.ResumeLayout(false);
            this.itemLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qtyNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.receiptGrid)).EndInit();
            this.bottomLayout.ResumeLayout(false);
            this.bottomLayout.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel mainLayout;
        private System.Windows.Forms.TableLayoutPanel searchLayout;
        private System.Windows.Forms.TableLayoutPanel itemLayout;
        private System.Windows.Forms.TableLayoutPanel bottomLayout;
        private System.Windows.Forms.Label lblGtin;
        private System.Windows.Forms.TextBox gtinTextBox;
        private System.Windows.Forms.Button findByGtinBtn;
        private System.Windows.Forms.Label lblProduct;
        private System.Windows.Forms.ComboBox productComboBox;
        private System.Windows.Forms.Label lblQty;
        private System.Windows.Forms.NumericUpDown qtyNumericUpDown;
        private System.Windows.Forms.Label lblUnit;
        private System.Windows.Forms.TextBox unitTextBox;
        private System.Windows.Forms.Label lblPrice;
        private System.Windows.Forms.TextBox priceTextBox;
        private System.Windows.Forms.Label lblSum;
        private System.Windows.Forms.TextBox singleTotalTextBox;
        private System.Windows.Forms.Label lblMarking;
        private System.Windows.Forms.TextBox markingCodeTextBox;
        private System.Windows.Forms.Button addPositionBtn;
        private System.Windows.Forms.Button removePositionBtn;
        private System.Windows.Forms.DataGridView receiptGrid;
        private System.Windows.Forms.Label lblCash;
        private System.Windows.Forms.TextBox cashPaymentTextBox;
        private System.Windows.Forms.Label lblCard;
        private System.Windows.Forms.TextBox cardPaymentTextBox;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.TextBox totalTextBox;
        private System.Windows.Forms.Button confirmBtn;
        private System.Windows.Forms.DataGridViewTextBoxColumn colProduct;
        private System.Windows.Forms.DataGridViewTextBoxColumn colQty;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTotal;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMarking;
        private System.Windows.Forms.Label lblClientName;
        private System.Windows.Forms.TextBox clientNameTextBox;
        private System.Windows.Forms.Label lblClientPhone;
        private System.Windows.Forms.TextBox clientPhoneTextBox;
        private System.Windows.Forms.TableLayoutPanel rightPanelLayout;
        private System.Windows.Forms.TableLayoutPanel paymentLayout;
        private System.Windows.Forms.TableLayoutPanel totalLayout;
    }
}
