namespace BralaZa.LandeNor.Hardware.Common
{
    /// <summary>Системы налогообложения (FiscalCheck.TaxType): 0 — не задана.</summary>
    public static class TaxType
    {
        public const int NoSet = 0;
    }

    /// <summary>Тип скидки строки чека (CheckRow.DiscountType).</summary>
    public static class DiscountType
    {
        public const int SumValue = 0;
        public const int PercentValue = 1;
    }

    /// <summary>Тип оплаты возврата (BuyReturn.PayType).</summary>
    public static class BuyReturnPayType
    {
        public const int Cash = 0;
        public const int CardOrBeznal = 1;
        public const int Credit = 2;
    }

    /// <summary>Тип чека (FiscalCheck.CheckType).</summary>
    public static class FiscalCheckType
    {
        public const int Sale = 0;
        public const int Return = 1;
    }
}

namespace BralaZa.LandeNor.Hardware.Common.Enums
{
    /// <summary>Система налогообложения: 0 — не задана.</summary>
    public static class ETaxType
    {
        public const int None = 0;
    }

    /// <summary>Тип оплаты: 0 — наличные.</summary>
    public static class EPayTypeValue
    {
        public const int CASH = 0;
    }
}
