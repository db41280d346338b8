using Bralavia.Business.CageStock.Interfaces.Dtos.In;
using Bralavia.Business.CageStock.Interfaces.Dtos.Out;
using Bralavia.Core.Interfaces;

namespace Bralavia.Business.CageStock.Interfaces.Controllers
{
    /// <summary>Controller of the cage's current stock</summary>
    public interface ICageCurrentStockController
    {
        /// <summary>Gets the cage's current stock</summary>
        IInteractor<GetCageCurrentStockOutDto, GetCageCurrentStockOutDto> GetCageCurrentStock { get; }

        /// <summary>Saves a stock movement</summary>
        IInteractor<SaveCageCurrentStockInDto> SaveCageCurrentStock { get; }
    }
}
