// Stand-in for NLog.Windows.Forms.RichTextBoxTarget (the NLog.Windows.Forms package is not served
// by the registry). Only the members the agent sets: each rendered event is appended as a line to
// the RichTextBox named ControlName on the open form named FormName.
using System;
using System.Windows.Forms;
using NLog.Targets;

namespace NLog.Windows.Forms
{
    [Target("RichTextBox")]
    public sealed class RichTextBoxTarget : TargetWithLayout
    {
        public string ControlName { get; set; }

        public string FormName { get; set; }

        /// <summary>Kept for the callers; the stand-in writes plain text without colours.</summary>
        public bool UseDefaultRowColoringRules { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            var form = Application.OpenForms[FormName];
            if (form == null || form.IsDisposed)
                return;
            var found = form.Controls.Find(ControlName, true);
            var box = found.Length > 0 ? found[0] as RichTextBox : null;
            if (box == null || !box.IsHandleCreated)
                return;
            var line = Layout.Render(logEvent) + Environment.NewLine;
            box.BeginInvoke((MethodInvoker)(() => box.AppendText(line)));
        }
    }
}
