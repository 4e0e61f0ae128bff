namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Контроллер Sigur
    /// </summary>
    public class SigurControllerData : ACSControllerData
    {
    }
}
