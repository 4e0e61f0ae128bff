/*
 * Adds a network address and a password to the common controller fields. MainForm shows IPAdress
 * beside each controller's connection state.
 */
namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Контроллер Perco-C01
    /// </summary>
    public class PercoC01ControllerData : ACSControllerData
    {
        public string IPAdress { get; set; }

        [System.ComponentModel.DisplayName("Пароль для СКУД")]
        public string Password { get; set; }
    }
}
