namespace Bralavia.Core.UseCases.Interfaces
{
    /// <summary>Builder of the messages and errors of a use case</summary>
    public interface IRequestResultBuilder
    {
        void AddMessage(string message);

        void AddMessageError(string code, string message);
    }

    /// <summary>Builder of the values, messages and errors of a use case</summary>
    public interface IRequestResultBuilder<T> : IRequestResultBuilder
    {
        void AddValue(T value);
    }
}
