/*
 * Defines the handler signature and arguments for a card-read event. The arguments carry the
 * source of the read and the card number, both fixed by the public constructor and read-only
 * elsewhere.
 */
using System;
using System.Runtime.InteropServices;

namespace BralaZa.LandeNor.Hardware.Common
{
    [ComVisible(false)]
    public enum Source
    {
        Local
    }

    [ComVisible(false)]
    public delegate void CardReadEventHandler(object sender, CardReadEventArgs e);
    [ComVisible(false)]
    public class CardReadEventArgs : EventArgs
    {
        public Source Source { get; private set; }
        public double CardNumber { get; private set; }
        public CardReadEventArgs(Source source, double cardNumber)
        {
            this.Source = source;
            this.CardNumber = cardNumber;
        }

        private CardReadEventArgs()
        {
        }
    }
}
