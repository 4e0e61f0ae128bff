/*
 * An exception whose Message is always the same fixed connection-error text, however it is
 * created.
 */
using System;

namespace BralaZa.LandeNor.Hardware
{
    public class HardwareSetupException : Exception
    {
        public override string Message
        {
            get { return "Ошибка подключения оборудования!"; }
        }
    }
}
