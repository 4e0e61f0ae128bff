namespace BralaZa.ACSAgent
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            this.tabs = new System.Windows.Forms.TabControl();
            this.logTab = new System.Windows.Forms.TabPage();
            this.logBox = new System.Windows.Forms.RichTextBox();
            this.settingsTab = new System.Windows.Forms.TabPage();
            this.settingsGrid = new System.Windows.Forms.PropertyGrid();
            this.saveBtn = new System.Windows.Forms.Button();
            this.controllersTab = new System.Windows.Forms.TabPage();
            this.controllersState = new System.Windows.Forms.ListView();
            this.eventsBtn = new System.Windows.Forms.Button();
            this.stateTimer = new System.Windows.Forms.Timer(this.components);
            this.tabs.SuspendLayout();
            this.SuspendLayout();
            // 
            // logBox
            // 
            this.logBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logBox.Name = "logBox";
            this.logBox.ReadOnly = true;
            // 
            // settingsGrid
            // 
            this.settingsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settingsGrid.Name = "settingsGrid";
            // 
            // saveBtn
            // 
            this.saveBtn.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Text = "Сохранить";
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // controllersState
            // 
            this.controllersState.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controllersState.Name = "controllersState";
            this.controllersState.View = System.Windows.Forms.View.Details;
            this.controllersState.Columns.Add("Контроллер", 200);
            this.controllersState.Columns.Add("IP", 150);
            this.controllersState.Columns.Add("Состояние", 150);
            // 
            // eventsBtn
            // 
            this.eventsBtn.Dock = System.Windows.Forms.DockStyle.Top;
            this.eventsBtn.Name = "eventsBtn";
            this.eventsBtn.Text = "Список событий";
            this.eventsBtn.Click += new System.EventHandler(this.eventsBtn_Click);
            // 
            // tabs
            // 
            this.logTab.Text = "Журнал";
            this.logTab.Controls.Add(this.logBox);
            this.settingsTab.Text = "Настройки";
            this.settingsTab.Controls.Add(this.settingsGrid);
            this.settingsTab.Controls.Add(this.saveBtn);
            this.controllersTab.Text = "Контроллеры";
            this.controllersTab.Controls.Add(this.controllersState);
            this.tabs.Controls.Add(this.logTab);
            this.tabs.Controls.Add(this.settingsTab);
            this.tabs.Controls.Add(this.controllersTab);
            this.tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabs.Name = "tabs";
            // 
            // stateTimer
            // 
            this.stateTimer.Interval = 5000;
            this.stateTimer.Enabled = true;
            this.stateTimer.Tick += new System.EventHandler(this.stateTimer_Tick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.eventsBtn);
            this.Name = "MainForm";
            this.Text = "BralaZa ACS Agent (Агент СКУД)";
            this.tabs.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage logTab;
        private System.Windows.Forms.RichTextBox logBox;
        private System.Windows.Forms.TabPage settingsTab;
        private System.Windows.Forms.PropertyGrid settingsGrid;
        private System.Windows.Forms.Button saveBtn;
        private System.Windows.Forms.TabPage controllersTab;
        private System.Windows.Forms.ListView controllersState;
        private System.Windows.Forms.Button eventsBtn;
        private System.Windows.Forms.Timer stateTimer;
    }
}
