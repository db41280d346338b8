/*
 * Reads and writes cage stock inside the repository's current transaction. Reading hands all the
 * work to the CageCurrentStock stored procedure. Saving works in two steps. First,
 * GetSqlSaveCageCurrentStock builds an update-or-insert batch as text, aimed at CAGE_STOCK for
 * currency or at CHIPS_STOCK for chips. Then SaveCageCurrentStock binds values taken by position
 * from the DTO's Row, plus the two quantities, as parameters and runs the batch. The same DTO
 * flags steer both steps, so the bound parameters must match the names the chosen batch uses.
 * Failures are logged and come back as false instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Business.CageStock.Domain.Entities;
using Bralavia.Business.CageStock.Interfaces.Dtos.In;
using Bralavia.Business.CageStock.Interfaces.Repositories;
using Bralavia.Core.Adapters.Enums;
using Bralavia.Core.Infrastructure.DataAccess.Repositories;
using Bralavia.Enums;
using CageOperationType = Bralavia.Constants.Legacy.Cages.CageOperationType;

namespace Bralavia.Business.CageStock.Adapters.Repositories
{
    public class CageCurrentStockRepository : Repository<CageCurrentStock>, ICageCurrentStockRepository
    {
        public IEnumerable<CageCurrentStock> GetCageCurrentStock()
        {
            Log.Write(LoggerEnums.LevelsLog.debug, "Bralavia.Business.CageStock.Adapters.Repositories.CageCurrentStockRepository - Call stored procedure CageCurrentStock");

            // The query runs on the shared Transaction, so it sees changes made earlier in that
            // same transaction.
            return DataAdapterManager.Query("CageCurrentStock", Transaction,
            CommandType.StoredProcedure);
        }

        /// <summary>
        /// Returns true only when the batch reports exactly one affected row; zero rows, an
        /// exception or an empty batch all give false. quantity is the amount to set or to add. On
        /// a non-cancelling cashier movement, cashierQuantity is the stored quantity the caller
        /// expects to find.
        /// </summary>
        public bool SaveCageCurrentStock(SaveCageCurrentStockInDto saveCageCurrentStockInDto, decimal quantity, decimal cashierQuantity)
        {
            try
            {
                // The command is enlisted on the transaction's connection, so committing or
                // rolling back stays with the caller. The casts require that transaction to be a
                // SqlTransaction. If the builder returned an empty string, ExecuteNonQuery throws,
                // and the catch below turns that into false.
                using (SqlCommand sqlCommand = new SqlCommand(GetSqlSaveCageCurrentStock(saveCageCurrentStockInDto), (SqlConnection)Transaction.Connection, (SqlTransaction)Transaction))
                {
                    // Row is read by position: 0 is the ISO code, 1 the denomination, 2 the ISO
                    // type, 3 the color, 5 the name, 6 the drawing, 7 the chip id and 14 the
                    // fallback cashier quantity. Reordering Row breaks every binding here.
                    sqlCommand.Parameters.Add("@pISOCode", SqlDbType.NVarChar, 3).Value = saveCageCurrentStockInDto.Row[0].ToString();
                    sqlCommand.Parameters.Add("@pISOType", SqlDbType.Int).Value = saveCageCurrentStockInDto.Row[2];
                    sqlCommand.Parameters.Add("@pDenomination", SqlDbType.Money).Value = saveCageCurrentStockInDto.Row[1];
                    sqlCommand.Parameters.Add("@pColor", SqlDbType.Int).Value = saveCageCurrentStockInDto.Row[3];
                    sqlCommand.Parameters.Add("@pName", SqlDbType.NVarChar, 50).Value = saveCageCurrentStockInDto.Row[5].ToString();
                    sqlCommand.Parameters.Add("@pDrawing", SqlDbType.NVarChar, 50).Value = saveCageCurrentStockInDto.Row[6].ToString();
                    // The unboxing cast needs Row[7] to hold exactly a boxed Int64; any other type
                    // throws and ends as false. A value of 0 or less binds NULL, which makes the
                    // chips batch look the chip up by its attributes instead.
                    if ((Int64)saveCageCurrentStockInDto.Row[7] > 0)
                    {
                        sqlCommand.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = saveCageCurrentStockInDto.Row[7];
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = DBNull.Value;
                    }
                    // The hand-pays chip type is stored under currency type 0. Every other type
                    // binds Row[2] as given, so its value must convert to an integer.
                    if ((CageCurrencyType)saveCageCurrentStockInDto.Row[2] == CageCurrencyType.FeatureCHIP_HandPays)
                    {
                        sqlCommand.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = 0;
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = saveCageCurrentStockInDto.Row[2].ToString();
                    }

                    // Chip quantities are truncated to int, so 12.9 becomes 12, while currency
                    // keeps the full money value.
                    if (!saveCageCurrentStockInDto.FeatureChips_IsCurrencyExchangeTypeChips)
                    {
                        sqlCommand.Parameters.Add("@pQuantity", SqlDbType.Money).Value = quantity;
                    }
                    else
                    {
                        sqlCommand.Parameters.Add("@pQuantity", SqlDbType.Int).Value = (int)quantity;
                    }

                    // Only a non-cancelling cashier movement uses @pCashierQuantity as a guard in
                    // the SQL, and it must equal the stored quantity for the UPDATE to match a
                    // row.
                    if (saveCageCurrentStockInDto.OperationType == CageOperationType.FROM_CASHIER &&
                        !saveCageCurrentStockInDto.IsCancellMovement)
                    {
                        // For ISO codes X01 and X02 the guard is bound as a truncated integer
                        // instead of as money.
                        if (saveCageCurrentStockInDto.Row[0].ToString() != "X01" &&
                            saveCageCurrentStockInDto.Row[0].ToString() != "X02")
                        {
                            sqlCommand.Parameters.Add("@pCashierQuantity", SqlDbType.Money).Value = cashierQuantity;
                        }
                        else
                        {
                            sqlCommand.Parameters.Add("@pCashierQuantity", SqlDbType.Int).Value = (int)cashierQuantity;
                        }
                    }
                    else
                    {
                        // Row[14] must hold a boxed int for this cast to succeed.
                        sqlCommand.Parameters.Add("@pCashierQuantity", SqlDbType.Int).Value = (int)saveCageCurrentStockInDto.Row[14];
                    }

                    // IF EXISTS can match a row that the guarded UPDATE then skips, so zero rows
                    // are affected. Example: stored 40, cashierQuantity 40 and quantity 35 sets
                    // the stock to 35 and returns true. If the stored value is 38, nothing changes
                    // and the method returns false.
                    if (sqlCommand.ExecuteNonQuery() != 1)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; the caller only sees false.
                Log.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Builds a T-SQL upsert batch shaped by DTO values. The chips flag picks the table,
        /// FROM_CASHIER picks replacing over adding, and FROM_CASHIER without cancellation adds the
        /// quantity guard. Returns an empty string when the chips path gets CurDem -100 or when
        /// building throws.
        /// </summary>
        private string GetSqlSaveCageCurrentStock(SaveCageCurrentStockInDto saveCageCurrentStockInDto)
        {
            StringBuilder sqlStatement = new StringBuilder();

            try
            {
                if (!saveCageCurrentStockInDto.FeatureChips_IsCurrencyExchangeTypeChips)
                {
                    // Existence is tested on ISO code, denomination and currency type only,
                    // without the quantity guard. A guard mismatch therefore never falls through
                    // to the INSERT.
                    sqlStatement.AppendLine(" IF EXISTS ( SELECT   1                                                 ");
                    sqlStatement.AppendLine("               FROM   CAGE_STOCK                                        ");
                    sqlStatement.AppendLine("              WHERE   CGS_ISO_CODE       = @pIsoCode                    ");
                    sqlStatement.AppendLine("                AND   CGS_DENOMINATION       = @pDenomination           ");
                    sqlStatement.AppendLine("                AND   CGS_CAGE_CURRENCY_TYPE = @pCurrencyType )         ");
                    sqlStatement.AppendLine("  UPDATE   CAGE_STOCK                                                   ");
                    // A cashier movement overwrites the stored quantity. Any other operation adds
                    // to it, so 100 stored plus 25 gives 125.
                    if (saveCageCurrentStockInDto.OperationType == CageOperationType.FROM_CASHIER)
                    {
                        sqlStatement.AppendLine("     SET  CGS_QUANTITY        = @pQuantity                            ");
                    }
                    else
                    {
                        sqlStatement.AppendLine("     SET  CGS_QUANTITY        = CGS_QUANTITY + @pQuantity             ");
                    }
                    sqlStatement.AppendLine("   WHERE  CGS_ISO_CODE            = @pIsoCode                           ");
                    sqlStatement.AppendLine("     AND  CGS_DENOMINATION        = @pDenomination                      ");
                    sqlStatement.AppendLine("     AND  CGS_CAGE_CURRENCY_TYPE  = @pCurrencyType                      ");

                    if (saveCageCurrentStockInDto.OperationType == CageOperationType.FROM_CASHIER &&
                        !saveCageCurrentStockInDto.IsCancellMovement)
                    {
                        sqlStatement.AppendLine("   AND  CGS_QUANTITY  = @pCashierQuantity                             ");
                    }
                    // When no row exists, @pQuantity becomes the initial stock whatever the
                    // operation type.
                    sqlStatement.AppendLine("  ELSE                                                                  ");
                    sqlStatement.AppendLine("     INSERT INTO   CAGE_STOCK                                           ");
                    sqlStatement.AppendLine("                 ( CGS_ISO_CODE                                         ");
                    sqlStatement.AppendLine("                 , CGS_DENOMINATION                                     ");
                    sqlStatement.AppendLine("                 , CGS_QUANTITY                                         ");
                    sqlStatement.AppendLine("                 , CGS_CAGE_CURRENCY_TYPE                               ");
                    sqlStatement.AppendLine("                 )                                                      ");
                    sqlStatement.AppendLine("          VALUES                                                        ");
                    sqlStatement.AppendLine("                 ( @pIsoCode                                            ");
                    sqlStatement.AppendLine("                 , @pDenomination                                       ");
                    sqlStatement.AppendLine("                 , @pQuantity                                           ");
                    sqlStatement.AppendLine("                 , @pCurrencyType                                       ");
                    sqlStatement.AppendLine("                 )                                                      ");
                }
                else
                {
                    // This value produces no batch, so SaveCageCurrentStock fails and returns
                    // false.
                    if (saveCageCurrentStockInDto.CurDem == -100)
                    {
                        return string.Empty;
                    }

                    // A positive chip id from Row[7] is used directly. Otherwise the first CHIPS
                    // row matching ISO code, denomination, color, name and drawing supplies the
                    // id.
                    sqlStatement.AppendLine("Declare @ChipId as BigInt");
                    sqlStatement.AppendLine("SET @ChipId = isNull(@pChipId, (SELECT TOP 1 CH_CHIP_ID FROM CHIPS      ");
                    sqlStatement.AppendLine("                                 WHERE CH_ISO_CODE = @pISOCode          ");
                    sqlStatement.AppendLine("                                   AND CH_DENOMINATION = @pDenomination ");
                    sqlStatement.AppendLine("                                   AND CH_COLOR = @pColor               ");
                    sqlStatement.AppendLine("                                   AND CH_NAME = @pName                 ");
                    sqlStatement.AppendLine("                                   AND CH_DRAWING = @pDrawing ))        ");

                    sqlStatement.AppendLine(" IF EXISTS ( SELECT   1                                                 ");
                    sqlStatement.AppendLine("               FROM   CHIPS_STOCK                                       ");
                    sqlStatement.AppendLine("              WHERE   CHSK_CHIP_ID   = @ChipId )                        ");
                    // Follows the same replace-or-add and guard rules as the currency branch, but
                    // keyed by chip id alone.
                    sqlStatement.AppendLine("  UPDATE   CHIPS_STOCK                                                  ");
                    if (saveCageCurrentStockInDto.OperationType == CageOperationType.FROM_CASHIER)
                    {
                        sqlStatement.AppendLine("     SET  CHSK_QUANTITY     = @pQuantity                              ");
                    }
                    else
                    {
                        sqlStatement.AppendLine("     SET  CHSK_QUANTITY     = CHSK_QUANTITY + @pQuantity              ");
                    }
                    sqlStatement.AppendLine("   WHERE  CHSK_CHIP_ID        = @ChipId                                 ");

                    if (saveCageCurrentStockInDto.OperationType == CageOperationType.FROM_CASHIER &&
                        !saveCageCurrentStockInDto.IsCancellMovement)
                    {
                        sqlStatement.AppendLine("   AND  CHSK_QUANTITY       = @pCashierQuantity                       ");
                    }
                    sqlStatement.AppendLine("  ELSE                                                                  ");
                    sqlStatement.AppendLine("     INSERT INTO   CHIPS_STOCK                                          ");
                    sqlStatement.AppendLine("                 ( CHSK_CHIP_ID                                         ");
                    sqlStatement.AppendLine("                 , CHSK_QUANTITY                                        ");
                    sqlStatement.AppendLine("                 )                                                      ");
                    sqlStatement.AppendLine("          VALUES                                                        ");
                    sqlStatement.AppendLine("                 ( @ChipId                                              ");
                    sqlStatement.AppendLine("                 , @pQuantity                                           ");
                    sqlStatement.AppendLine("                 )                                                      ");
                }


                return sqlStatement.ToString();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; the empty result then makes the save
                // fail.
                Log.Exception(ex);
            }

            return string.Empty;
        }
    }
}
