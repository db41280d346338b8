using System.Data;

using static Bralavia.Constants.Legacy.Cages;

namespace Bralavia.Business.CageStock.Interfaces.Dtos.In
{
    /// <summary>A stock movement: a row of the cage's denomination grid and its operation</summary>
    public class SaveCageCurrentStockInDto
    {
        /// <summary>Row of the denomination grid</summary>
        public DataRow Row { get; set; }

        /// <summary>Operation type</summary>
        public CageOperationType OperationType { get; set; }

        /// <summary>Closing stocks</summary>
        public bool ClosingStocks { get; set; }

        /// <summary>Cancellation of a movement</summary>
        public bool IsCancellMovement { get; set; }

        /// <summary>Chips, saved into CHIPS_STOCK</summary>
        public bool FeatureChips_IsCurrencyExchangeTypeChips { get; set; }

        /// <summary>Current denomination</summary>
        public decimal CurDem { get; set; }
    }
}
