/*
 * Groups two cage current-stock interactors behind the controller interface: one reads the current
 * stock and one saves it. The constructor only stores the instances it is given. Callers reach the
 * interactors through these properties, and no logic runs here.
 */
using Bralavia.Business.CageStock.Interfaces.Controllers;
using Bralavia.Business.CageStock.Interfaces.Dtos.In;
using Bralavia.Business.CageStock.Interfaces.Dtos.Out;
using Bralavia.Core.Interfaces;

namespace Bralavia.Business.CageStock.Adapters.Controllers
{
    public class CageCurrentStockController : ICageCurrentStockController
    {
        /// <summary>
        /// The input and output of this interactor share one DTO type.
        /// </summary>
        public IInteractor<GetCageCurrentStockOutDto, GetCageCurrentStockOutDto> GetCageCurrentStock { get; }

        public IInteractor<SaveCageCurrentStockInDto> SaveCageCurrentStock { get; }

        public CageCurrentStockController(
            IInteractor<GetCageCurrentStockOutDto, GetCageCurrentStockOutDto> getCageCurrentStock,
            IInteractor<SaveCageCurrentStockInDto> saveCageCurrentStock
        )
        {
            GetCageCurrentStock = getCageCurrentStock;
            SaveCageCurrentStock = saveCageCurrentStock;
        }
    }
}
