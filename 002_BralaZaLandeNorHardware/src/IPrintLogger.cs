/*
 * Sends raw printer data, logged as TSPL, straight to a Windows printer queue through the winspool
 * API. Both Send overloads follow the same spooler order: OpenPrinter, StartDocPrinter with a RAW
 * document, StartPagePrinter and WritePrinter. Then come EndPagePrinter and EndDocPrinter, with
 * ClosePrinter in a finally block. Failures are never thrown. Each failed step is logged through
 * the IPrintLogger passed in, with the Win32 error code and its system message. FilePrintLogger is
 * one such logger and appends lines to a text file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace BralaZa.LandeNor.Hardware
{
    /// <summary>
    /// Receives messages from RawPrinterHelper: Send calls Info for progress and Error only after a
    /// failed API call.
    /// </summary>
    public interface IPrintLogger
    {
        void Info(string message);
        void Error(string message);
    }

    public static class RawPrinterHelper
    {
        // --- Win32 API ---
        [StructLayout(LayoutKind.Sequential)]
        public class DOCINFOA
        {
            /// <summary>
            /// Document info for StartDocPrinter level 1. Because DOCINFOA is a class, it is
            /// marshalled by reference, so the call receives a pointer to these three ANSI string
            /// fields.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinter", SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinter", SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, IntPtr di);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);
        /// <summary>
        /// Send calls this overload, because a DOCINFOA object binds here rather than to the IntPtr
        /// version above.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In] DOCINFOA di);

        public static void Send(string printerName, string data, IPrintLogger log)
        {
            log.Info("Printer: " + printerName);
            log.Info("TSPL:\r\n" + data);

            IntPtr hPrinter;

            // There is no handle to close when OpenPrinter fails, so this return comes before the
            // try/finally.
            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                LogWin32Error(log, "OpenPrinter");
                return;
            }
            try
            {
                // The "RAW" data type makes the spooler hand the bytes to the printer unchanged;
                // the document name is the job name shown in the queue.
                DOCINFOA di = new DOCINFOA { pDocName = "TSPL Label", pDataType = "RAW" };

                if (!StartDocPrinter(hPrinter, 1, di))
                {
                    LogWin32Error(log, "StartDocPrinter");
                    // Early returns still reach the finally that closes the printer handle; one
                    // after the document has started ends the document first.
                    return;
                }
                if (!StartPagePrinter(hPrinter))
                {
                    LogWin32Error(log, "StartPagePrinter");
                    EndDocPrinter(hPrinter);
                    return;
                }

                // ASCII encoding turns every character above 127 into '?', so label text must be
                // plain ASCII to print as written.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(data);
                IntPtr unmanagedBytes = Marshal.AllocCoTaskMem(bytes.Length);
                Marshal.Copy(bytes, 0, unmanagedBytes, bytes.Length);

                bool ok = WritePrinter(hPrinter, unmanagedBytes, bytes.Length, out int written);
                // Freed right after the write, since WritePrinter is done with the buffer once it
                // returns.
                Marshal.FreeCoTaskMem(unmanagedBytes);

                // The number of bytes actually written is only logged; Send does not compare it
                // with the length or retry.
                log.Info($"WritePrinter result={ok}, written={written}");

                if (!ok)
                {
                    LogWin32Error(log, "WritePrinter");
                }

                // The page and the document are ended even after a failed write, so the job is
                // closed before the handle is.
                EndPagePrinter(hPrinter);
                EndDocPrinter(hPrinter);
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }
        
        /// <summary>
        /// Same sequence as the string overload, but the bytes are sent as given, so no text
        /// encoding is applied.
        /// </summary>
        public static void Send(string printerName, byte[] data, IPrintLogger log)
        {
            log.Info("Printer: " + printerName);
            
            log.Info("TSPL bytes length: " + data.Length.ToString());

            IntPtr hPrinter;

            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                LogWin32Error(log, "OpenPrinter");
                return;
            }
            try
            {
                DOCINFOA di = new DOCINFOA { pDocName = "TSPL Label", pDataType = "RAW" };

                if (!StartDocPrinter(hPrinter, 1, di))
                {
                    LogWin32Error(log, "StartDocPrinter");
                    return;
                }
                if (!StartPagePrinter(hPrinter))
                {
                    LogWin32Error(log, "StartPagePrinter");
                    EndDocPrinter(hPrinter);
                    return;
                }

                IntPtr unmanagedBytes = Marshal.AllocCoTaskMem(data.Length);
                Marshal.Copy(data, 0, unmanagedBytes, data.Length);

                bool ok = WritePrinter(hPrinter, unmanagedBytes, data.Length, out int written);
                Marshal.FreeCoTaskMem(unmanagedBytes);

                log.Info($"WritePrinter result={ok}, written={written}");

                if (!ok)
                {
                    LogWin32Error(log, "WritePrinter");
                }

                EndPagePrinter(hPrinter);
                EndDocPrinter(hPrinter);
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }

        private static void LogWin32Error(IPrintLogger log, string step)
        {
            // Must run straight after the failing call, because SetLastError on the imports stores
            // the code and a later API call could replace it.
            int err = Marshal.GetLastWin32Error();
            log.Error($"{step} failed. Win32Error={err} ({new Win32Exception(err).Message})");
        }
    }
    
    
    
    
    

// --- Логгер ---
    public class FilePrintLogger : IPrintLogger
    {
        /// <summary>
        /// A relative path, so the file is written in the process's current working directory.
        /// </summary>
        private readonly string _path = "tsc_print.log";
        public void Info(string message)
        {
            // Each entry is one line with its level and local time; AppendAllText creates the file
            // on the first write.
            File.AppendAllText(_path, $"[INFO] {DateTime.Now}: {message}\r\n");
        }

        public void Error(string message)
        {
            File.AppendAllText(_path, $"[ERROR] {DateTime.Now}: {message}\r\n");
        }
    }
}
