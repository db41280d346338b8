/*
 * Holds one line of the cage's stock, which Program prints field by field. CurrencyType and ChipId
 * are nullable, so a line may have neither.
 */
namespace Bralavia.Business.CageStock.Interfaces.Dtos.Out
{
    /// <summary>A line of the cage's current stock</summary>
    public class GetCageCurrentStockOutDto
    {
        public string IsoCode { get; set; }

        public decimal Denomination { get; set; }

        public decimal Quantity { get; set; }

        public int? CurrencyType { get; set; }

        public long? ChipId { get; set; }
    }
}
