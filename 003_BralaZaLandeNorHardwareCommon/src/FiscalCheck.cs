/*
 * Describes a whole fiscal check: its CheckRow list, check and payment types, amounts per payment
 * method, header and footer text, cashier, customer data and flags. ToJSON serializes all of it.
 * Every public field and property here is a [DataMember], so IsOfflineSale and TaxType go into the
 * JSON along with the plain fields. IsItPossibleToSendCheck reports whether any customer phone or
 * email is present.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace BralaZa.LandeNor.Hardware.Common
{
    [DataContract]
    public class FiscalCheck 
    {
        [DataMember]
        public List<CheckRow> CheckRows;
        [DataMember]
        public Boolean IsDevideBySections;
        [DataMember]
        public Int32 BarCode;
        [DataMember]
        public Int32 CheckType;
        [DataMember]
        public Decimal CashPayment;
        [DataMember]
        public Decimal CardPayment;
        [DataMember]
        public Decimal BeznalPayment;
        [DataMember]
        public Decimal DepozitPayment;
        [DataMember]
        public Decimal CreditPayment;
        [DataMember]
        public Decimal DiscountByAccountPayment;
        [DataMember]
        public Boolean IsLegosCodeFormat;
        [DataMember]
        public Int32 PayType;
        [DataMember]
        public String Header;
        [DataMember]
        public String Footer;
        [DataMember]
        public Int32 Transaction_ID;
        [DataMember] 
        public String CashierPwd;
        [DataMember]
        public String CashierName;
        [DataMember]
        public String AdditionalInfo;
        [DataMember]
        public Boolean IsOfflineSale { get; set; }
        [DataMember]
        public String CustomerEmailOrPhone;
        [DataMember]
        public String CustomerEmail;
        [DataMember]
        public String CustomerPhone;
        [DataMember]
        public Boolean IsNeedToPrint;
        [DataMember]
        public String ClientName;
        [DataMember]
        public String ClientTIN;
        [DataMember]
        public Boolean IsReprint;
        
        private int fTaxType;

        [DataMember]
        public int TaxType
        {
            get { return fTaxType; }
            set { fTaxType = value; }
        }



        /// <summary>
        /// Writes to memory, rewinds so the reader starts at the first byte, then reads the text
        /// back. A null CheckRows list is written as null, not as an empty array.
        /// </summary>
        public String ToJSON()
        {
            var stream = new MemoryStream();
            var serializer = new DataContractJsonSerializer(typeof(FiscalCheck));
            serializer.WriteObject(stream, this);
            stream.Position = 0;

            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }

        public Boolean IsItPossibleToSendCheck()
        {
            // Only CustomerPhone and CustomerEmail are tested; CustomerEmailOrPhone is ignored.
            // Phone "" with email null gives false, while any non-empty phone with email null
            // gives true.
            if (String.IsNullOrEmpty(this.CustomerPhone) && String.IsNullOrEmpty(this.CustomerEmail))
                return false;
            else
               return true;
        }

    }

}
