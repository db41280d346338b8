using System;
using System.Data;

namespace Bralavia.Core.Infrastructure.DataAccess.Interfaces
{
    /// <summary>Creates the units of work</summary>
    public interface IUnitOfWorkFactory
    {
        /// <summary>A new unit of work on its own connection</summary>
        IUnitOfWork Create();
    }

    /// <summary>A connection and its transaction</summary>
    public interface IUnitOfWork : IDisposable
    {
        /// <summary>Transaction begun on the connection</summary>
        IDbTransaction Transaction { get; }

        /// <summary>Opens the connection</summary>
        void Open();

        /// <summary>Begins the transaction</summary>
        void BeginTransaction();

        /// <summary>Commits the transaction</summary>
        void Commit();

        /// <summary>Rolls back the transaction, where there is one</summary>
        void Rollback();
    }
}
