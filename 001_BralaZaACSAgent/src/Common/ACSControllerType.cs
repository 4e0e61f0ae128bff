namespace BralaZa.ACSAgent.Common
{
    /// <summary>
    /// Тип контроллера СКУД
    /// </summary>
    public enum ACSControllerType
    {
        //Контроллер Perco_C01
        PercoC01,

        //контроллер Sigur
        Sigur,

        //контроллер IronLogicZ-2R
        IronLogicZ2R
    }
}
