using System.Collections.Generic;

namespace Bralavia.Core.UseCases.Interfaces
{
    /// <summary>Result of a use case: messages and errors</summary>
    public class RequestResult : IRequestResultBuilder
    {
        public List<string> Messages { get; } = new List<string>();

        public List<(string Code, string Message)> Errors { get; } = new List<(string Code, string Message)>();

        public void AddMessage(string message) => Messages.Add(message);

        public void AddMessageError(string code, string message) => Errors.Add((code, message));
    }

    /// <summary>Result of a use case: values, messages and errors</summary>
    public class RequestResult<T> : RequestResult, IRequestResultBuilder<T>
    {
        public List<T> Values { get; } = new List<T>();

        public void AddValue(T value) => Values.Add(value);
    }
}
