namespace BralaZa.LandeNor.Hardware.Common
{
    /// <summary>
    /// Values start at 1, so a default 0 matches no member.
    /// </summary>
    public enum DiscountRuleType
    {
        /// <summary>
        /// Процент
        /// </summary>
        PERCENTAGE_TYPE_ID = 1,
        /// <summary>
        /// Сумма
        /// </summary>
        SUM_TYPE_ID = 2,
        /// <summary>
        /// Процент на счет
        /// </summary>
        PERCENTAGE_ON_ACCOUNT_ID = 3,
        /// <summary>
        /// Сумма на счет
        /// </summary>
        SUM_ON_ACCOUNT_ID = 4,
        /// <summary>
        /// Сумма начисленных бонусов за покупку
        /// </summary>
        SUM_BONUS_ON_ACCOUNT = 5,
        /// <summary>
        /// Процент начисленных бонусов за покупку
        /// </summary>
        PERCENTAGE_BONUS_ON_ACCOUNT = 6
    }
}
