namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Ответ внешней системы на запрос проверки доступа
    /// </summary>
    public class CheckAssessResponseFromExternalApiData
    {
        public bool CheckResult { get; set; }

        public string DenyReason { get; set; }

        public int SaledServiceId { get; set; }

        public int PlaceId { get; set; }

        public ACSControllerData Controller { get; set; }
    }
}
