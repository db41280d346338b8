using System.Data;

using Bralavia.Core.Adapters;
using Bralavia.Core.Infrastructure.DataAccess.Interfaces;
using Bralavia.Core.Infrastructure.DataAccess.Interfaces.Base;

namespace Bralavia.Core.Infrastructure.DataAccess.Repositories
{
    /// <summary>Base of the repositories of an entity</summary>
    public abstract class Repository<T> : IRepository where T : Model, new()
    {
        public IDbTransaction Transaction { get; set; }

        /// <summary>Log</summary>
        protected Logger Log { get; } = new Logger();

        /// <summary>Runs commands that return entities</summary>
        protected DataAdapterManager<T> DataAdapterManager { get; } = new DataAdapterManager<T>();
    }
}
