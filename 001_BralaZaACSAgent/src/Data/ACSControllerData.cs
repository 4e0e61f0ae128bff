/*
 * Common controller record that the controller-specific classes extend. ToString returns Name, so
 * lists and property grids show each controller by name.
 */
namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Контроллер СКУД из списка контроллеров
    /// </summary>
    public class ACSControllerData
    {
        public string Name { get; set; }

        public int PlaceId { get; set; }

        public bool IsNotNeedToProcessPass { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
