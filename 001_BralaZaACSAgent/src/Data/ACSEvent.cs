using BralaZa.ACSAgent.Common;
using System;

namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Событие СКУД: запрос на проход, проход или отказ от прохода
    /// </summary>
    public class ACSEvent
    {
        public DateTime Date { get; set; }

        public EventType Type { get; set; }

        public Direction Direction { get; set; }

        public ACSControllerData Controller { get; set; }

        public string Barcode { get; set; }

        public int ActuatorNumber { get; set; }

        public bool IsRepass { get; set; }

        public string PersonName { get; set; }

        public string Description { get; set; }
    }
}
