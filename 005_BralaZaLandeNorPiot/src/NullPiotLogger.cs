/*
 * Logger that discards every message, for callers that want no output.
 */
namespace BralaZa.LandeNor.Piot
{
    public class NullPiotLogger : IPiotLogger
    {
        public void Info(string message)
        {
        }

        public void Error(string message)
        {
        }
    }
}
