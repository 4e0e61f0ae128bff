/*
 * Shares one static NLog logger named LandeNor across the hardware code; LogMessage writes at Info
 * level.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace BralaZa.LandeNor.Hardware
{
    public class HardwareLog
    {
        
        public static Logger Logger = LogManager.GetLogger("LandeNor");

        public void LogMessage(string message)
        {
            Logger.Info(message);
        }
  

    }
}
