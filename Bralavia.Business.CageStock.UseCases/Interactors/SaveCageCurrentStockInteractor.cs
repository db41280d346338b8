/*
 * Turns a cage movement's DataRow into a signed quantity and a currency value, then passes both
 * with the DTO to the stock repository's save call inside a transaction. The columns read depend
 * on the operation type, the ClosingStocks flag and Row[1]. The sign of the quantity then depends
 * on the operation type and the cancellation flag. GetQuantity and GetRowValue read the fields,
 * turning DBNull or empty values into 0. After a successful save of an uncancelled FROM_CASHIER
 * movement, the quantity is written back into the caller's row.
 */
using System;
using System.Data;

using Bralavia.Business.CageStock.Interfaces.Dtos.In;
using Bralavia.Business.CageStock.Interfaces.Repositories;
using Bralavia.Constants.Legacy;
using Bralavia.Core.Adapters.Enums;
using Bralavia.Core.Infrastructure.DataAccess.Interfaces;
using Bralavia.Core.Infrastructure.Interactors;
using Bralavia.Core.UseCases.Interfaces;

using static Bralavia.Constants.Legacy.Cages;
using static Bralavia.Core.Adapters.Enums.LoggerEnums;

namespace Bralavia.Business.CageStock.UseCases.Interactors
{
    /// <summary>
    /// Interactor to SaveCageCurrentStock
    /// </summary>
    public class SaveCageCurrentStockInteractor : InteractorAction<SaveCageCurrentStockInDto>
    {
        /// <summary>
        /// Constructor of SaveCageCurrentStockInteractor
        /// </summary>
        /// <param name="unitOfWorkFactory">Unit Of Work Factory</param>
        /// <param name="cageCurrentStockRepository">CageCurrentStock Repository</param>
        public SaveCageCurrentStockInteractor(IUnitOfWorkFactory unitOfWorkFactory, ICageCurrentStockRepository cageCurrentStockRepository) : base(unitOfWorkFactory, cageCurrentStockRepository)
        {
        }

        /// <summary>
        /// Implementation of OnExecute method for SaveCageCurrentStockInteractor 
        /// </summary>
        /// <param name="data">Dto entry</param>
        /// <param name="resultBuilder">Builder for output message</param>
        protected override void OnExecute(SaveCageCurrentStockInDto data, IRequestResultBuilder resultBuilder)
        {
            decimal quantity = 0;
            decimal valueCurrency = 0;

            BeginTransaction();

            // Denominations from a cashier, outside stock closing, take the quantity from
            // GetQuantity and the value from column 13.
            if (data.OperationType == CageOperationType.DENOMINATIONS_FROM_CASHIER && !data.ClosingStocks)
            {
                quantity         = (decimal)GetQuantity(data.Row);
                valueCurrency    = Convert.ToDecimal(GetRowValue(data.Row[13], false));
            }
            else if ((int)(decimal)data.Row[1] < 0 && (int)(decimal)data.Row[1] != -200)
            {
                // Here Row[1] is negative but not -200, so columns 11 and 14 are read. The cast on
                // Row[1] above needs it to hold a boxed decimal, or an InvalidCastException is
                // thrown.
                quantity           = Convert.ToDecimal(GetRowValue(data.Row[11], false));
                valueCurrency      = Convert.ToDecimal(GetRowValue(data.Row[14], false));
            }
            else
            {
                // Unboxing to int needs columns 10 and 13 to hold boxed ints. Empty or DBNull
                // fields come back from GetRowValue as boxed int 0, so they pass as zero.
                quantity           = (int)GetRowValue(data.Row[10], false);
                valueCurrency      = (int)GetRowValue(data.Row[13], false);
            }

            // For remittance, chip sale/purchase, bank card and bank operations, the quantity is
            // negated only when cancelling. For TO_CASHIER, TO_CUSTOM and
            // DENOMINATIONS_FROM_CASHIER, it is negated unless cancelling; for example, 10 on an
            // uncancelled TO_CASHIER becomes -10. Every other type keeps the value as read.
            switch (data.OperationType)
            {
                case CageOperationType.TO_REMITTANCE:
                case CageOperationType.FROM_REMITTANCE:
                case CageOperationType.CHIPS_SALE_WITH_CASH_OUT:
                case CageOperationType.CHIPS_PURCHASE_WITH_CASH_IN:
                case CageOperationType.FROM_BANKCARD:
                case CageOperationType.TO_BANKCARD:
                case CageOperationType.FROM_BANK:
                case CageOperationType.TO_BANK:
                    if (data.IsCancellMovement)
                    {
                        quantity                        = quantity * -1;
                    }
                    break;
                case CageOperationType.TO_CASHIER:
                case CageOperationType.TO_CUSTOM:
                case CageOperationType.DENOMINATIONS_FROM_CASHIER:
                    if (!data.IsCancellMovement)
                    {
                        quantity = quantity * -1;
                    }
                    break;
                default:
                    break;
            }

            var result = GetRepository<ICageCurrentStockRepository>().SaveCageCurrentStock(data, quantity, valueCurrency);

            // On a false result an error entry is added and the row is left as it is. The
            // transaction is still committed below.
            if (result == false)
            {
                resultBuilder.AddMessageError("0", "");
            }
            else
            {
                resultBuilder.AddMessage("data was retrieved sucessfully");

                // Only uncancelled FROM_CASHIER movements write the quantity back into the
                // caller's DataRow: to column 14 when Row[1] is negative and not -200, otherwise
                // to column 13. FROM_CASHIER falls to the default case of the switch, so the value
                // keeps the sign it was read with.
                if (data.OperationType == CageOperationType.FROM_CASHIER && !data.IsCancellMovement)
                {
                    if ((decimal)data.Row[1] < 0 && (decimal)data.Row[1] != -200)
                    {
                        data.Row[14] = quantity;
                    }
                    else
                    {
                        data.Row[13] = quantity;
                    }
                }
            }
            CommitTransaction();
        }

        /// <summary>
        /// Get value for denominations operations
        /// </summary>
        /// <param name="Row">DataRow to get quantity and valueCurrency</param>
        /// <returns>Returns a quatity data</returns>
        private double GetQuantity(DataRow Row) 
        {
            double quantity;
            double valueCurrency;

            quantity            = Convert.ToDouble(GetRowValue(Row[10], false));
            valueCurrency       = Convert.ToDouble(GetRowValue(Row[15], false));

            // Every branch returns the Row[15] value. With Row[10]=5 and Row[15]=3, Min gives 3;
            // with Row[15]=8, Max gives 8; with equal values both are the same.
            if (valueCurrency < quantity)
            {
                return Math.Min(quantity, valueCurrency);
            }
            else if (valueCurrency == quantity)
            {
                return quantity;
            }
            else
            {
                return Math.Max(quantity, valueCurrency);
            }
        }

        // Returns the value of a DataRow field
        //
        //  INPUT:
        //      - Value of the DataRow field
        //      - Whether to return null instead of 0 when value is DBNull or empty
        //
        public Object GetRowValue(Object Value, Boolean ReturnNothing = false)
        {
            Object _alternative_value;

            _alternative_value = 0;

            if (ReturnNothing)
            {
                _alternative_value = null;
            }

            // A DBNull or empty-string field falls back to 0, or to null when ReturnNothing is
            // true. For example, "" gives boxed int 0, while "7" is returned unchanged as the
            // string.
            if (Value != DBNull.Value && !string.IsNullOrEmpty(Value.ToString()))
            {
                _alternative_value = Value;
            }

            return _alternative_value;
        }
    }
}
