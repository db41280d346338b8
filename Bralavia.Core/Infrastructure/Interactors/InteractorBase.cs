using System;
using System.Linq;

using Bralavia.Core.Adapters;
using Bralavia.Core.Infrastructure.DataAccess.Interfaces;
using Bralavia.Core.UseCases.Interfaces;

namespace Bralavia.Core.Infrastructure.Interactors
{
    /// <summary>What the interactors share: unit of work, repositories, log and errors</summary>
    public abstract class InteractorBase
    {
        private readonly IUnitOfWorkFactory unitOfWorkFactory;
        private readonly IRepository[] repositories;
        private IUnitOfWork unitOfWork;

        /// <summary>Log</summary>
        protected Logger Log { get; } = new Logger();

        /// <summary>Constructor of InteractorBase</summary>
        protected InteractorBase(IUnitOfWorkFactory unitOfWorkFactory, params IRepository[] repositories)
        {
            this.unitOfWorkFactory = unitOfWorkFactory;
            this.repositories = repositories;
        }

        /// <summary>Opens a unit of work and hands its transaction to every repository</summary>
        protected void BeginTransaction()
        {
            unitOfWork = unitOfWorkFactory.Create();
            unitOfWork.Open();
            unitOfWork.BeginTransaction();
            foreach (var repository in repositories)
            {
                repository.Transaction = unitOfWork.Transaction;
            }
        }

        /// <summary>Commits the transaction</summary>
        protected void CommitTransaction() => unitOfWork.Commit();

        /// <summary>Repository of the given type</summary>
        protected TRepository GetRepository<TRepository>() => repositories.OfType<TRepository>().First();

        /// <summary>Runs the use case: on an exception, rolls back, logs it and returns it as an error; closes the connection</summary>
        protected TResult Run<TResult>(TResult result, Action<TResult> onExecute) where TResult : RequestResult
        {
            try
            {
                onExecute(result);
            }
            catch (Exception ex)
            {
                unitOfWork?.Rollback();
                Log.Exception(ex);
                result.AddMessageError(ex.GetType().Name, ex.Message);
            }
            finally
            {
                unitOfWork?.Dispose();
                unitOfWork = null;
            }

            return result;
        }
    }
}
