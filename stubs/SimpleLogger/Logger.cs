// Stand-in for the SimpleLogger library (not served by any package registry): the members the
// project calls. Messages go to every added handler; with none added, to <temp>/<program>.log.
using System;
using System.Collections.Generic;
using System.IO;
using SimpleLogger.Logging;
using SimpleLogger.Logging.Formatters;
using SimpleLogger.Logging.Handlers;

namespace SimpleLogger
{
    public static class Logger
    {
        public static readonly LogPublisher LoggerHandlerManager = new LogPublisher();

        public static void Log(string message) => LoggerHandlerManager.Publish(new LogMessage(DateTime.Now, "Info", message));

        public static void Log(Exception exception) => LoggerHandlerManager.Publish(new LogMessage(DateTime.Now, "Error", exception.ToString()));
    }

    namespace Logging
    {
        public class LogMessage
        {
            public LogMessage(DateTime dateTime, string level, string text) { DateTime = dateTime; Level = level; Text = text; }
            public DateTime DateTime { get; }
            public string Level { get; }
            public string Text { get; }
        }

        public interface ILoggerHandler { void Publish(LogMessage message); }

        public interface ILoggerFormatter { string ApplyFormat(LogMessage message); }

        public class LogPublisher
        {
            private readonly List<ILoggerHandler> handlers = new List<ILoggerHandler>();

            public LogPublisher AddHandler(ILoggerHandler handler)
            {
                lock (handlers) handlers.Add(handler);
                return this;
            }

            internal void Publish(LogMessage message)
            {
                lock (handlers)
                {
                    if (handlers.Count == 0)
                        handlers.Add(new FileLoggerHandler(AppDomain.CurrentDomain.FriendlyName + ".log", Path.GetTempPath(), 3, 10000000));
                    foreach (var handler in handlers)
                    {
                        try { handler.Publish(message); } catch { }
                    }
                }
            }
        }

        namespace Formatters
        {
            public class SimpleLoggerFormatter : ILoggerFormatter
            {
                public string ApplyFormat(LogMessage message) =>
                    string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", message.DateTime, message.Level, message.Text);
            }
        }

        namespace Handlers
        {
            /// <summary>Appends to directory/fileName; past maxBytes the file rolls to .1, .2 … keeping keepFiles old ones.</summary>
            public class FileLoggerHandler : ILoggerHandler
            {
                private readonly ILoggerFormatter formatter;
                private readonly string path;
                private readonly int keepFiles;
                private readonly long maxBytes;

                public FileLoggerHandler(string fileName, string directory, int keepFiles, long maxBytes)
                    : this(new SimpleLoggerFormatter(), fileName, directory, keepFiles, maxBytes) { }

                public FileLoggerHandler(ILoggerFormatter formatter, string fileName, string directory, int keepFiles, long maxBytes)
                {
                    this.formatter = formatter;
                    path = Path.Combine(directory, fileName);
                    this.keepFiles = keepFiles;
                    this.maxBytes = maxBytes;
                }

                public void Publish(LogMessage message)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (File.Exists(path) && new FileInfo(path).Length >= maxBytes) Roll();
                    File.AppendAllText(path, formatter.ApplyFormat(message) + Environment.NewLine);
                }

                private void Roll()
                {
                    File.Delete(path + "." + keepFiles);
                    for (int i = keepFiles - 1; i >= 1; i--)
                        if (File.Exists(path + "." + i)) File.Move(path + "." + i, path + "." + (i + 1));
                    if (keepFiles > 0) File.Move(path, path + ".1");
                    else File.Delete(path);
                }
            }
        }
    }
}
