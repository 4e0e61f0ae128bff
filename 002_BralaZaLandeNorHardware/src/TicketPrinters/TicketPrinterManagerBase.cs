/*
 * Base for ticket printer managers: subclasses supply the printer name, and Dispose releases
 * nothing.
 */
using System;

namespace BralaZa.LandeNor.Hardware.TicketPrinters
{
    public abstract class TicketPrinterManagerBase : IDisposable
    {
        public abstract string GetPrinterName();

        public void Dispose()
        {
        }
    }
}
