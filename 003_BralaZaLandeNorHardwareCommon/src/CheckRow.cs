/*
 * Describes one line of a fiscal check: item id and name, price before and after discount,
 * quantity and unit, discount data, department, tax, payment item sign, marking code and payment
 * flags. Data contract serialization reads and writes the [DataMember] properties, not the private
 * fields behind them. Values coming in from JSON therefore pass through the same setter checks as
 * values assigned in code. Several setters silently drop out-of-range values instead of throwing,
 * so the property keeps whatever it held before.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;


namespace BralaZa.LandeNor.Hardware.Common
{
    [DataContract]
    public class CheckRow
    {
        #region Variables
        private String fItemId;
        private String fGoodsName;
        private String fFreeField;
        private Decimal fPrice;
        private Decimal fPriceWithDiscount;
        private Double fQty;
        private String fCountUnit;
        private String fDiscountName;
        private Int32 fDiscountType;
        private Decimal fDiscountValue;
        private Int32 fDepartament;
        private Int32 fTaxNumber;
        private Double fTaxSumm;
        private Int32 fPaymentItemSign;
        private String fMarkingCode;
        private String fIndustryInfo;
        private Boolean fIsPrepay;
        private Boolean fIsCredit;
        private Boolean fIsPartialPayment;
        private Boolean fIsCreditPayment; 
        #endregion

        public CheckRow()
        {
            // Starts at -1 so an unassigned unit id differs from one explicitly set to 0. Data
            // contract deserialization does not run constructors, so a row read from JSON without
            // CountUnitId holds 0.
            CountUnitId = -1;
        }

        /// <summary>
        /// This property and the two after it carry no [DataMember]. They are left out of
        /// serialized rows and stay false or 0 after deserialization.
        /// </summary>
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
        public String ItemId
        {
            get { return fItemId; }
            set { fItemId = value; }
        }

        [DataMember]
        public String GoodsName
        {
            get { return fGoodsName; }
            set { fGoodsName = value; }
        }

        [DataMember]
        public String FreeField
        {
            get { return fFreeField; }
            set { fFreeField = value; }
        }

        [DataMember]
        public Decimal Price
        {
            get { return fPrice; }
            set 
            {
                // Negative prices are dropped: assigning -5 after 100 leaves Price at 100, while 0
                // is accepted.
                if (value >= 0)
                    fPrice = value; 
            }
        }

        [DataMember]
        public Decimal PriceWithDiscount
        {
            get { return fPriceWithDiscount; }
            set 
            {
                // Unlike Price, zero is rejected as well. Once the discounted price has been set
                // to 50, this setter cannot bring it back to 0; only a new row starts at 0.
                if (value > 0)
                    fPriceWithDiscount = value; 
            }
        }
        
        [DataMember]
        public Double Qty 
        {
            get { return fQty; }
            set
            {
                // Only positive quantities are stored. Assigning 0 or -1 keeps the earlier value,
                // so a new row reports Qty 0 until a positive value arrives.
                if (value > 0)
                    fQty = value;
            }
        }
        
        [DataMember]
        public String CountUnit
        {
            get { return fCountUnit; }
            set { fCountUnit = value; }
        }

        [DataMember]
        public Int32 CountUnitId
        {
            get;
            set;
        }

        [DataMember]
        public String DiscountName
        {
            get { return fDiscountName; }
            set { fDiscountName = value; }
        }

        [DataMember]
        public Int32 DiscountType 
        {
            get { return fDiscountType; }
            set 
            {
                // Only 0 and 1 are kept; assigning 2 leaves the previous type in place, which is 0
                // on a new row.
                if (value == 0 || value == 1)
                    fDiscountType = value;
            }
        }

        [DataMember]
        public Decimal DiscountValue 
        {
            get { return fDiscountValue; }
            set { fDiscountValue = value; }
        }

        [DataMember]
        public Int32 Departament
        {
            get
            {
                return fDepartament;
            }
            set
            {
                fDepartament = value;
            }
        }

        [DataMember]
        public Int32 TaxNumber
        {
            get { return fTaxNumber; }
            set { fTaxNumber = value; }
        }

        [DataMember]
        public Double TaxSumm
        {
            get { return fTaxSumm; }
            set { fTaxSumm = value; }
        }

        [DataMember]
        public int PaymentItemSign
        {
            get { return fPaymentItemSign; }
            set { fPaymentItemSign = value; }
        }

        [DataMember]
        public String MarkingCode
        {
            get { return fMarkingCode; }
            set { fMarkingCode = value; }
        }

        [DataMember]
        public String IndustryInfo
        {
            get { return fIndustryInfo; }
            set { fIndustryInfo = value; }
        }
        
        [DataMember]
        public Boolean IsPrepay
        {
            get { return fIsPrepay; }
            set { fIsPrepay = value; }
        }

        [DataMember]
        public Boolean IsCredit
        {
            get { return fIsCredit; }
            set { fIsCredit = value; }
        }

        [DataMember]
        public Boolean IsPartialPayment
        {
            get { return fIsPartialPayment; }
            set { fIsPartialPayment = value; }
        }

        [DataMember]
        public Boolean IsCreditPayment
        {
            get { return fIsCreditPayment; }
            set { fIsCreditPayment = value; }
        }
        
    }
}
