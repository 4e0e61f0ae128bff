/*
 * Two-level logging sink that TspiotEspClient writes requests and responses to.
 */
namespace BralaZa.LandeNor.Piot
{
    public interface IPiotLogger
    {
        void Info(string message);

        void Error(string message);
    }
}
