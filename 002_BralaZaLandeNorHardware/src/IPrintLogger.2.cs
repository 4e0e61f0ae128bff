namespace BralaZa.LandeNor.Hardware
{
    /// <summary>
    /// Logging contract with one method for info messages and one for error messages.
    /// </summary>
    public interface IPrintLogger
    {
        void Info(string message);
        void Error(string message);
    }
}
