namespace BralaZa.ACSAgent.Common
{
    /// <summary>
    /// Направление: на вход или на выход
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Вход
        /// </summary>
        Enter,

        /// <summary>
        /// Выход
        /// </summary>
        Exit
    }
}
