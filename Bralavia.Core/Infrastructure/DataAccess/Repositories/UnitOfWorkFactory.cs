/*
 * Each Create call gives a unit of work on a new, unopened SqlConnection built from the stored
 * connection string. The caller must call Open and then BeginTransaction before Transaction or
 * Commit can be used, and Dispose ends both.
 */
using System.Data;
using System.Data.SqlClient;

using Bralavia.Core.Infrastructure.DataAccess.Interfaces;

namespace Bralavia.Core.Infrastructure.DataAccess.Repositories
{
    /// <summary>Creates units of work on SQL Server</summary>
    public class UnitOfWorkFactory : IUnitOfWorkFactory
    {
        private readonly string connectionString;

        /// <summary>Constructor of UnitOfWorkFactory</summary>
        public UnitOfWorkFactory(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public IUnitOfWork Create() => new UnitOfWork(new SqlConnection(connectionString));
    }

    /// <summary>A connection and its transaction</summary>
    public class UnitOfWork : IUnitOfWork
    {
        private readonly IDbConnection connection;

        public IDbTransaction Transaction { get; private set; }

        /// <summary>Constructor of UnitOfWork</summary>
        public UnitOfWork(IDbConnection connection)
        {
            this.connection = connection;
        }

        public void Open() => connection.Open();

        public void BeginTransaction() => Transaction = connection.BeginTransaction();

        public void Commit() => Transaction.Commit();

        /// <summary>
        /// If no transaction was begun, this does nothing, so a failure that happens before
        /// BeginTransaction can still go through the rollback path.
        /// </summary>
        public void Rollback() => Transaction?.Rollback();

        public void Dispose()
        {
            Transaction?.Dispose();
            connection.Dispose();
        }
    }
}
