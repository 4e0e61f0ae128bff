/*
 * Holds a marking code and a sale price; the DataMember names make their JSON keys markingCode and
 * salePrice.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace BralaZa.LandeNor.Hardware.Common
{
    [DataContract]
    public class CheckMarkingCodeViaTspiotObject
    {
        [DataMember(Name = "markingCode")]
        public string MarkingCode { get; set; }

        [DataMember(Name = "salePrice")]
        public decimal SalePrice { get; set; }
    }
}
