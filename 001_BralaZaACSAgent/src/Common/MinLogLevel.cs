namespace BralaZa.ACSAgent.Common
{
    /// <summary>
    /// Минимальный уровень логгирования, который будет храниться в лог файле
    /// </summary>
    public enum MinLogLevel
    {
        /// <summary>
        /// Numeric values follow declaration order: Errors is 0 and Off is 5.
        /// </summary>
        Errors,
        Warnings,
        Debug,
        Info,
        Trace,
        Off
    }
}
