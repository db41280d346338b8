/*
 * Gives use cases that return values a public Execute. It creates a fresh RequestResult<TOut>,
 * passes it to OnExecute as the builder, and relies on InteractorBase.Run to turn exceptions into
 * errors and to dispose the unit of work.
 */
using Bralavia.Core.Infrastructure.DataAccess.Interfaces;
using Bralavia.Core.Interfaces;
using Bralavia.Core.UseCases.Interfaces;

namespace Bralavia.Core.Infrastructure.Interactors
{
    /// <summary>Interactor that returns values</summary>
    public abstract class Interactor<TIn, TOut> : InteractorBase, IInteractor<TIn, TOut>
    {
        /// <summary>Constructor of Interactor</summary>
        protected Interactor(IUnitOfWorkFactory unitOfWorkFactory, params IRepository[] repositories) : base(unitOfWorkFactory, repositories)
        {
        }

        public RequestResult<TOut> Execute(TIn data) => Run(new RequestResult<TOut>(), result => OnExecute(data, result));

        /// <summary>The use case</summary>
        protected abstract void OnExecute(TIn data, IRequestResultBuilder<TOut> resultBuilder);
    }
}
