using System.Data;

using static Bralavia.Constants.Legacy.Cages;

namespace Bralavia.Business.CageStock.Interfaces.Dtos.In
{
    /// <summary>A stock movement: a row of the cage's denomination grid and its operation</summary>
    public class SaveCageCurrentStockInDto
    {
        public DataRow Row { get; set; }

        public CageOperationType OperationType { get; set; }

        public bool ClosingStocks { get; set; }

        public bool IsCancellMovement { get; set; }

        public bool FeatureChips_IsCurrencyExchangeTypeChips { get; set; }

        public decimal CurDem { get; set; }
    }
}
