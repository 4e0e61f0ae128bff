/*
 * Defines the error event handler signature and arguments that carry a single error text.
 */
using System;

namespace BralaZa.LandeNor.Hardware.Common
{
    public delegate void ErrorHandler(object sender, ErrorDataEventArgs e);

    /// <summary>
    /// Класс для представления данных о ошибках
    /// </summary>
    public class ErrorDataEventArgs : EventArgs
    {
        private String fErrorString;
        public ErrorDataEventArgs()
        {
            // With no text supplied, the message defaults to "Unknown error!" in Russian, so this
            // constructor never leaves ErrorString null.
            this.ErrorString = "Неизвестная ошибка!";
        }

        public ErrorDataEventArgs(String er)
        {
            this.ErrorString = er;
        }

        public String ErrorString
        {
            get { return fErrorString; }
            set { fErrorString = value; }
        }


        
    }
}
