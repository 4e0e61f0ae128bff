/*
 * Carries the data of a single-item return: product, price, quantity, marking code, tax, payment
 * type, department, cashier and customer contacts. ToJSON turns it into JSON text. Every member
 * marked [DataMember] goes into that JSON, whether it is a public field or a property. The three
 * marking-check properties without that attribute stay out of the JSON and keep their defaults on
 * a deserialized object.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace BralaZa.LandeNor.Hardware.Common
{
    [DataContract]
    public class BuyReturn
    {
        private string fMarkingCode;

        [DataMember]
        public string CustomerEmail;
        [DataMember]
        public string CustomerPhone;

        [DataMember]
        public string ClientName;

        [DataMember]
        public Boolean IsNeedToPrint;

        public BuyReturn()
        {
            // Objects built here start in department 1. The data contract serializer skips
            // constructors, so a deserialized return whose JSON lacks Departament holds 0 instead.
            this.Departament = 1;
            TaxNumber = 0;
        }

        public Boolean IsMarkingCheckedByPmsr
        {
            get;
            set;
        }

        // Результат проверки через ТСПИОТ\HTTP
        public UInt32 OnlineValidationResult
        {
            get;
            set;
        }

        // Флаги обработки МДЛП
        public UInt32 MarkingProcessingMode
        {
            get;
            set;
        }

        [DataMember]
        public Int32 TaxType
        {
            get;
            set;
        }

        [DataMember]
        public String ProductName
        {
            get;
            set;
        }

        [DataMember]
        public Decimal Price
        {
            get;
            set;
        }

        [DataMember]
        public Double Qty
        {
            get;
            set;
        }
    
        [DataMember]
        public String MarkingCode
        {
            get { return fMarkingCode; }
            set { fMarkingCode = value; }
        }

        [DataMember]
        public Int32 PayType
        {
            get;
            set;
        }

        [DataMember]
        public Int32 Departament
        {
            get;
            set;
        }
        [DataMember]
        public Int32 TaxNumber
        {
            get;
            set;
        }

        [DataMember]
        public String CashierName
        {
            get;
            set;
        }

        [DataMember]
        public String CashierPwd
        {
            get;
            set;
        }

        public String ToJSON()
        {
            // Writes into memory and rewinds to the start so the reader sees the whole payload;
            // without the rewind ReadToEnd would return an empty string. Members come out in
            // alphabetical order, for example CashierName before ClientName.
            var stream = new MemoryStream();
            var serializer = new DataContractJsonSerializer(typeof(BuyReturn));
            serializer.WriteObject(stream, this);
            stream.Position = 0;

            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }
    }
}
