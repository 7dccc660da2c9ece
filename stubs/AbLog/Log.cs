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
        private readonly long _maxFileSize;
        private readonly List<string> _heldBack = new List<string>();
        private bool _locked;
        private bool _shutDown;

        public Log(AppInformation appInformation, string version, AbLogLevel level, string logFilePath)
            : this(appInformation, version, level, logFilePath, 0)
        {
        }

        /// <summary>
        /// A file that has grown past <paramref name="maxFileSizeMegabytes"/> (0: no limit) is moved to
        /// "&lt;file&gt;.old" before the next line.
        /// </summary>
        public Log(AppInformation appInformation, string version, AbLogLevel level, string logFilePath, int maxFileSizeMegabytes)
        {
            Target = logFilePath;
            _level = (int)level;
            _maxFileSize = maxFileSizeMegabytes * 1024L * 1024L;
            Write(FatalLevel, "START", $"{appInformation?.ProductName} {appInformation?.Version.ToString("0.00", CultureInfo.InvariantCulture)} (AbCore {version}), level {level}", null);
        }

        public string Target { get; }

        public AbLogStatus Status => AbLogStatus.Initialized;

        public bool IsUnlocked
        {
            get { lock (_sync) return !_locked; }
        }

        public bool IsInitialized
        {
            get { lock (_sync) return !_shutDown; }
        }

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

        public List<string> FetchBufferedLogItems()
        {
            lock (_sync)
            {
                return new List<string>(_heldBack);
            }
        }

        /// <summary>Lines are written as they come; nothing waits.</summary>
        public Task Flush()
        {
            return Task.CompletedTask;
        }

        public void Lock()
        {
            lock (_sync)
            {
                _locked = true;
            }
        }

        public void Unlock()
        {
            lock (_sync)
            {
                _locked = false;
                WriteHeldBack();
            }
        }

        public void Shutdown()
        {
            lock (_sync)
            {
                WriteHeldBack();
                _shutDown = true;
            }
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
                if (_shutDown)
                {
                    return;
                }
                _heldBack.Add(line);
                if (!_locked)
                {
                    WriteHeldBack();
                }
            }
        }

        private void WriteHeldBack()
        {
            if (_heldBack.Count == 0)
            {
                return;
            }
            var folder = Path.GetDirectoryName(Target);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (_maxFileSize > 0 && File.Exists(Target) && new FileInfo(Target).Length > _maxFileSize)
            {
                File.Delete(Target + ".old");
                File.Move(Target, Target + ".old");
            }
            using (var stream = new FileStream(Target, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            using (var writer = new StreamWriter(stream))
            {
                foreach (var line in _heldBack)
                {
                    writer.WriteLine(line);
                }
            }
            _heldBack.Clear();
        }
    }
}
