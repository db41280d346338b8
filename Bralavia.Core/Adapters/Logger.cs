using System;

using static Bralavia.Core.Adapters.Enums.LoggerEnums;

namespace Bralavia.Core.Adapters
{
    /// <summary>Log that writes each line, with its level, to standard error</summary>
    public class Logger
    {
        /// <summary>Writes a line at a level</summary>
        public void Write(LevelsLog level, string message) => Console.Error.WriteLine($"{level}: {message}");

        /// <summary>Writes an exception</summary>
        public void Exception(Exception exception) => Write(LevelsLog.error, exception.ToString());
    }
}
