using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BralaZa.LandeNor.Hardware.CardReaders;
using BralaZa.LandeNor.Hardware.FiscalPrinters;
using Servers;
using Xunit;

namespace BralaZa.Tests.Hardware
{
    /// <summary>
    /// AMAN's item labels through RawPrinterHelper on the winspool.drv stand-in (stubs/Winspool): the raw
    /// job lands in a file named after the printer (appSetting BarcodePrinterName) in the current folder.
    /// </summary>
    public class NativeLabelPrinterTests : IDisposable
    {
        readonly DeviceJournals journals = new DeviceJournals();
        readonly string folder = Environment.CurrentDirectory;
        readonly AmanServer server;
        readonly AMANFiscalPrinterManager printer;

        public NativeLabelPrinterTests()
        {
            string prefix = "http://127.0.0.1:" + TestPorts.Free() + "/";
            string dataFile = Path.Combine(journals.Folder, "aman.json");
            File.WriteAllText(dataFile, "{\"cashiers\":[{\"email\":\"kassir@example.com\",\"password\":\"secret\"}]}");
            server = new AmanServer(prefix, dataFile) { JournalPath = Path.Combine(journals.Folder, "aman.txt") };
            server.Start();
            FiscalPrinterManagerBase.CashierName = "kassir@example.com";
            FiscalPrinterManagerBase.CashierPassword = "secret";
            Environment.CurrentDirectory = journals.Folder;
            printer = new AMANFiscalPrinterManager(prefix, null);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = folder;
            printer.Dispose();
            server.Dispose();
            journals.Dispose();
        }

        byte[] PrinterFile => File.ReadAllBytes(Path.Combine(journals.Folder, "Этикетки"));

        // The sale prints these for each row with an ItemId, after the receipt image has gone to the
        // Windows printer (System.Drawing.Printing, which has no printer here): the calls it makes.
        [Fact]
        public void ItemLabelIsAZplJob()
        {
            printer.PrintItemBarcode("4600001", AMANFiscalPrinterManager.MakeAbbreviation("шоколад молочный-горький"));

            string zpl = Encoding.UTF8.GetString(PrinterFile);
            Assert.StartsWith("^XA\r\n^CI28\r\n", zpl);
            Assert.Contains("^BQN,2,4\r\n^FDLA,4600001^FS", zpl);
            Assert.Contains("^FDШМГ^FS", zpl);
            Assert.EndsWith("^XZ", zpl);
        }

        [Fact]
        public void TscItemLabelIsATsplJobWithTheCaptionInCodePage866()
        {
            printer.PrintItemBarcodeTsc("4600002", "КФ");

            string tspl = Encoding.ASCII.GetString(PrinterFile);
            Assert.StartsWith("SIZE 30 mm,20 mm\r\n", tspl);
            Assert.Contains("CODEPAGE 866\r\nCLS\r\nBARCODE 30,25,\"128\",90,0,0,2,4,\"4600002\"\r\n", tspl);
            var caption = Encoding.ASCII.GetBytes("TEXT 20,120,\"0\",0,16,16,\"").Concat(new byte[] { 0x8A, 0x94 })
                .Concat(Encoding.ASCII.GetBytes("\"\r\nPRINT 1,1\r\n"));
            Assert.EndsWith(BitConverter.ToString(caption.ToArray()), BitConverter.ToString(PrinterFile));
        }
    }

    /// <summary>SphinxReaderManager on the spnxreader.dll stand-in (stubs/SpnxReader), fed Wiegand-26 frames through a file.</summary>
    public class NativeSphinxReaderTests
    {
        // Parity, facility 3, card 4660 (then 4661), parity.
        const string Card4660 = "1" + "00000011" + "0001001000110100" + "1" + "\n", Card4661 = "1" + "00000011" + "0001001000110101" + "0" + "\n";

        static void WithReader(string wire, Action<SphinxReaderManager, BlockingCollection<string>> run)
        {
            Environment.SetEnvironmentVariable("SPNXREADER_INPUT", wire);
            var cards = new BlockingCollection<string>();
            var reader = new SphinxReaderManager("COM4");
            try
            {
                reader.DataRecived += (s, e) => cards.Add(e.Data);
                run(reader, cards);
            }
            finally
            {
                reader.Dispose();
                Environment.SetEnvironmentVariable("SPNXREADER_INPUT", null);
            }
        }

        [Fact]
        public void WiegandFrameBecomesTheCardNumber()
        {
            string wire = Path.GetTempFileName();
            try
            {
                WithReader(wire, (reader, cards) =>
                {
                    File.AppendAllText(wire, Card4660);
                    Assert.True(cards.TryTake(out string card, 3000), "no card was read");
                    Assert.Equal((65536 * 3 + 4660).ToString(), card);
                });
            }
            finally
            {
                File.Delete(wire);
            }
        }

        // Start takes the reader from the polling loop: it alone reads the next card, then closes the
        // reader. Run at once, either could take the card, so a few rounds are run.
        [Fact]
        public void StartReadsOneCardInsteadOfThePollingLoop()
        {
            string wire = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.Diagnostics.Process.Start("mkfifo", wire).WaitForExit();
            try
            {
                for (int round = 0; round < 3; round++)
                    WithReader(wire, (reader, cards) =>
                    {
                        var start = new Thread(reader.Start) { IsBackground = true };
                        start.Start();
                        Thread.Sleep(300);
                        File.WriteAllText(wire, Card4660 + Card4661);
                        Assert.True(start.Join(3000), "Start read no card");
                        Thread.Sleep(200);
                        Assert.Equal(new[] { (65536 * 3 + 4660).ToString() }, cards.ToArray());
                    });
            }
            finally
            {
                File.Delete(wire);
            }
        }

        // The wire goes away during Start's read, as when the reader is unplugged: the wire is the
        // file of a process that then ends, so the read fails; no card is reported.
        [Fact]
        public void StartReportsNoCardWhenItsReadFails()
        {
            var wireOwner = System.Diagnostics.Process.Start("sleep", "60");
            WithReader("/proc/" + wireOwner.Id + "/cmdline", (reader, cards) =>
            {
                var start = new Thread(reader.Start) { IsBackground = true };
                start.Start();
                Thread.Sleep(300);
                wireOwner.Kill();
                wireOwner.WaitForExit();
                Assert.True(start.Join(3000), "Start did not end");
                Assert.Empty(cards);
            });
        }
    }
}
