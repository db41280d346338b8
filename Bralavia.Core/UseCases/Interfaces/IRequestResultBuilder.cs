namespace Bralavia.Core.UseCases.Interfaces
{
    /// <summary>Builder of the messages and errors of a use case</summary>
    public interface IRequestResultBuilder
    {
        /// <summary>Adds a message</summary>
        void AddMessage(string message);

        /// <summary>Adds an error with its code</summary>
        void AddMessageError(string code, string message);
    }

    /// <summary>Builder of the values, messages and errors of a use case</summary>
    public interface IRequestResultBuilder<T> : IRequestResultBuilder
    {
        /// <summary>Adds a value</summary>
        void AddValue(T value);
    }
}
