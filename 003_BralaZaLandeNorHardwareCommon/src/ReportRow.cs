/*
 * Holds one report line with product, quantity and sum. ToString joins them with spaces and
 * formats the sum as currency using the current culture.
 */
using System;

namespace BralaZa.LandeNor.Hardware.Common
{
    public class ReportRow
    {
        public ReportRow()
        {
        }

        public String ProductName { get; set; }

        public Double Qty { get; set; }

        public Decimal Summ { get; set; }

        public override String ToString()
        {
            return String.Format("{0} {1} {2:C}", this.ProductName, this.Qty, this.Summ);
        }
    }
}
