using System;
using System.Threading;

namespace BralaZa.LandeNor.Hardware.CardReaders
{
    public class SphinxReaderManager : CardReaderManagerBase
    {
        private Thread thread;
        private IntPtr sphinxPtr;
        /// <summary>
        /// Declared but never read here; the loop stops through IsStartSphinxReaderThread.
        /// </summary>
        public static bool IsNeedCloseThread = false;

        /// <summary>
        /// Номер карты
        /// </summary>
        private string _CardNumber = string.Empty;

        /// <summary>
        /// Признак запуска сфинкса
        /// </summary>
        private bool IsStartSphinxReaderThread = true;

        public SphinxReaderManager(string comPortName) : base(comPortName)
        {
        }

        public override void ConnectToDevice(string ComPortName)
        {
            CardReaderManagerBase.Error = string.Empty;
            try
            {
                // The polling thread starts only if the reader opens; on failure Error says so.
                if (SphinxReader_SDK.SpnxReaderOpen(ref sphinxPtr))
                {
                    thread = new Thread(StartWhile) { IsBackground = true };
                    thread.Start();
                }
                else
                {
                    CardReaderManagerBase.Error = "Ошибка подключения сканера.";
                }
            }
            catch (Exception ex)
            {
                CardReaderManagerBase.Error = "Ошибка подключения сканера." + ex.Message;
                throw ex;
            }
        }

        public override string ProcessData()
        {
            CardReaderManagerBase.Error = string.Empty;
            return _CardNumber;
        }

        /// <summary>
        /// Старт на одно считывание
        /// </summary>
        public void Start()
        {
            var pBuf = new byte[3];
            _CardNumber = string.Empty;
            // The reader is taken from the polling loop, which ends at its next pass without it;
            // its current read is waited out, so only this read uses the reader.
            var readerPtr = Interlocked.Exchange(ref sphinxPtr, IntPtr.Zero);
            if (readerPtr != default(IntPtr))
            {
                thread?.Join();
                // A failed read leaves the number empty and reports no card.
                var received = SphinxReader_SDK.SpnxReaderReceiveW26(readerPtr, pBuf, 10);
                var firstPart = string.Format("{0}", pBuf[0]);
                // Bytes 1 and 2 form a 16-bit number. Example: 0x12, 0x34 gives 18 × 256 + 52 =
                // 4660.
                var secondPart = string.Format("{0}", pBuf[1] * 256 + pBuf[2]);
                if (received) _CardNumber = ConvertCardNumber(firstPart, secondPart).ToString();
                var tempCardNumber = ProcessData();
                // Closes the reader after one read.
                SphinxReader_SDK.SpnxReaderClose(ref readerPtr);
                if (received) OnDataEvent(tempCardNumber, 0);
            }
        }

        /// <summary>
        /// Старт на непрерывное считывание
        /// </summary>
        public void StartWhile()
        {
            var pBuf = new byte[3];
            while (true)
            {
                if (!IsStartSphinxReaderThread)
                {
                    SphinxReader_SDK.SpnxReaderClose(ref sphinxPtr);
                    return;
                }
                _CardNumber = string.Empty;
                if (sphinxPtr != default(IntPtr))
                {
                    // Waits up to 100 ms per pass so the stop flag is checked regularly. A
                    // negative result stops the loop and closes the reader.
                    var rc = SphinxReader_SDK.SpnxReaderReceiveW26T(sphinxPtr, pBuf, 10, 100);
                    if (rc > 0)
                    {
                        var firstPart = string.Format("{0}", pBuf[0]);
                        var secondPart = string.Format("{0}", pBuf[1] * 256 + pBuf[2]);
                        _CardNumber = ConvertCardNumber(firstPart, secondPart).ToString();
                        var tempCardNumber = ProcessData();
                        OnDataEvent(tempCardNumber, 0);
                    }
                    else if (rc < 0) IsStartSphinxReaderThread = false;
                }
                else
                {
                    break;
                }
            }
        }

        private int ConvertCardNumber(string firstPart, string secondPart)
        {
            var part1 = 0;
            var part2 = 0;
            part1 = int.Parse(firstPart);
            part2 = int.Parse(secondPart);
            // Combines the facility byte and 16-bit number. Example: 3 and 4660 give 65536 × 3 +
            // 4660 = 201268.
            return (65536 * part1) + part2;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Only signals the loop; it closes the reader on its next pass, up to about 100 ms
            // later.
            IsStartSphinxReaderThread = false;
        }

    }
}
