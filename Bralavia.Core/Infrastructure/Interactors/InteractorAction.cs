/*
 * For use cases without values, Execute creates an empty RequestResult and OnExecute fills in its
 * messages and errors. InteractorBase.Run turns any exception into an error entry named after the
 * exception's type and then disposes the unit of work.
 */
using Bralavia.Core.Infrastructure.DataAccess.Interfaces;
using Bralavia.Core.Interfaces;
using Bralavia.Core.UseCases.Interfaces;

namespace Bralavia.Core.Infrastructure.Interactors
{
    /// <summary>Interactor that returns messages and errors only</summary>
    public abstract class InteractorAction<TIn> : InteractorBase, IInteractor<TIn>
    {
        /// <summary>Constructor of InteractorAction</summary>
        protected InteractorAction(IUnitOfWorkFactory unitOfWorkFactory, params IRepository[] repositories) : base(unitOfWorkFactory, repositories)
        {
        }

        public RequestResult Execute(TIn data) => Run(new RequestResult(), result => OnExecute(data, result));

        /// <summary>The use case</summary>
        protected abstract void OnExecute(TIn data, IRequestResultBuilder resultBuilder);
    }
}
