using System;
using System.IO;

namespace AlnoZa.Utils
{
    /// <summary>
    /// Writes each message as one line, with its time and level, to a text writer
    /// (the console, or a log file).
    /// </summary>
    public class LogWriter : ILogWriter
    {
        private readonly TextWriter writer;

        public LogWriter(TextWriter writer)
        {
            this.writer = TextWriter.Synchronized(writer);
        }

        public bool IsTraceEnabled { get { return true; } }
        public bool IsDebugEnabled { get { return true; } }
        public bool IsInfoEnabled { get { return true; } }
        public bool IsErrorEnabled { get { return true; } }

        public void Trace(string message) { Write("TRACE", message); }
        public void Debug(string message) { Write("DEBUG", message); }
        public void Info(string message) { Write("INFO", message); }
        public void Error(string message) { Write("ERROR", message); }

        private void Write(string level, string message)
        {
            writer.WriteLine("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
            writer.Flush();
        }
    }
}
