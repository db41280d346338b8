/*
 * Holds one stock row as settable values: an ISO code, a denomination and its quantity, plus an
 * optional type and chip id.
 */
using Bralavia.Core.Infrastructure.DataAccess.Interfaces.Base;

namespace Bralavia.Business.CageStock.Domain.Entities
{
    public class CageCurrentStock : Model
    {
        public CageCurrentStock()
        {

        }

        public string IsoCode { get; set; }

        public decimal Denomination { get; set; }

        /// <summary>
        /// Decimal, so the quantity is not limited to whole numbers.
        /// </summary>
        public decimal Quantity { get; set; }

        public int? CurrencyType { get; set; }

        public long? ChipId { get; set; }
    }
}
