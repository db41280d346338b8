using System;
using System.Data;

namespace Bralavia.Core.Infrastructure.DataAccess.Interfaces
{
    /// <summary>Creates the units of work</summary>
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork Create();
    }

    /// <summary>A connection and its transaction</summary>
    public interface IUnitOfWork : IDisposable
    {
        IDbTransaction Transaction { get; }

        void Open();

        void BeginTransaction();

        void Commit();

        void Rollback();
    }
}
