/*
 * Wraps a marking code in a data contract so it serializes as a single MarkingCode member.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace BralaZa.LandeNor.Hardware.Common
{
    [DataContract]
    public class CheckMarkingCodeViaLocalModuleObject
    {
        [DataMember]
        public string MarkingCode;
    }
}
