namespace BralaZa.LandeNor.KKMAgent
{
    partial class OfflineSalesForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.salesGrid = new System.Windows.Forms.DataGridView();
            this.colSaleDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colClientName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colClientPhone = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colProducts = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTotalAmount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colHasMarkings = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colExportedToCrm = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.itemsGrid = new System.Windows.Forms.DataGridView();
            this.colProductName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colQty = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMarkingCode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.markExportedBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.salesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // salesGrid
            // 
            this.salesGrid.AutoGenerateColumns = false;
            this.salesGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.salesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSaleDate,
            this.colClientName,
            this.colClientPhone,
            this.colProducts,
            this.colTotalAmount,
            this.colHasMarkings,
            this.colExportedToCrm,
            });
            this.salesGrid.Location = new System.Drawing.Point(12, 12);
            this.salesGrid.Name = "salesGrid";
            this.salesGrid.Size = new System.Drawing.Size(976, 340);
            this.salesGrid.AllowUserToAddRows = false;
            this.salesGrid.ReadOnly = true;
            this.salesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.salesGrid.SelectionChanged += new System.EventHandler(this.salesGrid_SelectionChanged);
            // 
            // colSaleDate
            // 
            this.colSaleDate.DataPropertyName = "SaleDate";
            this.colSaleDate.HeaderText = "Дата";
            this.colSaleDate.Name = "colSaleDate";
            // 
            // colClientName
            // 
            this.colClientName.DataPropertyName = "ClientName";
            this.colClientName.HeaderText = "Клиент";
            this.colClientName.Name = "colClientName";
            // 
            // colClientPhone
            // 
            this.colClientPhone.DataPropertyName = "ClientPhone";
            this.colClientPhone.HeaderText = "Телефон";
            this.colClientPhone.Name = "colClientPhone";
            // 
            // colProducts
            // 
            this.colProducts.DataPropertyName = "Products";
            this.colProducts.HeaderText = "Товары";
            this.colProducts.Name = "colProducts";
            // 
            // colTotalAmount
            // 
            this.colTotalAmount.DataPropertyName = "TotalAmount";
            this.colTotalAmount.HeaderText = "Сумма";
            this.colTotalAmount.Name = "colTotalAmount";
            this.colTotalAmount.DefaultCellStyle.Format = "0.00";
            // 
            // colHasMarkings
            // 
            this.colHasMarkings.DataPropertyName = "HasMarkings";
            this.colHasMarkings.HeaderText = "КМ";
            this.colHasMarkings.Name = "colHasMarkings";
            // 
            // colExportedToCrm
            // 
            this.colExportedToCrm.DataPropertyName = "ExportedToCrm";
            this.colExportedToCrm.HeaderText = "Выгружена в CRM";
            this.colExportedToCrm.Name = "colExportedToCrm";
            // 
            // itemsGrid
            // 
            this.itemsGrid.AutoGenerateColumns = false;
            this.itemsGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.itemsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colProductName,
            this.colQty,
            this.colPrice,
            this.colMarkingCode,
            });
            this.itemsGrid.Location = new System.Drawing.Point(12, 360);
            this.itemsGrid.Name = "itemsGrid";
            this.itemsGrid.Size = new System.Drawing.Size(976, 220);
            this.itemsGrid.AllowUserToAddRows = false;
            this.itemsGrid.ReadOnly = true;
            // 
            // colProductName
            // 
            this.colProductName.DataPropertyName = "ProductName";
            this.colProductName.HeaderText = "Товар";
            this.colProductName.Name = "colProductName";
            // 
            // colQty
            // 
            this.colQty.DataPropertyName = "Qty";
            this.colQty.HeaderText = "Кол-во";
            this.colQty.Name = "colQty";
            // 
            // colPrice
            // 
            this.colPrice.DataPropertyName = "Price";
            this.colPrice.HeaderText = "Цена";
            this.colPrice.Name = "colPrice";
            this.colPrice.DefaultCellStyle.Format = "0.00";
            // 
            // colMarkingCode
            // 
            this.colMarkingCode.DataPropertyName = "MarkingCode";
            this.colMarkingCode.HeaderText = "Код маркировки";
            this.colMarkingCode.Name = "colMarkingCode";
            // 
            // markExportedBtn
            // 
            this.markExportedBtn.Location = new System.Drawing.Point(582, 596);
            this.markExportedBtn.Name = "markExportedBtn";
            this.markExportedBtn.Size = new System.Drawing.Size(200, 32);
            this.markExportedBtn.Text = "Отметить выгруженной в CRM";
            this.markExportedBtn.Click += new System.EventHandler(this.markExportedBtn_Click);
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(788, 596);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(200, 32);
            this.closeBtn.Text = "Закрыть";
            this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // OfflineSalesForm
            // 
            this.ClientSize = new System.Drawing.Size(1000, 640);
            this.Controls.Add(this.salesGrid);
            this.Controls.Add(this.itemsGrid);
            this.Controls.Add(this.markExportedBtn);
            this.Controls.Add(this.closeBtn);
            this.Name = "OfflineSalesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Автономные продажи";
            ((System.ComponentModel.ISupportInitialize)(this.salesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsGrid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.DataGridView salesGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSaleDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn colClientName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colClientPhone;
        private System.Windows.Forms.DataGridViewTextBoxColumn colProducts;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTotalAmount;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colHasMarkings;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colExportedToCrm;
        private System.Windows.Forms.DataGridView itemsGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn colProductName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colQty;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMarkingCode;
        private System.Windows.Forms.Button markExportedBtn;
        private System.Windows.Forms.Button closeBtn;
    }
}
