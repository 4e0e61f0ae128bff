namespace BralaZa.ACSAgent.Common
{
    /// <summary>
    /// Тип события
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Запрос на проход
        /// </summary>
        RequestToCheck = 0,

        /// <summary>
        /// Проход осуществлен
        /// </summary>
        Pass = 1,

        /// <summary>
        /// В проходе отказано
        /// </summary>
        RefuseFromPass = 2
    }
}
