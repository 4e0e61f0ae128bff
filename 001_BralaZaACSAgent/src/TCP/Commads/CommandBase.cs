/*
 * Execute surrounds each concrete command's ExecuteInternal with debug log lines naming the
 * concrete type.
 */
using BralaZa.ACSAgent.Log;
using System.Collections.Specialized;

namespace BralaZa.ACSAgent.TCP.Commads
{
    public abstract class CommandBase
    {
        public void Execute(StringDictionary parameters)
        {
            ACSAgentLog.Logger.Debug("{0} Execute ..", this.GetType().FullName);
            // An exception from ExecuteInternal propagates, skipping the "Executed" line.
            ExecuteInternal(parameters);
            ACSAgentLog.Logger.Debug("{0} Executed", this.GetType().FullName);
        }

        protected abstract void ExecuteInternal(StringDictionary parameters);
    }
}
