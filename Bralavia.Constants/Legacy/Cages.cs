/*
 * Holds the cage's constants, here the operation types that a stock movement carries.
 */
namespace Bralavia.Constants.Legacy
{
    /// <summary>Constants of the cage</summary>
    public static class Cages
    {
        /// <summary>Types of the cage's operations</summary>
        public enum CageOperationType
        {
            /// <summary>
            /// Values count up from 0 in this order, so reordering the members changes them.
            /// </summary>
            TO_CASHIER,
            TO_CUSTOM,
            TO_BANK,
            TO_BANKCARD,
            TO_REMITTANCE,
            FROM_BANK,
            FROM_BANKCARD,
            FROM_REMITTANCE,
            FROM_CASHIER,
            DENOMINATIONS_FROM_CASHIER,
            CHIPS_SALE_WITH_CASH_OUT,
            CHIPS_PURCHASE_WITH_CASH_IN
        }
    }
}
