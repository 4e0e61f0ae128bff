/*
 * Raised by TspiotEspClient on HTTP 203 or a non-success reply, carrying the status code and raw
 * body; MarkingCheckService treats 203 as emergency mode.
 */
using System;

namespace BralaZa.LandeNor.Piot
{
    public class TspiotEspException : Exception
    {
        public int? StatusCode { get; }

        public string ResponseBody { get; }

        public TspiotEspException(string message, int? statusCode, string responseBody)
                : base(message)
        {
            StatusCode = statusCode;
            ResponseBody = responseBody;
        }
    }
}
