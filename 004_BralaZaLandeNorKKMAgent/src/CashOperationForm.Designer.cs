namespace BralaZa.LandeNor.KKMAgent
{
    partial class CashOperationForm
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
            this.lblSum = new System.Windows.Forms.Label();
            this.sumNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.sumNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // lblSum
            // 
            this.lblSum.Location = new System.Drawing.Point(12, 15);
            this.lblSum.Name = "lblSum";
            this.lblSum.Size = new System.Drawing.Size(90, 23);
            this.lblSum.Text = "Сумма";
            // 
            // sumNumericUpDown
            // 
            this.sumNumericUpDown.DecimalPlaces = 2;
            this.sumNumericUpDown.Location = new System.Drawing.Point(108, 12);
            this.sumNumericUpDown.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
            this.sumNumericUpDown.Name = "sumNumericUpDown";
            this.sumNumericUpDown.Size = new System.Drawing.Size(220, 23);
            this.sumNumericUpDown.TabIndex = 0;
            // 
            // okBtn
            // 
            this.okBtn.Location = new System.Drawing.Point(108, 52);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(107, 32);
            this.okBtn.TabIndex = 1;
            this.okBtn.Text = "ОК";
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(221, 52);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(107, 32);
            this.cancelBtn.TabIndex = 2;
            this.cancelBtn.Text = "Отмена";
            // 
            // CashOperationForm
            // 
            this.AcceptButton = this.okBtn;
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new System.Drawing.Size(340, 96);
            this.Controls.Add(this.lblSum);
            this.Controls.Add(this.sumNumericUpDown);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CashOperationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.sumNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblSum;
        private System.Windows.Forms.NumericUpDown sumNumericUpDown;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Button cancelBtn;
    }
}
