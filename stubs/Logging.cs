// Replacement for the program's logging service: each record is one time-stamped line appended
// to log.txt in the common configuration folder.
using System;
using System.IO;
using Agilent.B1500.Library;
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Logging
{
    public class LoggingServiceProvider
    {
        public ILogWriter CreateLogWriter()
        {
            return new LogWriter();
        }

        private class LogWriter : ILogWriter
        {
            private static readonly object sync = new object();

            public void Write(LogRecord record)
            {
                string directory = ServiceConfigurationDirectory.GetCommonConfigDirectory();
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + record.Text.Replace(Environment.NewLine, " ").Replace('\n', ' ');
                lock (sync)
                {
                    Directory.CreateDirectory(directory);
                    File.AppendAllText(Path.Combine(directory, "log.txt"), line + Environment.NewLine);
                }
            }

            public void Close() { }
        }
    }
}

namespace Agilent.B1500.Logging.ServiceInterface
{
    public interface ILogWriter
    {
        void Write(LogRecord record);
        void Close();
    }

    public class LogRecord
    {
        public LogRecord(NlsMessage message) : this(message.Key) { }

        public LogRecord(NlsMessage message, string stackTrace) : this(message.Key + " " + stackTrace) { }

        public LogRecord(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; private set; }
    }
}
