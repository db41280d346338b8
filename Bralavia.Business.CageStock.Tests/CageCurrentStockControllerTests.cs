/*
 * Runs the cage stock controller end to end against a SQL Server built from the CageStock.sql
 * script. Save puts one grid row into a SaveCageCurrentStockInDto and runs SaveCageCurrentStock.
 * Stock runs GetCageCurrentStock and keeps the lines of one ISO code. The database is shared, so
 * each test uses its own ISO code.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

using Bralavia.Business.CageStock.Example;
using Bralavia.Business.CageStock.Interfaces.Dtos.In;
using Bralavia.Business.CageStock.Interfaces.Dtos.Out;
using Bralavia.Core.UseCases.Interfaces;
using SqlServerStandIn;
using Xunit;

using static Bralavia.Constants.Legacy.Cages;

namespace Bralavia.Business.CageStock.Tests
{
    /// <summary>The two jobs through the controller, on the stand-in SQL Server</summary>
    public class CageCurrentStockControllerTests
    {
        static readonly string ConnectionString = $"Data Source=127.0.0.1,{StandIn.Start(0, Path.Combine(AppContext.BaseDirectory, "CageStock.sql"))};User ID=sa;Password=standin;Encrypt=false";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh controller over
        /// the same database.
        /// </summary>
        readonly Adapters.Controllers.CageCurrentStockController controller = Program.Join(ConnectionString);

        /// <summary>
        /// The values fill the grid's columns by position, and the cashier figure is passed twice.
        /// </summary>
        RequestResult Save(CageOperationType operationType, string iso, decimal denomination, object quantity, bool cancel = false,
            int currencyType = 0, long chipId = 0, decimal amount = 0, int cashier = 0, bool chips = false, decimal curDem = 0) =>
            controller.SaveCageCurrentStock.Execute(new SaveCageCurrentStockInDto
            {
                Row = Program.Grid().Rows.Add(iso, denomination, currencyType, 2, null, "Red", "Star", chipId, null, null, quantity, amount, null, cashier, cashier, 0m),
                OperationType = operationType,
                IsCancellMovement = cancel,
                FeatureChips_IsCurrencyExchangeTypeChips = chips,
                CurDem = curDem
            });

        (decimal, decimal, int?, long?)[] Stock(string iso) => controller.GetCageCurrentStock.Execute(new GetCageCurrentStockOutDto()).Values
            .Where(line => line.IsoCode == iso).Select(line => (line.Denomination, line.Quantity, line.CurrencyType, line.ChipId)).ToArray();

        /// <summary>
        /// Inserts the chip directly, so that chip saves have a CHIPS row to match.
        /// </summary>
        static void AddChip(long id, string iso)
        {
            using var connection = new SqlConnection(ConnectionString);
            connection.Open();
            new SqlCommand($"INSERT INTO CHIPS VALUES ({id}, '{iso}', 25, 2, 'Red', 'Star')", connection).ExecuteNonQuery();
        }

        [Fact]
        public void SavedMovementComesBackFromTheGetJob()
        {
            Assert.Empty(Save(CageOperationType.FROM_BANK, "AAA", 50, 20).Errors);
            // A currency line reads back with currency type 0 and no chip id.
            Assert.Equal(new[] { (50m, 20m, (int?)0, (long?)null) }, Stock("AAA"));
        }

        [Fact]
        public void GetJobListsCurrencyAndChipsLines()
        {
            AddChip(1, "BBB");
            Save(CageOperationType.FROM_BANK, "BBB", 10, 4);
            Save(CageOperationType.FROM_BANK, "BBB", 25, 6, chipId: 1, chips: true);
            // A chip line reads back with a null currency type and its chip id, and is expected
            // after the currency line.
            Assert.Equal(new[] { (10m, 4m, (int?)0, (long?)null), (25m, 6m, null, 1) }, Stock("BBB"));
        }

        [Fact]
        public void QuantitySignFollowsOperationTypeAndCancellation()
        {
            Save(CageOperationType.FROM_BANK, "CCC", 5, 10);
            Save(CageOperationType.FROM_BANK, "CCC", 5, 3, cancel: true);
            // Cancelling FROM_BANK subtracts, so 10 - 3 = 7.
            Assert.Equal(7m, Stock("CCC")[0].Item2);
            Save(CageOperationType.TO_CASHIER, "CCC", 5, 2);
            // TO_CASHIER subtracts, so 7 - 2 = 5.
            Assert.Equal(5m, Stock("CCC")[0].Item2);
            Save(CageOperationType.TO_CASHIER, "CCC", 5, 1, cancel: true);
            // Cancelling TO_CASHIER adds back, so 5 + 1 = 6.
            Assert.Equal(6m, Stock("CCC")[0].Item2);
        }

        [Fact]
        public void FromCashierSetsTheStockOnlyWhileItEqualsTheCashierFigure()
        {
            Save(CageOperationType.FROM_BANK, "DDD", 5, 10);
            Assert.Empty(Save(CageOperationType.FROM_CASHIER, "DDD", 5, 4, cashier: 10).Errors);
            // The stock (10) equals the cashier figure (10), so it is set to 4 rather than raised
            // to 14.
            Assert.Equal(4m, Stock("DDD")[0].Item2);
            // The stock is now 4 while the cashier figure is 10, so the save returns one error
            // with code "0" and saves nothing.
            Assert.Equal("0", Assert.Single(Save(CageOperationType.FROM_CASHIER, "DDD", 5, 9, cashier: 10).Errors).Code);
            Assert.Equal(4m, Stock("DDD")[0].Item2);
        }

        [Fact]
        public void NegativeDenominationTakesTheAmountEmptyQuantityCountsAsZeroHandPaysAreCurrencyTypeZero()
        {
            // A denomination of -1 stores the amount, 125.5, as the quantity and ignores the 3.
            Save(CageOperationType.FROM_BANK, "EEE", -1, 3, amount: 125.5m);
            Save(CageOperationType.FROM_BANK, "EEE", 5, DBNull.Value, currencyType: (int)Enums.CageCurrencyType.FeatureCHIP_HandPays);
            // The empty quantity is stored as 0, and hand-pays type 1000 reads back as 0.
            Assert.Equal(new[] { (-1m, 125.5m, (int?)0, (long?)null), (5m, 0m, 0, null) }, Stock("EEE"));
        }

        [Fact]
        public void ChipsWithoutIdAreFoundByTheirDescriptionAndCurDemMinus100SavesNothing()
        {
            AddChip(2, "GGG");
            // With chip id 0, the line is expected to read back with id 2.
            Save(CageOperationType.FROM_BANK, "GGG", 25, 8, chips: true);
            // A CurDem of -100 gives one error, so the stock stays at 8 rather than 13.
            Assert.Single(Save(CageOperationType.FROM_BANK, "GGG", 25, 5, chipId: 2, chips: true, curDem: -100).Errors);
            Assert.Equal(new[] { (25m, 8m, (int?)null, (long?)2) }, Stock("GGG"));
        }

        [Fact]
        public void FailureInsideTheTransactionComesBackAsAnError()
        {
            // With no Row, the failure inside the transaction comes back as an error named after
            // the exception type.
            var result = controller.SaveCageCurrentStock.Execute(new SaveCageCurrentStockInDto());
            Assert.Equal(nameof(NullReferenceException), Assert.Single(result.Errors).Code);
            // Run disposes and clears the failed unit of work, so the next save still works.
            Assert.Empty(Save(CageOperationType.FROM_BANK, "HHH", 5, 1).Errors);
        }
    }
}
