namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Фискальный регистратор из настроек
    /// </summary>
    public class FrData
    {
    }
}
