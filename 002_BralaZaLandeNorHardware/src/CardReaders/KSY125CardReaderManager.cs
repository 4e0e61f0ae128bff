/*
 * Reads card data from a serial port as ASCII text, using the base class's connection and writing
 * connect and read failures into Error before rethrowing them.
 */
using System;
using System.Text;

namespace BralaZa.LandeNor.Hardware.CardReaders
{
    public class KSY125CardReaderManager : CardReaderManagerBase
    {
        public KSY125CardReaderManager(string comPortName) : base(comPortName)
        {
        }

        public override void ConnectToDevice(string ComPortName)
        {
            try
            {
                base.ConnectToDevice(ComPortName);
            }
            catch (Exception ex)
            {
                // The base constructor catches this rethrow and overwrites Error with its own
                // text, so this message survives only when ConnectToDevice is called from
                // somewhere else.
                CardReaderManagerBase.Error = string.Format("Ошибка подключения считывателя! {0}", ex.Message);
                throw ex;
            }
        }

        public override string ProcessData()
        {
            try
            {
                // Takes only the bytes already buffered at call time; with none waiting the buffer
                // is empty and an empty string is returned, and a card that arrives across two
                // calls comes back in pieces.
                var readBuffer = new byte[_ComPort.BytesToRead];
                int count = _ComPort.Read(readBuffer, 0, readBuffer.Length);
                return Encoding.ASCII.GetString(readBuffer, 0, count);
            }
            catch (Exception ex)
            {
                HardwareLog.Logger.Error(string.Format("Считыватель карт KSY. Ошибка обработки данных. Текст ошибки {0}", ex.Message));
                CardReaderManagerBase.Error = string.Format("Считыватель карт KSY. Ошибка обработки данных. Текст ошибки {0}", ex.Message);
                throw ex;
            }
        }
    }
}
