namespace BralaZa.ACSAgent.Forms
{
    partial class ACSEventsListForm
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

        private void InitializeComponent()
        {
            this.acsEventsListView = new System.Windows.Forms.ListView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.keyTb = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.clearBtn = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.eventsTypes = new System.Windows.Forms.CheckedListBox();
            this.dateTill = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.dateFrom = new System.Windows.Forms.DateTimePicker();
            this.findBtn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.personNameTxt = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.eventsQty = new System.Windows.Forms.Label();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // acsEventsListView
            // 
            this.acsEventsListView.GridLines = true;
            this.acsEventsListView.HideSelection = false;
            this.acsEventsListView.Location = new System.Drawing.Point(192, 6);
            this.acsEventsListView.Name = "acsEventsListView";
            this.acsEventsListView.Size = new System.Drawing.Size(596, 450);
            this.acsEventsListView.TabIndex = 0;
            this.acsEventsListView.UseCompatibleStateImageBehavior = false;
            this.acsEventsListView.View = System.Windows.Forms.View.Details;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.panel2.Controls.Add(this.keyTb);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.clearBtn);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.eventsTypes);
            this.panel2.Controls.Add(this.dateTill);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.dateFrom);
            this.panel2.Controls.Add(this.findBtn);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.personNameTxt);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(186, 484);
            this.panel2.TabIndex = 2;
            // 
            // keyTb
            // 
            this.keyTb.Location = new System.Drawing.Point(12, 70);
            this.keyTb.Name = "keyTb";
            this.keyTb.Size = new System.Drawing.Size(161, 20);
            this.keyTb.TabIndex = 18;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(9, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(90, 13);
            this.label5.TabIndex = 17;
            this.label5.Text = "Идентификатор:";
            // 
            // clearBtn
            // 
            this.clearBtn.Location = new System.Drawing.Point(12, 274);
            this.clearBtn.Name = "clearBtn";
            this.clearBtn.Size = new System.Drawing.Size(75, 23);
            this.clearBtn.TabIndex = 16;
            this.clearBtn.Text = "Очистить";
            this.clearBtn.UseVisualStyleBackColor = true;
            this.clearBtn.Click += new System.EventHandler(this.clearBtn_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 203);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Типы событий:";
            // 
            // eventsTypes
            // 
            this.eventsTypes.FormattingEnabled = true;
            this.eventsTypes.Items.AddRange(new object[] {
            "Проверка",
            "Проход",
            "Отказ от прохода"});
            this.eventsTypes.Location = new System.Drawing.Point(12, 219);
            this.eventsTypes.Name = "eventsTypes";
            this.eventsTypes.Size = new System.Drawing.Size(161, 49);
            this.eventsTypes.TabIndex = 14;
            // 
            // dateTill
            // 
            this.dateTill.Location = new System.Drawing.Point(12, 166);
            this.dateTill.Name = "dateTill";
            this.dateTill.Size = new System.Drawing.Size(161, 20);
            this.dateTill.TabIndex = 13;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 150);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(51, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Дата по:";
            // 
            // dateFrom
            // 
            this.dateFrom.Location = new System.Drawing.Point(12, 117);
            this.dateFrom.Name = "dateFrom";
            this.dateFrom.Size = new System.Drawing.Size(161, 20);
            this.dateFrom.TabIndex = 11;
            // 
            // findBtn
            // 
            this.findBtn.Location = new System.Drawing.Point(98, 274);
            this.findBtn.Name = "findBtn";
            this.findBtn.Size = new System.Drawing.Size(75, 23);
            this.findBtn.TabIndex = 10;
            this.findBtn.Text = "Найти";
            this.findBtn.UseVisualStyleBackColor = true;
            this.findBtn.Click += new System.EventHandler(this.findBtn_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 101);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Дата от:";
            // 
            // personNameTxt
            // 
            this.personNameTxt.Location = new System.Drawing.Point(12, 25);
            this.personNameTxt.Name = "personNameTxt";
            this.personNameTxt.Size = new System.Drawing.Size(161, 20);
            this.personNameTxt.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Владелец:";
            // 
            // eventsQty
            // 
            this.eventsQty.AutoSize = true;
            this.eventsQty.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.eventsQty.Location = new System.Drawing.Point(192, 459);
            this.eventsQty.Name = "eventsQty";
            this.eventsQty.Size = new System.Drawing.Size(60, 24);
            this.eventsQty.TabIndex = 3;
            this.eventsQty.Text = "label6";
            // 
            // ACSEventsListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(793, 484);
            this.Controls.Add(this.eventsQty);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.acsEventsListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "ACSEventsListForm";
            this.Text = "Список событий СКУД";
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView acsEventsListView;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button findBtn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox personNameTxt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button clearBtn;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckedListBox eventsTypes;
        private System.Windows.Forms.DateTimePicker dateTill;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DateTimePicker dateFrom;
        private System.Windows.Forms.TextBox keyTb;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label eventsQty;
    }
}
