/*
 * Checks the serial-port managers against a socat pty pair created for each test. Every test first
 * calls SerialPty.InChild: in a process without the preloaded modem-line library, that call reruns
 * the whole class in a child process, asserts this test passed there, and returns false. What a
 * manager writes is read back at the device end with DeviceReads. Lines the device sends go
 * through DeviceSends, which invokes the manager's private receive handler and returns the data it
 * reported, or null.
 */
using System.Linq;
using BralaZa.LandeNor.Hardware.CardReaders;
using BralaZa.LandeNor.Hardware.SaleDisplays;
using BralaZa.LandeNor.Hardware.Scanners;
using Xunit;
using static BralaZa.LandeNor.Hardware.SaleDisplays.DisplayManagerBase;

namespace BralaZa.Tests.Hardware
{
    /// <summary>
    /// The serial-port devices of part 002 on a socat pty pair (<see cref="SerialPty"/>): what the
    /// managers send arrives at the device's end, and what the device sends becomes card numbers and codes.
    /// </summary>
    public class SerialDeviceTests
    {
        [Fact]
        public void GigatekCommandsArriveAsTheDisplaysBytes()
        {
            // A false return means the body already ran and passed in the child process.
            if (!SerialPty.InChild(GetType())) return;
            using (var pty = new SerialPty())
            {
                // Disposed through the class: its IDisposable.Dispose only stops the clearing thread, the port stays open.
                var display = new GigatekDisplayManager(pty.Port);
                display.CLS();
                display.DisplayMessage(CursorPosition.TopRightCorner, "Привет");
                display.DisplayMessage(CursorPosition.LowerMiddle, "Итого 100");
                display.DisplayMessage(CursorPosition.TopLeftCorner, "A");
                display.SaveMessage();
                display.ShowGreeting();

                // One array per call, in the same order as the calls above; changing a call means
                // changing its array at the same position.
                byte[] expected = new byte[] { 4, 1, 0x43, 0x31, 0x58, 0x17 }
                    .Concat(new byte[] { 4, 1, 0x50, 69 - 6, 0x17, 0x8F, 0xE0, 0xA8, 0xA2, 0xA5, 0xE2 })
                    .Concat(new byte[] { 4, 1, 0x50, 69 + 5, 0x17, 0x88, 0xE2, 0xAE, 0xA3, 0xAE, 0x20, 0x31, 0x30, 0x30 })
                    .Concat(new byte[] { 4, 1, 0x50, 0x31, 0x17, 0x41 })
                    .Concat(new byte[] { 4, 1, 0x53, 0x31, 0x17 })
                    .Concat(new byte[] { 4, 1, 0x43, 0x31, 0x58, 0x17, 4, 1, 0x44, 0x31, 0x31, 0x17 }).ToArray();
                // Exactly expected.Length bytes are read; if fewer arrive, the device port's 3000
                // ms ReadTimeout makes Read throw.
                Assert.Equal(expected, pty.DeviceReads(expected.Length));
                display.Dispose();
            }
        }

        [Fact]
        public void GigatekClearingThreadStartsOnceAndOutlivesAFailedWrite()
        {
            if (!SerialPty.InChild(GetType())) return;
            using (var pty = new SerialPty())
            {
                var display = new GigatekDisplayManager(pty.Port);
                // Error is static and shared, so it is cleared first; otherwise a value left by
                // another test could satisfy the wait below.
                DisplayManagerBase.Error = null;
                display.DisplayMessage(CursorPosition.TopLeftCorner, "A");
                // Killing socat leaves the manager's port open, but its next write fails.
                pty.Unplug();
                // The clear is due at once and its write fails; a second start finds the thread running.
                display.StartCLS(0);
                display.StartCLS(0);
                // The clearing thread records its failed write in the static Error; the test waits
                // up to 3 s for that.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => DisplayManagerBase.Error != null, 3000));
                ((System.IDisposable)display).Dispose();
                // The explicit interface call has stopped the clearing thread; this class Dispose
                // then releases the rest.
                display.Dispose();
            }
        }

        [Fact]
        public void KsyReaderPassesTheCardNumberThrough()
        {
            if (!SerialPty.InChild(GetType())) return;
            using (var pty = new SerialPty())
            using (var reader = new KSY125CardReaderManager(pty.Port))
                Assert.Equal("0012345678", pty.DeviceSends(reader, "0012345678"));
        }

        [Fact]
        public void ProxReaderTurnsTheHexLineIntoTheCardNumber()
        {
            if (!SerialPty.InChild(GetType())) return;
            using (var pty = new SerialPty())
            using (var reader = new PROX_MF_RW__USB_ReaderManager(pty.Port))
            {
                // Lead character, card bytes D3 4A 1B 2C, two check characters, CR LF; bytes taken last first.
                Assert.Equal("044027074211", pty.DeviceSends(reader, "*D34A1B2C5F\r\n"));
                Assert.Equal("", CardReaderManagerBase.Error);
                // Bytes 0B 01 and 01 0B are different cards.
                Assert.NotEqual(pty.DeviceSends(reader, "*010B5F\r\n"), pty.DeviceSends(reader, "*0B015F\r\n"));
            }
        }

        [Fact]
        public void Z2ReaderReadsMifareAndEmMarineLinesAndSkipsNoCard()
        {
            if (!SerialPty.InChild(GetType())) return;
            using (var pty = new SerialPty())
            using (var reader = new Z2USBReaderManager(pty.Port))
            {
                // The Mifare line's bracketed hex is turned into the decimal card number the
                // manager reports.
                Assert.Equal("12825249", pty.DeviceSends(reader, "Mifare[A1B2C3D4] 1K\r\n"));
                // For Em-Marine, the two comma-separated numbers combine as first × 65536 +
                // second: 126 × 65536 + 31522 = 8289058.
                Assert.Equal((65536 * 126 + 31522).ToString(), pty.DeviceSends(reader, "Em-Marine[5500] 126,31522\r\n"));
                // A "No Card" line raises no data, so DeviceSends returns null.
                Assert.Null(pty.DeviceSends(reader, "No Card\r\n"));
            }
        }

        [Fact]
        public void ScannerReportsOneCodePerLineAndKeepsAPartialOne()
        {
            if (!SerialPty.InChild(GetType())) return;
            using (var pty = new SerialPty())
            using (var scanner = new ScannerManagerBase(pty.Port))
            {
                // Only the code before CR LF is reported; the trailing "0104" stays buffered in
                // the manager.
                Assert.Equal("4601234567893", pty.DeviceSends(scanner, "4601234567893\r\n0104"));
                // The buffered "0104" is joined with "60" to make "010460".
                Assert.Equal("010460", pty.DeviceSends(scanner, "60\r\n"));
            }
        }
    }
}
