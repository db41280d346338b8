using System.Collections.Generic;

using Bralavia.Business.CageStock.Domain.Entities;
using Bralavia.Business.CageStock.Interfaces.Dtos.In;
using Bralavia.Core.Infrastructure.DataAccess.Interfaces;

namespace Bralavia.Business.CageStock.Interfaces.Repositories
{
    /// <summary>Repository of the cage's current stock</summary>
    public interface ICageCurrentStockRepository : IRepository
    {
        /// <summary>Stock lines of the stored procedure CageCurrentStock</summary>
        IEnumerable<CageCurrentStock> GetCageCurrentStock();

        /// <summary>Saves a stock movement: false when no single row was saved</summary>
        bool SaveCageCurrentStock(SaveCageCurrentStockInDto saveCageCurrentStockInDto, decimal quantity, decimal cashierQuantity);
    }
}
