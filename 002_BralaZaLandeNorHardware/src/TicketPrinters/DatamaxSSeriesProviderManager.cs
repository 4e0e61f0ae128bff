/*
 * A ticket printer manager whose only specific behaviour is reporting a fixed printer name.
 */
namespace BralaZa.LandeNor.Hardware.TicketPrinters
{
    public class DatamaxSSeriesProviderManager : TicketPrinterManagerBase
    {
        public override string GetPrinterName()
        {
            return "Datamax-O'Neil ST-3210";
        }
    }
}
