/*
 * Holds a cashier name, cashier password and a sum; ToJSON writes all three, nulls included. Sum
 * 250.5 with nothing else set becomes {"CashierName":null,"CashierPwd":null,"Sum":250.5}.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace BralaZa.LandeNor.Hardware.Common
{
    [DataContract]
    public class Remove
    {
        [DataMember]
        public String CashierPwd;
        [DataMember]
        public String CashierName;
        [DataMember]
        public Decimal Sum;

        public String ToJSON()
        {
            var stream = new MemoryStream();
            var serializer = new DataContractJsonSerializer(typeof(Remove));
            serializer.WriteObject(stream, this);
            stream.Position = 0;

            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }
    }
}
