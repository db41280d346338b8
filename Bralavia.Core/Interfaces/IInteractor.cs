using Bralavia.Core.UseCases.Interfaces;

namespace Bralavia.Core.Interfaces
{
    /// <summary>Use case that returns values</summary>
    public interface IInteractor<TIn, TOut>
    {
        /// <summary>Runs the use case: its values, messages and errors</summary>
        RequestResult<TOut> Execute(TIn data);
    }

    /// <summary>Use case that returns messages and errors only</summary>
    public interface IInteractor<TIn>
    {
        /// <summary>Runs the use case: its messages and errors</summary>
        RequestResult Execute(TIn data);
    }
}
