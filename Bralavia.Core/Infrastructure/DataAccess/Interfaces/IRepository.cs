using System.Data;

namespace Bralavia.Core.Infrastructure.DataAccess.Interfaces
{
    /// <summary>Repository that works in the interactor's transaction</summary>
    public interface IRepository
    {
        /// <summary>Transaction handed on by the interactor</summary>
        IDbTransaction Transaction { get; set; }
    }
}
