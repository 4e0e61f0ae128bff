namespace BralaZa.LandeNor.KKMAgent
{
    partial class Settings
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
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.kkmTabPage = new System.Windows.Forms.TabPage();
            this.markingTabPage = new System.Windows.Forms.TabPage();
            this.cashiersTabPage = new System.Windows.Forms.TabPage();
            this.cashiersGrid = new System.Windows.Forms.DataGridView();
            this.colFullName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLogin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPassword = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPasswordInFitness = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.addCashierBtn = new System.Windows.Forms.Button();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.serverPortTextBox = new System.Windows.Forms.TextBox();
            this.lblServerPort = new System.Windows.Forms.Label();
            this.httpTextBox = new System.Windows.Forms.TextBox();
            this.lblHttp = new System.Windows.Forms.Label();
            this.isServerAutoStartCheckBox = new System.Windows.Forms.CheckBox();
            this.isAutoConnectToDevicesCheckBox = new System.Windows.Forms.CheckBox();
            this.isNeedConfirmOperationCheckBox = new System.Windows.Forms.CheckBox();
            this.kkmTypeComboBox = new System.Windows.Forms.ComboBox();
            this.lblKkmType = new System.Windows.Forms.Label();
            this.kkmPortComboBox = new System.Windows.Forms.ComboBox();
            this.lblKkmPort = new System.Windows.Forms.Label();
            this.cashierNameTextBox = new System.Windows.Forms.TextBox();
            this.lblCashierName = new System.Windows.Forms.Label();
            this.cashierPwdTextBox = new System.Windows.Forms.TextBox();
            this.lblCashierPwd = new System.Windows.Forms.Label();
            this.taxNumberTextBox = new System.Windows.Forms.TextBox();
            this.lblTaxNumber = new System.Windows.Forms.Label();
            this.scannerPortTextBox = new System.Windows.Forms.TextBox();
            this.lblScannerPort = new System.Windows.Forms.Label();
            this.isNeedToConnectPinpadCheckBox = new System.Windows.Forms.CheckBox();
            this.isNeedAlwaysUseDefaultCashierCheckBox = new System.Windows.Forms.CheckBox();
            this.isNeedToSendChequeToCustomerCheckBox = new System.Windows.Forms.CheckBox();
            this.isSendCheckViaSMSCheckBox = new System.Windows.Forms.CheckBox();
            this.isNeedToPrintClientNameCheckBox = new System.Windows.Forms.CheckBox();
            this.isNeedToPrintClientPhoneCheckBox = new System.Windows.Forms.CheckBox();
            this.isNeedToPrintAddInfoCheckBox = new System.Windows.Forms.CheckBox();
            this.hsTokenTextBox = new System.Windows.Forms.TextBox();
            this.lblHsToken = new System.Windows.Forms.Label();
            this.lmLoginTextBox = new System.Windows.Forms.TextBox();
            this.lblLmLogin = new System.Windows.Forms.Label();
            this.lmPasswordTextBox = new System.Windows.Forms.TextBox();
            this.lblLmPassword = new System.Windows.Forms.Label();
            this.lmHostTextBox = new System.Windows.Forms.TextBox();
            this.lblLmHost = new System.Windows.Forms.Label();
            this.tspiotBaseUrlTextBox = new System.Windows.Forms.TextBox();
            this.lblTspiotBaseUrl = new System.Windows.Forms.Label();
            this.forceOfflineModeCheckBox = new System.Windows.Forms.CheckBox();
            this.restoreMissingGSBeforeAI93CheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.cashiersGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.generalTabPage);
            this.tabControl.Controls.Add(this.kkmTabPage);
            this.tabControl.Controls.Add(this.markingTabPage);
            this.tabControl.Controls.Add(this.cashiersTabPage);
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.Size = new System.Drawing.Size(600, 460);
            this.tabControl.TabIndex = 0;
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.lblServerPort);
            this.generalTabPage.Controls.Add(this.serverPortTextBox);
            this.generalTabPage.Controls.Add(this.lblHttp);
            this.generalTabPage.Controls.Add(this.httpTextBox);
            this.generalTabPage.Controls.Add(this.isServerAutoStartCheckBox);
            this.generalTabPage.Controls.Add(this.isAutoConnectToDevicesCheckBox);
            this.generalTabPage.Controls.Add(this.isNeedConfirmOperationCheckBox);
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.Text = "Сервер";
            // 
            // kkmTabPage
            // 
            this.kkmTabPage.Controls.Add(this.lblKkmType);
            this.kkmTabPage.Controls.Add(this.kkmTypeComboBox);
            this.kkmTabPage.Controls.Add(this.lblKkmPort);
            this.kkmTabPage.Controls.Add(this.kkmPortComboBox);
            this.kkmTabPage.Controls.Add(this.lblCashierName);
            this.kkmTabPage.Controls.Add(this.cashierNameTextBox);
            this.kkmTabPage.Controls.Add(this.lblCashierPwd);
            this.kkmTabPage.Controls.Add(this.cashierPwdTextBox);
            this.kkmTabPage.Controls.Add(this.lblTaxNumber);
            this.kkmTabPage.Controls.Add(this.taxNumberTextBox);
            this.kkmTabPage.Controls.Add(this.lblScannerPort);
            this.kkmTabPage.Controls.Add(this.scannerPortTextBox);
            this.kkmTabPage.Controls.Add(this.isNeedToConnectPinpadCheckBox);
            this.kkmTabPage.Controls.Add(this.isNeedAlwaysUseDefaultCashierCheckBox);
            this.kkmTabPage.Controls.Add(this.isNeedToSendChequeToCustomerCheckBox);
            this.kkmTabPage.Controls.Add(this.isSendCheckViaSMSCheckBox);
            this.kkmTabPage.Controls.Add(this.isNeedToPrintClientNameCheckBox);
            this.kkmTabPage.Controls.Add(this.isNeedToPrintClientPhoneCheckBox);
            this.kkmTabPage.Controls.Add(this.isNeedToPrintAddInfoCheckBox);
            this.kkmTabPage.Name = "kkmTabPage";
            this.kkmTabPage.Text = "ККМ";
            // 
            // markingTabPage
            // 
            this.markingTabPage.Controls.Add(this.lblHsToken);
            this.markingTabPage.Controls.Add(this.hsTokenTextBox);
            this.markingTabPage.Controls.Add(this.lblLmLogin);
            this.markingTabPage.Controls.Add(this.lmLoginTextBox);
            this.markingTabPage.Controls.Add(this.lblLmPassword);
            this.markingTabPage.Controls.Add(this.lmPasswordTextBox);
            this.markingTabPage.Controls.Add(this.lblLmHost);
            this.markingTabPage.Controls.Add(this.lmHostTextBox);
            this.markingTabPage.Controls.Add(this.lblTspiotBaseUrl);
            this.markingTabPage.Controls.Add(this.tspiotBaseUrlTextBox);
            this.markingTabPage.Controls.Add(this.forceOfflineModeCheckBox);
            this.markingTabPage.Controls.Add(this.restoreMissingGSBeforeAI93CheckBox);
            this.markingTabPage.Name = "markingTabPage";
            this.markingTabPage.Text = "Маркировка";
            // 
            // cashiersTabPage
            // 
            this.cashiersTabPage.Controls.Add(this.cashiersGrid);
            this.cashiersTabPage.Controls.Add(this.addCashierBtn);
            this.cashiersTabPage.Name = "cashiersTabPage";
            this.cashiersTabPage.Text = "Кассиры AMAN";
            // 
            // cashiersGrid
            // 
            this.cashiersGrid.AllowUserToAddRows = false;
            this.cashiersGrid.AutoGenerateColumns = false;
            this.cashiersGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.cashiersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colFullName,
            this.colLogin,
            this.colPassword,
            this.colPasswordInFitness,
            });
            this.cashiersGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cashiersGrid.Name = "cashiersGrid";
            // 
            // colFullName
            // 
            this.colFullName.DataPropertyName = "FullName";
            this.colFullName.HeaderText = "ФИО";
            this.colFullName.Name = "colFullName";
            // 
            // colLogin
            // 
            this.colLogin.DataPropertyName = "Login";
            this.colLogin.HeaderText = "Логин AMAN";
            this.colLogin.Name = "colLogin";
            // 
            // colPassword
            // 
            this.colPassword.DataPropertyName = "Password";
            this.colPassword.HeaderText = "Пароль AMAN";
            this.colPassword.Name = "colPassword";
            // 
            // colPasswordInFitness
            // 
            this.colPasswordInFitness.DataPropertyName = "PasswordInFitness";
            this.colPasswordInFitness.HeaderText = "Пароль в CRM";
            this.colPasswordInFitness.Name = "colPasswordInFitness";
            // 
            // lblServerPort
            // 
            this.lblServerPort.Location = new System.Drawing.Point(12, 15);
            this.lblServerPort.Name = "lblServerPort";
            this.lblServerPort.Size = new System.Drawing.Size(250, 23);
            this.lblServerPort.Text = "Порт сервера";
            // 
            // serverPortTextBox
            // 
            this.serverPortTextBox.Location = new System.Drawing.Point(270, 12);
            this.serverPortTextBox.Size = new System.Drawing.Size(300, 23);
            this.serverPortTextBox.Name = "serverPortTextBox";
            this.serverPortTextBox.Tag = "ServerPort";
            // 
            // lblHttp
            // 
            this.lblHttp.Location = new System.Drawing.Point(12, 45);
            this.lblHttp.Name = "lblHttp";
            this.lblHttp.Size = new System.Drawing.Size(250, 23);
            this.lblHttp.Text = "IP-адрес сервера";
            // 
            // httpTextBox
            // 
            this.httpTextBox.Location = new System.Drawing.Point(270, 42);
            this.httpTextBox.Size = new System.Drawing.Size(300, 23);
            this.httpTextBox.Name = "httpTextBox";
            this.httpTextBox.Tag = "HTTP";
            // 
            // isServerAutoStartCheckBox
            // 
            this.isServerAutoStartCheckBox.Location = new System.Drawing.Point(12, 72);
            this.isServerAutoStartCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isServerAutoStartCheckBox.Text = "Запускать сервер автоматически";
            this.isServerAutoStartCheckBox.Name = "isServerAutoStartCheckBox";
            this.isServerAutoStartCheckBox.Tag = "IsServerAutoStart";
            // 
            // isAutoConnectToDevicesCheckBox
            // 
            this.isAutoConnectToDevicesCheckBox.Location = new System.Drawing.Point(12, 102);
            this.isAutoConnectToDevicesCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isAutoConnectToDevicesCheckBox.Text = "Подключать оборудование автоматически";
            this.isAutoConnectToDevicesCheckBox.Name = "isAutoConnectToDevicesCheckBox";
            this.isAutoConnectToDevicesCheckBox.Tag = "IsAutoConnectToDevices";
            // 
            // isNeedConfirmOperationCheckBox
            // 
            this.isNeedConfirmOperationCheckBox.Location = new System.Drawing.Point(12, 132);
            this.isNeedConfirmOperationCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isNeedConfirmOperationCheckBox.Text = "Подтверждать операции оператором";
            this.isNeedConfirmOperationCheckBox.Name = "isNeedConfirmOperationCheckBox";
            this.isNeedConfirmOperationCheckBox.Tag = "IsNeedConfirmOperation";
            // 
            // lblKkmType
            // 
            this.lblKkmType.Location = new System.Drawing.Point(12, 15);
            this.lblKkmType.Name = "lblKkmType";
            this.lblKkmType.Size = new System.Drawing.Size(250, 23);
            this.lblKkmType.Text = "Протокол ККМ";
            // 
            // kkmTypeComboBox
            // 
            this.kkmTypeComboBox.Location = new System.Drawing.Point(270, 12);
            this.kkmTypeComboBox.Size = new System.Drawing.Size(300, 23);
            this.kkmTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.kkmTypeComboBox.Name = "kkmTypeComboBox";
            this.kkmTypeComboBox.Tag = "KKMType";
            // 
            // lblKkmPort
            // 
            this.lblKkmPort.Location = new System.Drawing.Point(12, 45);
            this.lblKkmPort.Name = "lblKkmPort";
            this.lblKkmPort.Size = new System.Drawing.Size(250, 23);
            this.lblKkmPort.Text = "COM-порт ККМ";
            // 
            // kkmPortComboBox
            // 
            this.kkmPortComboBox.Location = new System.Drawing.Point(270, 42);
            this.kkmPortComboBox.Size = new System.Drawing.Size(300, 23);
            this.kkmPortComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.kkmPortComboBox.Name = "kkmPortComboBox";
            this.kkmPortComboBox.Tag = "KKMPort";
            // 
            // lblCashierName
            // 
            this.lblCashierName.Location = new System.Drawing.Point(12, 75);
            this.lblCashierName.Name = "lblCashierName";
            this.lblCashierName.Size = new System.Drawing.Size(250, 23);
            this.lblCashierName.Text = "Кассир по умолчанию";
            // 
            // cashierNameTextBox
            // 
            this.cashierNameTextBox.Location = new System.Drawing.Point(270, 72);
            this.cashierNameTextBox.Size = new System.Drawing.Size(300, 23);
            this.cashierNameTextBox.Name = "cashierNameTextBox";
            this.cashierNameTextBox.Tag = "CashierName";
            // 
            // lblCashierPwd
            // 
            this.lblCashierPwd.Location = new System.Drawing.Point(12, 105);
            this.lblCashierPwd.Name = "lblCashierPwd";
            this.lblCashierPwd.Size = new System.Drawing.Size(250, 23);
            this.lblCashierPwd.Text = "Пароль кассира";
            // 
            // cashierPwdTextBox
            // 
            this.cashierPwdTextBox.Location = new System.Drawing.Point(270, 102);
            this.cashierPwdTextBox.Size = new System.Drawing.Size(300, 23);
            this.cashierPwdTextBox.Name = "cashierPwdTextBox";
            this.cashierPwdTextBox.Tag = "CashierPwd";
            // 
            // lblTaxNumber
            // 
            this.lblTaxNumber.Location = new System.Drawing.Point(12, 135);
            this.lblTaxNumber.Name = "lblTaxNumber";
            this.lblTaxNumber.Size = new System.Drawing.Size(250, 23);
            this.lblTaxNumber.Text = "Номер налога";
            // 
            // taxNumberTextBox
            // 
            this.taxNumberTextBox.Location = new System.Drawing.Point(270, 132);
            this.taxNumberTextBox.Size = new System.Drawing.Size(300, 23);
            this.taxNumberTextBox.Name = "taxNumberTextBox";
            this.taxNumberTextBox.Tag = "TaxNumber";
            // 
            // lblScannerPort
            // 
            this.lblScannerPort.Location = new System.Drawing.Point(12, 165);
            this.lblScannerPort.Name = "lblScannerPort";
            this.lblScannerPort.Size = new System.Drawing.Size(250, 23);
            this.lblScannerPort.Text = "COM-порт сканера";
            // 
            // scannerPortTextBox
            // 
            this.scannerPortTextBox.Location = new System.Drawing.Point(270, 162);
            this.scannerPortTextBox.Size = new System.Drawing.Size(300, 23);
            this.scannerPortTextBox.Name = "scannerPortTextBox";
            this.scannerPortTextBox.Tag = "ScannerPort";
            // 
            // isNeedToConnectPinpadCheckBox
            // 
            this.isNeedToConnectPinpadCheckBox.Location = new System.Drawing.Point(12, 192);
            this.isNeedToConnectPinpadCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isNeedToConnectPinpadCheckBox.Text = "Подключать банковский терминал (пинпад)";
            this.isNeedToConnectPinpadCheckBox.Name = "isNeedToConnectPinpadCheckBox";
            this.isNeedToConnectPinpadCheckBox.Tag = "IsNeedToConnectPinpad";
            // 
            // isNeedAlwaysUseDefaultCashierCheckBox
            // 
            this.isNeedAlwaysUseDefaultCashierCheckBox.Location = new System.Drawing.Point(12, 222);
            this.isNeedAlwaysUseDefaultCashierCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isNeedAlwaysUseDefaultCashierCheckBox.Text = "Всегда использовать кассира по умолчанию";
            this.isNeedAlwaysUseDefaultCashierCheckBox.Name = "isNeedAlwaysUseDefaultCashierCheckBox";
            this.isNeedAlwaysUseDefaultCashierCheckBox.Tag = "IsNeedAlwaysUseDefaultCashier";
            // 
            // isNeedToSendChequeToCustomerCheckBox
            // 
            this.isNeedToSendChequeToCustomerCheckBox.Location = new System.Drawing.Point(12, 252);
            this.isNeedToSendChequeToCustomerCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isNeedToSendChequeToCustomerCheckBox.Text = "Отправлять электронный чек клиенту";
            this.isNeedToSendChequeToCustomerCheckBox.Name = "isNeedToSendChequeToCustomerCheckBox";
            this.isNeedToSendChequeToCustomerCheckBox.Tag = "IsNeedToSendChequeToCustomer";
            // 
            // isSendCheckViaSMSCheckBox
            // 
            this.isSendCheckViaSMSCheckBox.Location = new System.Drawing.Point(12, 282);
            this.isSendCheckViaSMSCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isSendCheckViaSMSCheckBox.Text = "Отправлять чек по SMS";
            this.isSendCheckViaSMSCheckBox.Name = "isSendCheckViaSMSCheckBox";
            this.isSendCheckViaSMSCheckBox.Tag = "IsSendCheckViaSMS";
            // 
            // isNeedToPrintClientNameCheckBox
            // 
            this.isNeedToPrintClientNameCheckBox.Location = new System.Drawing.Point(12, 312);
            this.isNeedToPrintClientNameCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isNeedToPrintClientNameCheckBox.Text = "Печатать имя клиента";
            this.isNeedToPrintClientNameCheckBox.Name = "isNeedToPrintClientNameCheckBox";
            this.isNeedToPrintClientNameCheckBox.Tag = "IsNeedToPrintClientName";
            // 
            // isNeedToPrintClientPhoneCheckBox
            // 
            this.isNeedToPrintClientPhoneCheckBox.Location = new System.Drawing.Point(12, 342);
            this.isNeedToPrintClientPhoneCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isNeedToPrintClientPhoneCheckBox.Text = "Печатать телефон клиента";
            this.isNeedToPrintClientPhoneCheckBox.Name = "isNeedToPrintClientPhoneCheckBox";
            this.isNeedToPrintClientPhoneCheckBox.Tag = "IsNeedToPrintClientPhone";
            // 
            // isNeedToPrintAddInfoCheckBox
            // 
            this.isNeedToPrintAddInfoCheckBox.Location = new System.Drawing.Point(12, 372);
            this.isNeedToPrintAddInfoCheckBox.Size = new System.Drawing.Size(560, 24);
            this.isNeedToPrintAddInfoCheckBox.Text = "Печатать дополнительную информацию";
            this.isNeedToPrintAddInfoCheckBox.Name = "isNeedToPrintAddInfoCheckBox";
            this.isNeedToPrintAddInfoCheckBox.Tag = "IsNeedToPrintAddInfo";
            // 
            // lblHsToken
            // 
            this.lblHsToken.Location = new System.Drawing.Point(12, 15);
            this.lblHsToken.Name = "lblHsToken";
            this.lblHsToken.Size = new System.Drawing.Size(250, 23);
            this.lblHsToken.Text = "Токен Честного знака";
            // 
            // hsTokenTextBox
            // 
            this.hsTokenTextBox.Location = new System.Drawing.Point(270, 12);
            this.hsTokenTextBox.Size = new System.Drawing.Size(300, 23);
            this.hsTokenTextBox.Name = "hsTokenTextBox";
            this.hsTokenTextBox.Tag = "HSToken";
            // 
            // lblLmLogin
            // 
            this.lblLmLogin.Location = new System.Drawing.Point(12, 45);
            this.lblLmLogin.Name = "lblLmLogin";
            this.lblLmLogin.Size = new System.Drawing.Size(250, 23);
            this.lblLmLogin.Text = "Логин локального модуля";
            // 
            // lmLoginTextBox
            // 
            this.lmLoginTextBox.Location = new System.Drawing.Point(270, 42);
            this.lmLoginTextBox.Size = new System.Drawing.Size(300, 23);
            this.lmLoginTextBox.Name = "lmLoginTextBox";
            this.lmLoginTextBox.Tag = "LMLogin";
            // 
            // lblLmPassword
            // 
            this.lblLmPassword.Location = new System.Drawing.Point(12, 75);
            this.lblLmPassword.Name = "lblLmPassword";
            this.lblLmPassword.Size = new System.Drawing.Size(250, 23);
            this.lblLmPassword.Text = "Пароль локального модуля";
            // 
            // lmPasswordTextBox
            // 
            this.lmPasswordTextBox.Location = new System.Drawing.Point(270, 72);
            this.lmPasswordTextBox.Size = new System.Drawing.Size(300, 23);
            this.lmPasswordTextBox.Name = "lmPasswordTextBox";
            this.lmPasswordTextBox.Tag = "LMPassword";
            // 
            // lblLmHost
            // 
            this.lblLmHost.Location = new System.Drawing.Point(12, 105);
            this.lblLmHost.Name = "lblLmHost";
            this.lblLmHost.Size = new System.Drawing.Size(250, 23);
            this.lblLmHost.Text = "Адрес локального модуля";
            // 
            // lmHostTextBox
            // 
            this.lmHostTextBox.Location = new System.Drawing.Point(270, 102);
            this.lmHostTextBox.Size = new System.Drawing.Size(300, 23);
            this.lmHostTextBox.Name = "lmHostTextBox";
            this.lmHostTextBox.Tag = "LMHost";
            // 
            // lblTspiotBaseUrl
            // 
            this.lblTspiotBaseUrl.Location = new System.Drawing.Point(12, 135);
            this.lblTspiotBaseUrl.Name = "lblTspiotBaseUrl";
            this.lblTspiotBaseUrl.Size = new System.Drawing.Size(250, 23);
            this.lblTspiotBaseUrl.Text = "Адрес ТС ПИоТ";
            // 
            // tspiotBaseUrlTextBox
            // 
            this.tspiotBaseUrlTextBox.Location = new System.Drawing.Point(270, 132);
            this.tspiotBaseUrlTextBox.Size = new System.Drawing.Size(300, 23);
            this.tspiotBaseUrlTextBox.Name = "tspiotBaseUrlTextBox";
            this.tspiotBaseUrlTextBox.Tag = "TspiotBaseUrl";
            // 
            // forceOfflineModeCheckBox
            // 
            this.forceOfflineModeCheckBox.Location = new System.Drawing.Point(12, 162);
            this.forceOfflineModeCheckBox.Size = new System.Drawing.Size(560, 24);
            this.forceOfflineModeCheckBox.Text = "Принудительный автономный режим";
            this.forceOfflineModeCheckBox.Name = "forceOfflineModeCheckBox";
            this.forceOfflineModeCheckBox.Tag = "ForceOfflineMode";
            // 
            // restoreMissingGSBeforeAI93CheckBox
            // 
            this.restoreMissingGSBeforeAI93CheckBox.Location = new System.Drawing.Point(12, 192);
            this.restoreMissingGSBeforeAI93CheckBox.Size = new System.Drawing.Size(560, 24);
            this.restoreMissingGSBeforeAI93CheckBox.Text = "Восстанавливать GS перед AI 93";
            this.restoreMissingGSBeforeAI93CheckBox.Name = "restoreMissingGSBeforeAI93CheckBox";
            this.restoreMissingGSBeforeAI93CheckBox.Tag = "RestoreMissingGSBeforeAI93";
            // 
            // addCashierBtn
            // 
            this.addCashierBtn.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.addCashierBtn.Name = "addCashierBtn";
            this.addCashierBtn.Size = new System.Drawing.Size(592, 32);
            this.addCashierBtn.Text = "Добавить кассира";
            this.addCashierBtn.Click += new System.EventHandler(this.addCashierBtn_Click);
            // 
            // okBtn
            // 
            this.okBtn.Location = new System.Drawing.Point(376, 484);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(115, 32);
            this.okBtn.Text = "Сохранить";
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(497, 484);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(115, 32);
            this.cancelBtn.Text = "Отмена";
            // 
            // Settings
            // 
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new System.Drawing.Size(624, 528);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки";
            ((System.ComponentModel.ISupportInitialize)(this.cashiersGrid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage kkmTabPage;
        private System.Windows.Forms.TabPage markingTabPage;
        private System.Windows.Forms.TabPage cashiersTabPage;
        private System.Windows.Forms.DataGridView cashiersGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFullName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLogin;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPassword;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPasswordInFitness;
        private System.Windows.Forms.Button addCashierBtn;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.TextBox serverPortTextBox;
        private System.Windows.Forms.Label lblServerPort;
        private System.Windows.Forms.TextBox httpTextBox;
        private System.Windows.Forms.Label lblHttp;
        private System.Windows.Forms.CheckBox isServerAutoStartCheckBox;
        private System.Windows.Forms.CheckBox isAutoConnectToDevicesCheckBox;
        private System.Windows.Forms.CheckBox isNeedConfirmOperationCheckBox;
        private System.Windows.Forms.ComboBox kkmTypeComboBox;
        private System.Windows.Forms.Label lblKkmType;
        private System.Windows.Forms.ComboBox kkmPortComboBox;
        private System.Windows.Forms.Label lblKkmPort;
        private System.Windows.Forms.TextBox cashierNameTextBox;
        private System.Windows.Forms.Label lblCashierName;
        private System.Windows.Forms.TextBox cashierPwdTextBox;
        private System.Windows.Forms.Label lblCashierPwd;
        private System.Windows.Forms.TextBox taxNumberTextBox;
        private System.Windows.Forms.Label lblTaxNumber;
        private System.Windows.Forms.TextBox scannerPortTextBox;
        private System.Windows.Forms.Label lblScannerPort;
        private System.Windows.Forms.CheckBox isNeedToConnectPinpadCheckBox;
        private System.Windows.Forms.CheckBox isNeedAlwaysUseDefaultCashierCheckBox;
        private System.Windows.Forms.CheckBox isNeedToSendChequeToCustomerCheckBox;
        private System.Windows.Forms.CheckBox isSendCheckViaSMSCheckBox;
        private System.Windows.Forms.CheckBox isNeedToPrintClientNameCheckBox;
        private System.Windows.Forms.CheckBox isNeedToPrintClientPhoneCheckBox;
        private System.Windows.Forms.CheckBox isNeedToPrintAddInfoCheckBox;
        private System.Windows.Forms.TextBox hsTokenTextBox;
        private System.Windows.Forms.Label lblHsToken;
        private System.Windows.Forms.TextBox lmLoginTextBox;
        private System.Windows.Forms.Label lblLmLogin;
        private System.Windows.Forms.TextBox lmPasswordTextBox;
        private System.Windows.Forms.Label lblLmPassword;
        private System.Windows.Forms.TextBox lmHostTextBox;
        private System.Windows.Forms.Label lblLmHost;
        private System.Windows.Forms.TextBox tspiotBaseUrlTextBox;
        private System.Windows.Forms.Label lblTspiotBaseUrl;
        private System.Windows.Forms.CheckBox forceOfflineModeCheckBox;
        private System.Windows.Forms.CheckBox restoreMissingGSBeforeAI93CheckBox;
    }
}
