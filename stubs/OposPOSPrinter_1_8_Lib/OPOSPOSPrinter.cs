// Stand-in for the OPOS POS printer control (OposPOSPrinter_1_8_Lib.OPOSPOSPrinter), not the real
// one. It follows the OPOS life cycle (Open, ClaimDevice, DeviceEnabled, ReleaseDevice, Close; results
// 0 success, 101 closed, 103 not claimed, 105 disabled, 106 illegal) and collects what is printed until CutPaper,
// which writes it as one block to a journal file.
// Journal: OPOSPOSPrinter.JournalPath; by default the environment variable OPOS_JOURNAL, else
// opos-journal.txt beside this assembly.
using System;
using System.IO;
using System.Text;

namespace OposPOSPrinter_1_8_Lib
{
    public class OPOSPOSPrinter
    {
        public static string JournalPath = Environment.GetEnvironmentVariable("OPOS_JOURNAL")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "opos-journal.txt");

        const int Success = 0, Closed = 101, NotClaimed = 103, Disabled = 105, Illegal = 106;
        // Barcode text positions: PTR_BC_TEXT_NONE -11, PTR_BC_TEXT_ABOVE -12, PTR_BC_TEXT_BELOW -13.
        const int TextNone = -11, TextBelow = -13;

        string device;
        bool claimed;
        bool enabled;
        readonly StringBuilder page = new StringBuilder();

        /// <summary>Enabling takes effect only on an opened and claimed device.</summary>
        public bool DeviceEnabled
        {
            get { return enabled; }
            set { enabled = value && claimed; }
        }

        public int Open(string deviceName)
        {
            device = deviceName;
            return Success;
        }

        public int ClaimDevice(int timeout)
        {
            if (device == null) return Closed;
            claimed = true;
            return Success;
        }

        public int PrintNormal(int station, string data)
        {
            if (!enabled) return Disabled;
            page.Append(data);
            return Success;
        }

        public int PrintBarCode(int station, string data, int symbology, int height, int width, int alignment, int textPosition)
        {
            if (!enabled) return Disabled;
            if (textPosition > TextNone || textPosition < TextBelow) return Illegal;
            page.AppendLine().AppendLine("ШК: " + data);
            return Success;
        }

        public int CutPaper(int percentage)
        {
            if (!enabled) return Disabled;
            File.AppendAllText(JournalPath, "==== ЧЕК (" + device + ") ====" + Environment.NewLine + page + Environment.NewLine, new UTF8Encoding(false));
            page.Clear();
            return Success;
        }

        public int ReleaseDevice()
        {
            if (!claimed) return NotClaimed;
            claimed = enabled = false;
            return Success;
        }

        public int Close()
        {
            device = null;
            claimed = enabled = false;
            return Success;
        }
    }
}
