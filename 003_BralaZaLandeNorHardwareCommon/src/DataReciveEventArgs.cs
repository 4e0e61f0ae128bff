/*
 * Defines the handler signature and arguments for a data-received event. The nullable flags let a
 * sender leave IsClose and BatteryLevel unset as null.
 */
using System;

namespace BralaZa.LandeNor.Hardware.Common
{
    public delegate void DataReciveEventHandler(object sender, DataRecivedEventArgs e);

    public class DataRecivedEventArgs : EventArgs
    {
        public string Data { get; set; }

        public int NumberLock { get; set; }

        public bool? IsClose { get; set; }

        public bool? BatteryLevel { get; set; }

        public DataRecivedEventArgs()
        {
        }
    }
}
