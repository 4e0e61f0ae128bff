using System.Drawing;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent
{
    public partial class BuyReturnForm : Form
    {
        private System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerForm));
        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel mainLayout;
        private TableLayoutPanel searchLayout;
        private TableLayoutPanel itemLayout;
        private TableLayoutPanel bottomLayout;

        private Label lblGtin;
        private TextBox gtinTextBox;
        private Button findByGtinBtn;
        private Label lblProduct;
        private ComboBox productComboBox;
        private Label lblQty;
        private NumericUpDown qtyNumericUpDown;
        private Label lblUnit;
        private TextBox unitTextBox;
        private Label lblPrice;
        private TextBox priceTextBox;
        private Label lblMarking;
        private TextBox markingCodeTextBox;
        private Label lblTotal;
        private TextBox totalTextBox;
        private Button confirmBtn;
        private Label lblClientName;
        private TextBox clientNameTextBox;
        private Label lblReason;
        private TextBox reasonTextBox;
        private GroupBox paymentGroupBox;
        private RadioButton cashRadioButton;
        private RadioButton cardRadioButton;
        private TableLayoutPanel rightPanelLayout;
        private TableLayoutPanel totalLayout;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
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
            this.lblMarking = new System.Windows.Forms.Label();
            this.markingCodeTextBox = new System.Windows.Forms.TextBox();
            this.lblReason = new System.Windows.Forms.Label();
            this.reasonTextBox = new System.Windows.Forms.TextBox();
            this.lblClientName = new System.Windows.Forms.Label();
            this.clientNameTextBox = new System.Windows.Forms.TextBox();
            this.bottomLayout = new System.Windows.Forms.TableLayoutPanel();
            this.rightPanelLayout = new System.Windows.Forms.TableLayoutPanel();
            this.paymentGroupBox = new System.Windows.Forms.GroupBox();
            this.cashRadioButton = new System.Windows.Forms.RadioButton();
            this.cardRadioButton = new System.Windows.Forms.RadioButton();
            this.totalLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblTotal = new System.Windows.Forms.Label();
            this.totalTextBox = new System.Windows.Forms.TextBox();
            this.confirmBtn = new System.Windows.Forms.Button();
            this.mainLayout.SuspendLayout();
            this.searchLayout.SuspendLayout();
            this.itemLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qtyNumericUpDown)).BeginInit();
            this.bottomLayout.SuspendLayout();
            this.rightPanelLayout.SuspendLayout();
            this.paymentGroupBox.SuspendLayout();
            this.totalLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainLayout
            // 
            this.mainLayout.ColumnCount = 1;
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.mainLayout.Controls.Add(this.searchLayout, 0, 0);
            this.mainLayout.Controls.Add(this.itemLayout, 0, 1);
            this.mainLayout.Controls.Add(this.bottomLayout, 0, 3);
            this.mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainLayout.Location = new System.Drawing.Point(0, 0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.Padding = new System.Windows.Forms.Padding(10);
            this.mainLayout.RowCount = 4;
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 250F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.mainLayout.Size = new System.Drawing.Size(1000, 528);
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
            this.searchLayout.Size = new System.Drawing.Size(974, 49);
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
            this.gtinTextBox.Size = new System.Drawing.Size(768, 39);
            this.gtinTextBox.TabIndex = 1;
            // 
            // findByGtinBtn
            // 
            this.findByGtinBtn.BackColor = System.Drawing.Color.WhiteSmoke;
            this.findByGtinBtn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.findByGtinBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.findByGtinBtn.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.findByGtinBtn.Location = new System.Drawing.Point(847, 3);
            this.findByGtinBtn.Name = "findByGtinBtn";
            this.findByGtinBtn.Size = new System.Drawing.Size(124, 43);
            this.findByGtinBtn.TabIndex = 2;
            this.findByGtinBtn.Text = "Найти";
            this.findByGtinBtn.UseVisualStyleBackColor = false;
            // 
            // itemLayout
            // 
            this.itemLayout.ColumnCount = 8;
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));

            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));

            // Метка единиц измерения
            // Unit label
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));

            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));

            this.itemLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));

            // Добавление элементов управления в сетку
            // Add controls to the grid
            this.itemLayout.Controls.Add(this.lblProduct, 0, 0);
            this.itemLayout.Controls.Add(this.productComboBox, 1, 0);
            this.itemLayout.Controls.Add(this.lblQty, 2, 0);
            this.itemLayout.Controls.Add(this.qtyNumericUpDown, 3, 0);
            this.itemLayout.Controls.Add(this.lblUnit, 4, 0);
            this.itemLayout.Controls.Add(this.unitTextBox, 5, 0);
            this.itemLayout.Controls.Add(this.lblPrice, 6, 0);
            this.itemLayout.Controls.Add(this.priceTextBox, 7, 0);
            this.itemLayout.Controls.Add(this.lblMarking, 0, 1);
            this.itemLayout.Controls.Add(this.markingCodeTextBox, 1, 1);
            this.itemLayout.Controls.Add(this.lblReason, 0, 2);
            this.itemLayout.Controls.Add(this.reasonTextBox, 1, 2);
            this.itemLayout.Controls.Add(this.lblClientName, 0, 3);
            this.itemLayout.Controls.Add(this.clientNameTextBox, 1, 3);
            this.itemLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemLayout.Location = new System.Drawing.Point(13, 68);
            this.itemLayout.Name = "itemLayout";
            this.itemLayout.RowCount = 4;
            this.itemLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.itemLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.itemLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.itemLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.itemLayout.Size = new System.Drawing.Size(974, 244);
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
            this.productComboBox.Size = new System.Drawing.Size(283, 39);
            this.productComboBox.TabIndex = 1;
            // 
            // lblQty
            // 
            this.lblQty.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblQty.Location = new System.Drawing.Point(402, 0);
            this.lblQty.Name = "lblQty";
            this.lblQty.Size = new System.Drawing.Size(64, 35);
            this.lblQty.TabIndex = 2;
            this.lblQty.Text = "Кол-во:";
            this.lblQty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // qtyNumericUpDown
            // 
            this.qtyNumericUpDown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qtyNumericUpDown.Location = new System.Drawing.Point(472, 3);
            this.qtyNumericUpDown.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.qtyNumericUpDown.Name = "qtyNumericUpDown";
            this.qtyNumericUpDown.Size = new System.Drawing.Size(84, 39);
            this.qtyNumericUpDown.TabIndex = 3;
            this.qtyNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblUnit
            // 
            this.lblUnit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUnit.Location = new System.Drawing.Point(562, 0);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(39, 35);
            this.lblUnit.TabIndex = 4;
            this.lblUnit.Text = "Ед.";
            this.lblUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // unitTextBox
            // 
            this.unitTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unitTextBox.Location = new System.Drawing.Point(607, 3);
            this.unitTextBox.Name = "unitTextBox";
            this.unitTextBox.ReadOnly = true;
            this.unitTextBox.Size = new System.Drawing.Size(84, 39);
            this.unitTextBox.TabIndex = 5;
            // 
            // lblPrice
            // 
            this.lblPrice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPrice.Location = new System.Drawing.Point(697, 0);
            this.lblPrice.Name = "lblPrice";
            this.lblPrice.Size = new System.Drawing.Size(134, 35);
            this.lblPrice.TabIndex = 6;
            this.lblPrice.Text = "Цена";
            this.lblPrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // priceTextBox
            // 
            this.priceTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.priceTextBox.Location = new System.Drawing.Point(837, 3);
            this.priceTextBox.Name = "priceTextBox";
            this.priceTextBox.Size = new System.Drawing.Size(134, 39);
            this.priceTextBox.TabIndex = 7;
            // 
            // lblMarking
            // 
            this.lblMarking.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMarking.Location = new System.Drawing.Point(3, 35);
            this.lblMarking.Name = "lblMarking";
            this.lblMarking.Size = new System.Drawing.Size(104, 45);
            this.lblMarking.TabIndex = 10;
            this.lblMarking.Text = "КМ:";
            this.lblMarking.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // markingCodeTextBox
            // 
            this.itemLayout.SetColumnSpan(this.markingCodeTextBox, 7);
            this.markingCodeTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.markingCodeTextBox.Location = new System.Drawing.Point(113, 38);
            this.markingCodeTextBox.Name = "markingCodeTextBox";
            this.markingCodeTextBox.Size = new System.Drawing.Size(858, 39);
            this.markingCodeTextBox.TabIndex = 11;
            // 
            // lblReason
            // 
            this.lblReason.AutoSize = true;
            this.lblReason.Location = new System.Drawing.Point(3, 80);
            this.lblReason.Name = "lblReason";
            this.lblReason.Size = new System.Drawing.Size(101, 45);
            this.lblReason.TabIndex = 12;
            this.lblReason.Text = "Причина возврата:";
            // 
            // reasonTextBox
            // 
            this.itemLayout.SetColumnSpan(this.reasonTextBox, 7);
            this.reasonTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reasonTextBox.Location = new System.Drawing.Point(113, 83);
            this.reasonTextBox.Name = "reasonTextBox";
            this.reasonTextBox.Size = new System.Drawing.Size(858, 39);
            this.reasonTextBox.TabIndex = 13;
            // 
            // lblClientName
            // 
            this.lblClientName.Location = new System.Drawing.Point(3, 125);
            this.lblClientName.Name = "lblClientName";
            this.lblClientName.Size = new System.Drawing.Size(104, 28);
            this.lblClientName.TabIndex = 7;
            this.lblClientName.Text = "Клиент:";
            this.lblClientName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // clientNameTextBox
            // 
            this.itemLayout.SetColumnSpan(this.clientNameTextBox, 7);
            this.clientNameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clientNameTextBox.Location = new System.Drawing.Point(113, 128);
            this.clientNameTextBox.Name = "clientNameTextBox";
            this.clientNameTextBox.Size = new System.Drawing.Size(858, 39);
            this.clientNameTextBox.TabIndex = 8;
            // 
            // bottomLayout
            // 
            this.bottomLayout.ColumnCount = 6;
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.bottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 280F));
            this.bottomLayout.Controls.Add(this.rightPanelLayout, 5, 0);
            this.bottomLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bottomLayout.Location = new System.Drawing.Point(13, 328);
            this.bottomLayout.Name = "bottomLayout";
            this.bottomLayout.RowCount = 3;
            this.bottomLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.bottomLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.bottomLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.bottomLayout.Size = new System.Drawing.Size(974, 187);
            this.bottomLayout.TabIndex = 3;
            // 
            // rightPanelLayout
            // 
            this.rightPanelLayout.ColumnCount = 1;
            this.rightPanelLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.rightPanelLayout.Controls.Add(this.paymentGroupBox, 0, 0);
            this.rightPanelLayout.Controls.Add(this.totalLayout, 0, 1);
            this.rightPanelLayout.Controls.Add(this.confirmBtn, 0, 2);
            this.rightPanelLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightPanelLayout.Location = new System.Drawing.Point(697, 3);
            this.rightPanelLayout.Name = "rightPanelLayout";
            this.rightPanelLayout.RowCount = 3;
            this.bottomLayout.SetRowSpan(this.rightPanelLayout, 3);
            this.rightPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.rightPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.rightPanelLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.rightPanelLayout.Size = new System.Drawing.Size(274, 194);
            this.rightPanelLayout.TabIndex = 0;
            // 
            // paymentGroupBox
            // 
            this.paymentGroupBox.Controls.Add(this.cashRadioButton);
            this.paymentGroupBox.Controls.Add(this.cardRadioButton);
            this.paymentGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paymentGroupBox.Location = new System.Drawing.Point(3, 3);
            this.paymentGroupBox.Name = "paymentGroupBox";
            this.paymentGroupBox.Size = new System.Drawing.Size(268, 54);
            this.paymentGroupBox.TabIndex = 9;
            this.paymentGroupBox.TabStop = false;
            this.paymentGroupBox.Text = "Тип оплаты";
            // 
            // cashRadioButton
            // 
            this.cashRadioButton.Checked = true;
            this.cashRadioButton.Location = new System.Drawing.Point(10, 25);
            this.cashRadioButton.Name = "cashRadioButton";
            this.cashRadioButton.Size = new System.Drawing.Size(104, 24);
            this.cashRadioButton.TabIndex = 0;
            this.cashRadioButton.TabStop = true;
            this.cashRadioButton.Text = "Наличные";
            // 
            // cardRadioButton
            // 
            this.cardRadioButton.Location = new System.Drawing.Point(120, 25);
            this.cardRadioButton.Name = "cardRadioButton";
            this.cardRadioButton.Size = new System.Drawing.Size(104, 24);
            this.cardRadioButton.TabIndex = 1;
            this.cardRadioButton.Text = "Карта";
            // 
            // totalLayout
            // 
            this.totalLayout.ColumnCount = 2;
            this.totalLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.totalLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.totalLayout.Controls.Add(this.lblTotal, 0, 0);
            this.totalLayout.Controls.Add(this.totalTextBox, 1, 0);
            this.totalLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.totalLayout.Location = new System.Drawing.Point(3, 63);
            this.totalLayout.Name = "totalLayout";
            this.totalLayout.RowCount = 1;
            this.totalLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.totalLayout.Size = new System.Drawing.Size(268, 54);
            this.totalLayout.TabIndex = 10;
            // 
            // lblTotal
            // 
            this.lblTotal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTotal.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.lblTotal.Location = new System.Drawing.Point(3, 0);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(101, 54);
            this.lblTotal.TabIndex = 4;
            this.lblTotal.Text = "ИТОГО";
            this.lblTotal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalTextBox
            // 
            this.totalTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.totalTextBox.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold);
            this.totalTextBox.Location = new System.Drawing.Point(107, 0);
            this.totalTextBox.Margin = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.totalTextBox.Name = "totalTextBox";
            this.totalTextBox.ReadOnly = true;
            this.totalTextBox.Size = new System.Drawing.Size(161, 63);
            this.totalTextBox.TabIndex = 5;
            this.totalTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // confirmBtn
            // 
            this.confirmBtn.BackColor = System.Drawing.Color.IndianRed;
            this.confirmBtn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.confirmBtn.FlatAppearance.BorderSize = 0;
            this.confirmBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.confirmBtn.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.confirmBtn.ForeColor = System.Drawing.Color.White;
            this.confirmBtn.Location = new System.Drawing.Point(3, 123);
            this.confirmBtn.Name = "confirmBtn";
            this.confirmBtn.Size = new System.Drawing.Size(268, 68);
            this.confirmBtn.TabIndex = 6;
            this.confirmBtn.Text = "ВОЗВРАТ";
            this.confirmBtn.UseVisualStyleBackColor = false;
            // 
            // BuyReturnForm
            // 
            this.ClientSize = new System.Drawing.Size(1000, 528);
            this.Controls.Add(this.mainLayout);
            this.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.Name = "BuyReturnForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Text = "Возврат";
            this.Load += new System.EventHandler(this.BuyReturnForm_Load);
            this.mainLayout.ResumeLayout(false);
            this.searchLayout.ResumeLayout(false);
            this.searchLayout.PerformLayout();
            this.itemLayout.ResumeLayout(false);
            this.itemLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qtyNumericUpDown)).EndInit();
            this.bottomLayout.ResumeLayout(false);
            this.rightPanelLayout.ResumeLayout(false);
            this.paymentGroupBox.ResumeLayout(false);
            this.totalLayout.ResumeLayout(false);
            this.totalLayout.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
