using System;
using System.IO;
using BralaZa.LandeNor.Hardware.FiscalPrinters;

namespace BralaZa.Tests.Hardware
{
    /// <summary>
    /// Points the device stand-ins' journals into a fresh temp folder, starts them with new devices and
    /// puts the managers' shared cashier back afterwards.
    /// </summary>
    public class DeviceJournals : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bralaza-002-" + Guid.NewGuid().ToString("N"));

        public DeviceJournals()
        {
            Directory.CreateDirectory(Folder);
            Atol.Drivers10.Fptr.Fptr.JournalPath = Path.Combine(Folder, "atol10.txt");
            Atol.Drivers10.Fptr.Fptr.Device = new Atol.Drivers10.Fptr.KktState();
            DrvFRLib.DrvFRClass.JournalPath = Path.Combine(Folder, "shtrih.txt");
            DrvFRLib.DrvFRClass.Device = new DrvFRLib.ShtrihState();
            SBRFSRV.Server.JournalPath = Path.Combine(Folder, "sbrf.txt");
            SBRFSRV.Server.Terminal = new SBRFSRV.PinpadState();
            OposPOSPrinter_1_8_Lib.OPOSPOSPrinter.JournalPath = Path.Combine(Folder, "opos.txt");
            FiscalPrinterManagerBase.CashierName = "";
            FiscalPrinterManagerBase.CashierPassword = "30";
        }

        /// <summary>The journal's text, empty while nothing is printed.</summary>
        public string Read(string name)
        {
            string path = Path.Combine(Folder, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>The journal's documents, one block each.</summary>
        public string[] Documents(string name) =>
            Read(name).Split(new[] { "==== " }, StringSplitOptions.RemoveEmptyEntries);

        public void Dispose()
        {
            FiscalPrinterManagerBase.CashierName = "";
            FiscalPrinterManagerBase.CashierPassword = "30";
            Directory.Delete(Folder, true);
        }
    }
}
