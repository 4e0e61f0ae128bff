/*
 * Process-wide emergency-mode flag shared by all threads; volatile so reads see the latest Enable
 * or Disable call.
 */
namespace BralaZa.LandeNor.Piot
{
    public static class EmergencyState
    {
        private static volatile bool _isEmergency;

        public static bool IsEmergency => _isEmergency;

        public static void Enable()
        {
            _isEmergency = true;
        }

        public static void Disable()
        {
            _isEmergency = false;
        }
    }
}
