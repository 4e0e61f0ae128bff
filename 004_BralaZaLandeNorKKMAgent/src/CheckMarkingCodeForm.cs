using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace BralaZa.LandeNor.KKMAgent {
    public class CheckMarkingCodeForm : Form {
        /// <summary>
        /// Source of the agent host and port; BuildAgentUrl reads it again on every check.
        /// </summary>
        private readonly IniFile _iniFile;
        private IContainer components;
        private Label markingCodeLabel;
        private TextBox markingCodeTextBox;
        private Label productGroupLabel;
        private TextBox productGroupTextBox;
        private Button checkButton;
        private TextBox resultTextBox;
        private Button closeButton;
        private ComponentResourceManager resources = new ComponentResourceManager(typeof(ServerForm));

        /// <summary>
        /// InitializeComponent must run first, because InitDefaults writes into the controls it
        /// creates.
        /// </summary>
        public CheckMarkingCodeForm(IniFile iniFile) {
            _iniFile = iniFile;
            InitializeComponent();
            InitDefaults();
        }

        private void InitDefaults() {
            // The product group box is hidden in InitializeComponent, so this default "3" is the
            // group normally sent.
            productGroupTextBox.Text = "3";
            resultTextBox.Text = string.Empty;
        }

        private void closeButton_Click(object sender, EventArgs e) {
            Close();
        }

        private void checkButton_Click(object sender, EventArgs e) {
            try {
                resultTextBox.Text = string.Empty;

                // Normalizing comes before the empty check, so null or blank input is still caught
                // here.
                string markingCode = NormalizeMarkingCode(markingCodeTextBox.Text);
                if (string.IsNullOrWhiteSpace(markingCode)) {
                    MessageBox.Show("Укажите код маркировки.");
                    return;
                }

                // Kept as the unquoted JSON literal null when the box is blank.
                string productGroup = "null";
                if (!string.IsNullOrWhiteSpace(productGroupTextBox.Text)) {
                    int value;
                    if (!int.TryParse(productGroupTextBox.Text, out value)) {
                        MessageBox.Show("Код товарной группы должен быть числом.");
                        return;
                    }

                    // Re-rendering the parsed int puts only digits and a sign into the unquoted
                    // JSON value; int.TryParse accepts surrounding spaces, so " 5 " is sent as 5.
                    productGroup = value.ToString();
                }

                var json = "{" +
                    "\"markingCode\":\"" + EscapeJson(markingCode) + "\"," +
                    "\"ProductGroup\":" + productGroup +
                "}";

                string url = BuildAgentUrl();
                // Runs synchronously, so the form is unresponsive until the agent answers or the
                // request fails.
                string response = SendPostToAgent(url, json);

                resultTextBox.Text =
                    "URL: " + url + Environment.NewLine + Environment.NewLine +
                    "Запрос:" + Environment.NewLine + json + Environment.NewLine + Environment.NewLine +
                    "Ответ:" + Environment.NewLine + response;
            }
            catch (Exception ex) {
                // GetResponse throws WebException on error HTTP statuses, so an agent error body
                // is not shown, only the exception message.
                resultTextBox.Text = "Ошибка проверки КМ через ККМ Агент: " + ex.Message;
            }
        }

        private string SendPostToAgent(string url, string json) {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Accept = "application/json, text/plain, */*";

            byte[] data = Encoding.UTF8.GetBytes(json);
            // The length counts UTF-8 bytes, not characters, because Cyrillic letters take two
            // bytes each.
            request.ContentLength = data.Length;

            // The request stream is written and closed before GetResponse sends the request.
            using (var stream = request.GetRequestStream()) {
                stream.Write(data, 0, data.Length);
            }

            using (var response = (HttpWebResponse)request.GetResponse()) {
                using (var responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream, Encoding.UTF8)) {
                    return reader.ReadToEnd();
                }
            }
        }

        private string BuildAgentUrl() {
            string host = _iniFile.ReadINI("Default", "HTTP");
            string port = _iniFile.ReadINI("Default", "ServerPort");

            if (string.IsNullOrWhiteSpace(host)) {
                host = "127.0.0.1";
            }

            if (string.IsNullOrWhiteSpace(port)) {
                port = "8080";
            }

            // Полный маршрут: контекст HardWare + метод Tspiot
            return string.Format("http://{0}:{1}{2}", host, port, "/hardware/checkMarkingCodeViaTspiot");
        }

        private static string NormalizeMarkingCode(string markingCode) {
            if (string.IsNullOrEmpty(markingCode)) return markingCode;

            // Если КМ пришла текстом "\u001d", конвертируем в настоящий символ GS.
            return markingCode
                .Replace("\\u001d", ((char)29).ToString())
                .Replace("\\u001D", ((char)29).ToString());
        }

        private static string EscapeJson(string value) {
            if (value == null) return string.Empty;

            // Backslashes are doubled first, so the backslashes added by later replacements are
            // not doubled again.
            return value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n")
                .Replace("\t", "\\t")
                // Для сохранения распознаваемости исходной КМ сериализуем GS как \u001d.
                .Replace(((char)29).ToString(), "\\u001d");
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed-size dialog; the product group label and box exist but stay hidden.
        /// </summary>
        private void InitializeComponent() {
            markingCodeLabel = new Label();
            markingCodeTextBox = new TextBox();
            productGroupLabel = new Label();
            productGroupTextBox = new TextBox();
            checkButton = new Button();
            resultTextBox = new TextBox();
            closeButton = new Button();
            SuspendLayout();

            markingCodeLabel.AutoSize = true;
            markingCodeLabel.Location = new Point(12, 15);
            markingCodeLabel.Name = "markingCodeLabel";
            markingCodeLabel.Size = new Size(170, 25);
            markingCodeLabel.TabIndex = 0;
            markingCodeLabel.Text = "Код маркировки:";

            markingCodeTextBox.Location = new Point(15, 35);
            markingCodeTextBox.Multiline = true;
            markingCodeTextBox.Name = "markingCodeTextBox";
            markingCodeTextBox.ScrollBars = ScrollBars.Vertical;
            markingCodeTextBox.Size = new Size(560, 70);
            markingCodeTextBox.TabIndex = 1;

            productGroupLabel.AutoSize = true;
            productGroupLabel.Location = new Point(12, 120);
            productGroupLabel.Name = "productGroupLabel";
            productGroupLabel.Size = new Size(214, 25);
            productGroupLabel.TabIndex = 2;
            productGroupLabel.Text = "Код товарной группы:";
            productGroupLabel.Visible = false;

            productGroupTextBox.Location = new Point(150, 117);
            productGroupTextBox.Name = "productGroupTextBox";
            productGroupTextBox.Size = new Size(100, 29);
            productGroupTextBox.TabIndex = 3;
            productGroupTextBox.Visible = false;

            checkButton.Location = new Point(15, 150);
            checkButton.Name = "checkButton";
            checkButton.Size = new Size(150, 30);
            checkButton.TabIndex = 4;
            checkButton.Text = "Проверить";
            checkButton.UseVisualStyleBackColor = true;
            checkButton.Click += new EventHandler(checkButton_Click);

            resultTextBox.Location = new Point(15, 195);
            resultTextBox.Multiline = true;
            resultTextBox.Name = "resultTextBox";
            resultTextBox.ReadOnly = true;
            resultTextBox.ScrollBars = ScrollBars.Vertical;
            resultTextBox.Size = new Size(560, 220);
            resultTextBox.TabIndex = 5;

            closeButton.Location = new Point(425, 430);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(150, 30);
            closeButton.TabIndex = 6;
            closeButton.Text = "Закрыть";
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += new EventHandler(closeButton_Click);

            ClientSize = new Size(590, 475);
            Controls.Add(closeButton);
            Controls.Add(resultTextBox);
            Controls.Add(checkButton);
            Controls.Add(productGroupTextBox);
            Controls.Add(productGroupLabel);
            Controls.Add(markingCodeTextBox);
            Controls.Add(markingCodeLabel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "CheckMarkingCodeForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Проверка кода маркировки";
            Icon = (Icon)resources.GetObject("$this.Icon");
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
