/*
 * Runs the agent as a Windows service. OnStart starts the engine and keeps the provider it
 * returns, and OnStop passes that same provider back for shutdown and then drops it.
 */
using BralaZa.ACSAgent.ACSProviders;
using System.ServiceProcess;

namespace BralaZa.ACSAgent
{
    /// <summary>
    /// Служба Windows агента СКУД
    /// </summary>
    public class ACSAgentService : ServiceBase
    {
        private ACSProviderBase provider;

        public ACSAgentService()
        {
            ServiceName = "ACSAgentService";
        }

        protected override void OnStart(string[] args)
        {
            provider = AgentEngine.Start();
        }

        protected override void OnStop()
        {
            AgentEngine.Stop(provider);
            provider = null;
        }
    }
}
