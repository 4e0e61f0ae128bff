/*
 * Holds every agent setting in one shared object reached through Instant. The main window binds
 * that object to its property grid, where Category groups the entries and Browsable(false) hides
 * them. Other code reads it directly: AgentEngine takes the controller type and the TCP port, the
 * main window lists PercoControllersData, and key checks read IsMultiplyPass.
 */
using BralaZa.ACSAgent.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Настройки агента. Читаются и сохраняются SettingsHelper, редактируются в главном окне.
    /// </summary>
    public class SettingsData
    {
        /// <summary>
        /// Created once, when the type is first used, so every caller, including the property grid,
        /// reads and edits the same instance.
        /// </summary>
        private static readonly SettingsData instant = new SettingsData();

        public static SettingsData Instant
        {
            get { return instant; }
        }

        /// <summary>
        /// AgentEngine.Start creates a provider only for PercoC01. Any other value leaves the agent
        /// without one.
        /// </summary>
        [Category("Общие")]
        public ACSControllerType ControllersType { get; set; }

        [Category("Общие")]
        public CheckAccessMode HowToCheckAccess { get; set; }

        /// <summary>
        /// Passed to TCPServiceManager.Current.Start, and any exception raised there for this port
        /// is logged at startup rather than stopping the agent.
        /// </summary>
        [Category("Общие")]
        public int PortForExternalTCPCommands { get; set; }

        [Category("Общие"), DisplayName("Сетевой адрес компьютера")]
        public string SKDServerIPAdress { get; set; }

        [Category("Общие")]
        public int SKDServerPort { get; set; }

        [Category("Журнал")]
        public string LogFilePath { get; set; }

        [Category("Журнал")]
        public MinLogLevel LogToFileLevel { get; set; }

        [Category("Журнал")]
        public MinLogLevel LogToWindowLevel { get; set; }

        [Category("Внешняя система")]
        public string ACSSystemLogin { get; set; }

        [Category("Внешняя система")]
        public string ACSSystemPassword { get; set; }

        [Category("Ключи")]
        public int KeyValidPeriod { get; set; }

        [Category("Ключи")]
        public int PassQty { get; set; }

        /// <summary>
        /// When true, CheckExternalBarcode ignores PassQty, so a key passes any number of times
        /// within its date range.
        /// </summary>
        [Category("Ключи")]
        public bool IsMultiplyPass { get; set; }

        [Category("Проход")]
        public bool MarkPassWhenOpen { get; set; }

        [Category("Проход")]
        public int PassDuration { get; set; }

        [Category("Внешняя система")]
        public string CheckAccessExternalMethod { get; set; }

        [Category("Внешняя система")]
        public bool IsOnlyByReserve { get; set; }

        [Category("Проход")]
        public FaceVerificationType FaceVerificationType { get; set; }

        [Category("Внешняя система")]
        public bool IsNeedOpenedVisitToAccess { get; set; }

        [Category("Проход")]
        public bool IsAllowRepass { get; set; }

        [Category("Проход")]
        public bool IsAllowExitToAll { get; set; }

        [Category("Внешняя система")]
        public int MinSummToAllowPass { get; set; }

        [Category("Внешняя система")]
        public bool IsNeedNotToCheckScheduleOnExit { get; set; }

        [Category("Внешняя система")]
        public int ExternalApiTimeoutSec { get; set; }

        [Browsable(false)]
        public int UpdateCustomersDataInterval { get; set; }

        [Browsable(false)]
        public bool IsTransactionIdUse { get; set; }

        [Browsable(false)]
        public bool IsSaleItemIdUse { get; set; }

        [Browsable(false)]
        public bool IsSaleItemBarcodeUse { get; set; }

        [Browsable(false)]
        public DateTime UpdateClientsDate { get; set; }

        /// <summary>
        /// The lists start empty, so code that iterates them needs no null check unless null is
        /// assigned later.
        /// </summary>
        [Browsable(false)]
        public List<FrData> FrData { get; set; } = new List<FrData>();

        [Category("Список контроллеров"), DisplayName("Контроллеры Perco-C01")]
        public List<PercoC01ControllerData> PercoControllersData { get; set; } = new List<PercoC01ControllerData>();

        [Browsable(false)]
        public List<SigurControllerData> SigurControllersData { get; set; } = new List<SigurControllerData>();
    }
}
