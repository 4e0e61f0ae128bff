/*
 * Starts and stops the whole agent, and both the service and the main window call it. Start must
 * run first, and the provider it returns must be handed back to Stop. Stop then closes the TCP
 * server before disposing that provider.
 */
using BralaZa.ACSAgent.ACSProviders;
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.Helpers;
using BralaZa.ACSAgent.Log;
using BralaZa.ACSAgent.TCP;
using NLog;

namespace BralaZa.ACSAgent
{
    /// <summary>
    /// Запуск и остановка агента: настройки, журнал, сервер контроллеров и TCP сервер команд.
    /// </summary>
    public static class AgentEngine
    {
        public static ACSProviderBase Start()
        {
            SettingsHelper.InitSettings();

            // Уровни журнала берутся из настроек; окно журнала остаётся подключенным, если его
            // подключил вызывающий.
            var attachToWindow = LogManager.Configuration != null && LogManager.Configuration.FindTargetByName("consoleLogger") != null;
            ACSAgentLog.EnableLog(attachToWindow);

            ACSProviderBase provider = null;
            // Only PercoC01 gets a provider. Any other type is logged and leaves provider null,
            // yet the TCP server below still starts and Start returns null.
            switch (SettingsData.Instant.ControllersType)
            {
                case ACSControllerType.PercoC01:
                    provider = new PercoC01Provider();
                    break;

                default:
                    ACSAgentLog.Logger.Error("Тип контроллеров {0} не поддерживается!", SettingsData.Instant.ControllersType);
                    break;
            }

            // A failure to open the command port is logged, not thrown, so the agent keeps serving
            // its controllers without the TCP server.
            try
            {
                TCPServiceManager.Current.Start(SettingsData.Instant.PortForExternalTCPCommands);
            }
            catch (System.Exception ex)
            {
                ACSAgentLog.Logger.Error(ex, "Ошибка запуска TCP сервера команд!");
            }

            return provider;
        }

        public static void Stop(ACSProviderBase provider)
        {
            TCPServiceManager.Current.Stop();
            // Accepts the null provider that Start returns for an unsupported controller type.
            if (provider != null)
            {
                provider.Dispose();
            }
            ACSAgentLog.Logger.Info("Агент СКУД остановлен");
        }
    }
}
