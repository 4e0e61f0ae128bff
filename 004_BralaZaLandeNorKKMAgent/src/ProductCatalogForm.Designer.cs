namespace BralaZa.LandeNor.KKMAgent
{
    partial class ProductCatalogForm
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
            this.productsGrid = new System.Windows.Forms.DataGridView();
            this.colGtin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUnit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDefaultPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colIsMarked = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colPaymentItemSign = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.addBtn = new System.Windows.Forms.Button();
            this.saveBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.productsGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // productsGrid
            // 
            this.productsGrid.AutoGenerateColumns = false;
            this.productsGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.productsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colGtin,
            this.colName,
            this.colUnit,
            this.colDefaultPrice,
            this.colIsMarked,
            this.colPaymentItemSign,
            });
            this.productsGrid.Location = new System.Drawing.Point(12, 12);
            this.productsGrid.Name = "productsGrid";
            this.productsGrid.Size = new System.Drawing.Size(876, 480);
            this.productsGrid.AllowUserToAddRows = false;
            // 
            // colGtin
            // 
            this.colGtin.DataPropertyName = "Gtin";
            this.colGtin.HeaderText = "GTIN";
            this.colGtin.Name = "colGtin";
            // 
            // colName
            // 
            this.colName.DataPropertyName = "Name";
            this.colName.HeaderText = "Наименование";
            this.colName.Name = "colName";
            // 
            // colUnit
            // 
            this.colUnit.DataPropertyName = "Unit";
            this.colUnit.HeaderText = "Ед. изм.";
            this.colUnit.Name = "colUnit";
            // 
            // colDefaultPrice
            // 
            this.colDefaultPrice.DataPropertyName = "DefaultPrice";
            this.colDefaultPrice.HeaderText = "Цена";
            this.colDefaultPrice.Name = "colDefaultPrice";
            this.colDefaultPrice.DefaultCellStyle.Format = "0.00";
            // 
            // colIsMarked
            // 
            this.colIsMarked.DataPropertyName = "IsMarked";
            this.colIsMarked.HeaderText = "Маркированный";
            this.colIsMarked.Name = "colIsMarked";
            // 
            // colPaymentItemSign
            // 
            this.colPaymentItemSign.DataPropertyName = "PaymentItemSign";
            this.colPaymentItemSign.HeaderText = "Признак предмета расчета";
            this.colPaymentItemSign.Name = "colPaymentItemSign";
            // 
            // addBtn
            // 
            this.addBtn.Location = new System.Drawing.Point(12, 510);
            this.addBtn.Name = "addBtn";
            this.addBtn.Size = new System.Drawing.Size(200, 32);
            this.addBtn.Text = "Добавить";
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            // 
            // saveBtn
            // 
            this.saveBtn.Location = new System.Drawing.Point(482, 510);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new System.Drawing.Size(200, 32);
            this.saveBtn.Text = "Сохранить";
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(688, 510);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(200, 32);
            this.closeBtn.Text = "Закрыть";
            this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // ProductCatalogForm
            // 
            this.ClientSize = new System.Drawing.Size(900, 560);
            this.Controls.Add(this.productsGrid);
            this.Controls.Add(this.addBtn);
            this.Controls.Add(this.saveBtn);
            this.Controls.Add(this.closeBtn);
            this.Name = "ProductCatalogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Товары";
            ((System.ComponentModel.ISupportInitialize)(this.productsGrid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.DataGridView productsGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn colGtin;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUnit;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDefaultPrice;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colIsMarked;
        private System.Windows.Forms.DataGridViewComboBoxColumn colPaymentItemSign;
        private System.Windows.Forms.Button addBtn;
        private System.Windows.Forms.Button saveBtn;
        private System.Windows.Forms.Button closeBtn;
    }
}
