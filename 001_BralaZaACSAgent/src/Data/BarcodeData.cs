/*
 * One key row as written by AddBarcodeToDB. CheckExternalBarcode tests its date range, IsActive
 * and PassQty before letting the key pass.
 */
using System;

namespace BralaZa.ACSAgent.Data
{
    /// <summary>
    /// Ключ (штрих-код) в локальной базе
    /// </summary>
    public class BarcodeData
    {
        public string Number { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTill { get; set; }

        public bool IsActive { get; set; }

        public int PassQty { get; set; }
    }
}
