namespace Bralavia.Core.Adapters.Enums
{
    /// <summary>Enums of the log</summary>
    public static class LoggerEnums
    {
        /// <summary>Levels of the log</summary>
        public enum LevelsLog
        {
            debug,
            error
        }
    }
}
