/*
 * Builds the cage stock controller on a SQL Server connection, records two movements of EUR 50
 * notes, then prints the stock read back. Join creates one unit of work factory and gives it to
 * both the get and save interactors, each with its own repository. Main calls save twice through
 * the controller and get once, and prints every result's messages and errors.
 */
using System;
using System.Data;
using System.Linq;

using Bralavia.Business.CageStock.Adapters.Controllers;
using Bralavia.Business.CageStock.Adapters.Repositories;
using Bralavia.Business.CageStock.Interfaces.Dtos.In;
using Bralavia.Business.CageStock.Interfaces.Dtos.Out;
using Bralavia.Business.CageStock.UseCases.Interactors;
using Bralavia.Core.Infrastructure.DataAccess.Repositories;
using Bralavia.Core.UseCases.Interfaces;

using static Bralavia.Constants.Legacy.Cages;

namespace Bralavia.Business.CageStock.Example
{
    /// <summary>Joins the module's classes and runs its two jobs</summary>
    public static class Program
    {
        /// <summary>Setting: the stand-in SQL Server of stubs/SqlServerStandIn on this machine</summary>
        const string StandIn = "Data Source=127.0.0.1,14330;User ID=sa;Password=standin;Encrypt=false";

        /// <summary>The controller, joined to its interactors, repositories and unit of work factory</summary>
        public static CageCurrentStockController Join(string connectionString)
        {
            // Both interactors draw their units of work from this one factory, so they reach the
            // same database through the same connection string.
            var unitOfWorkFactory = new UnitOfWorkFactory(connectionString);
            return new CageCurrentStockController(
                new GetCageCurrentStockInteractor(unitOfWorkFactory, new CageCurrentStockRepository()),
                new SaveCageCurrentStockInteractor(unitOfWorkFactory, new CageCurrentStockRepository()));
        }

        /// <summary>The cage's denomination grid: 0 ISO code, 1 denomination, 2 currency type, 3 colour, 5 name, 6 drawing,
        /// 7 chip id, 10 quantity, 11 amount, 13 and 14 the cashier's figures, 15 value</summary>
        public static DataTable Grid()
        {
            var grid = new DataTable();
            // Sixteen columns whose types follow the index list above, added without names.
            foreach (var type in new[] { typeof(string), typeof(decimal), typeof(int), typeof(int), typeof(object), typeof(string), typeof(string), typeof(long),
                typeof(object), typeof(object), typeof(int), typeof(decimal), typeof(object), typeof(int), typeof(int), typeof(decimal) })
                grid.Columns.Add(null, type);
            return grid;
        }

        static void Main(string[] args)
        {
            var controller = Join(args.Length > 0 ? args[0] : StandIn);
            var grid = Grid();
            // Each movement adds a fresh row to the same grid, and only the quantity at index 10
            // differs: 20 from the bank, then 5 to the cashier.
            foreach (var (operationType, quantity) in new[] { (CageOperationType.FROM_BANK, 20), (CageOperationType.TO_CASHIER, 5) })
                Print($"{operationType} {quantity} x EUR 50", controller.SaveCageCurrentStock.Execute(new SaveCageCurrentStockInDto
                {
                    Row = grid.Rows.Add("EUR", 50m, 0, 0, null, "", "", 0L, null, null, quantity, 0m, null, 0, 0, 0m),
                    OperationType = operationType
                }));
            var stock = controller.GetCageCurrentStock.Execute(new GetCageCurrentStockOutDto());
            Print("Stock", stock);
            foreach (var line in stock.Values)
                Console.WriteLine($"  {line.IsoCode} {line.Denomination} x {line.Quantity} (currency type {line.CurrencyType}, chip {line.ChipId})");
        }

        /// <summary>
        /// Messages come first, then each error as "error code message", all joined by semicolons;
        /// a result with neither prints just the title.
        /// </summary>
        static void Print(string title, RequestResult result) =>
            Console.WriteLine($"{title}: {string.Join("; ", result.Messages.Concat(result.Errors.Select(error => $"error {error.Code} {error.Message}")))}");
    }
}
