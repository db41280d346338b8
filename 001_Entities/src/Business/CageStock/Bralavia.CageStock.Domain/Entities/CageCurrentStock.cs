using Bralavia.Core.Infrastructure.DataAccess.Interfaces.Base;

namespace Bralavia.Business.CageStock.Domain.Entities
{
    public class CageCurrentStock : Model
    {
        public CageCurrentStock()
        {

        }
    }
}
