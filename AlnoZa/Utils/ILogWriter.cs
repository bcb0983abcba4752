namespace AlnoZa.Utils
{
    /// <summary>
    /// The log that the applications and libraries write to.
    /// </summary>
    public interface ILogWriter
    {
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Error(string message);

        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsErrorEnabled { get; }
    }
}
