using Bralavia.Core.UseCases.Interfaces;

namespace Bralavia.Core.Interfaces
{
    /// <summary>Use case that returns values</summary>
    public interface IInteractor<TIn, TOut>
    {
        RequestResult<TOut> Execute(TIn data);
    }

    /// <summary>Use case that returns messages and errors only</summary>
    public interface IInteractor<TIn>
    {
        RequestResult Execute(TIn data);
    }
}
