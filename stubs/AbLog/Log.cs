// Stand-in for AbLog.Log of the maker's AbLog library: a log that appends dated lines to its file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using AbCommons.Models;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;

namespace AbLog
{
    public class Log : IAbLog
    {
        private const int DebugLevel = 0, InfoLevel = 1, WarnLevel = 2, ErrorLevel = 3, FatalLevel = 4;

        private readonly object _sync = new object();
        private readonly int _level;

        public Log(AppInformation appInformation, string version, AbLogLevel level, string logFilePath)
        {
            Target = logFilePath;
            _level = (int)level;
            Write(FatalLevel, "START", $"{appInformation?.ProductName} {appInformation?.Version.ToString("0.00", CultureInfo.InvariantCulture)} (AbCore {version}), level {level}", null);
        }

        /// <summary>The last number (002 passes 50) has no meaning known from the callers; unused here.</summary>
        public Log(AppInformation appInformation, string version, AbLogLevel level, string logFilePath, int unused)
            : this(appInformation, version, level, logFilePath)
        {
        }

        public string Target { get; }

        public AbLogStatus Status => AbLogStatus.Initialized;

        public bool IsUnlocked => true;

        public bool IsInitialized => true;

        public void Debug(object message) => Write(DebugLevel, "DEBUG", message, null);

        public void Debug(object message, Exception exception) => Write(DebugLevel, "DEBUG", message, exception);

        public void Info(object message) => Write(InfoLevel, "INFO", message, null);

        public void Info(object message, Exception exception) => Write(InfoLevel, "INFO", message, exception);

        public void Warn(object message) => Write(WarnLevel, "WARN", message, null);

        public void Warn(object message, Exception exception) => Write(WarnLevel, "WARN", message, exception);

        public void Error(object message) => Write(ErrorLevel, "ERROR", message, null);

        public void Error(object message, Exception exception) => Write(ErrorLevel, "ERROR", message, exception);

        public void Fatal(object message) => Write(FatalLevel, "FATAL", message, null);

        public void Fatal(object message, Exception exception) => Write(FatalLevel, "FATAL", message, exception);

        /// <summary>Nothing is held back: every line is written as it comes, so Lock, Unlock,
        /// Shutdown and Flush have nothing to do.</summary>
        public List<string> FetchBufferedLogItems() => new List<string>();

        public Task Flush() => Task.CompletedTask;

        public void Lock()
        {
        }

        public void Unlock()
        {
        }

        public void Shutdown()
        {
        }

        private void Write(int level, string levelName, object message, Exception exception)
        {
            if (level < _level)
            {
                return;
            }
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {levelName,-5} {message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            lock (_sync)
            {
                var folder = Path.GetDirectoryName(Target);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                using (var stream = new FileStream(Target, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                using (var writer = new StreamWriter(stream))
                {
                    writer.WriteLine(line);
                }
            }
        }
    }
}
