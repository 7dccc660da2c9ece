// Stand-in for AbLog.Commons.Interfaces.IAbLog of the maker's AbLog library: a log.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AbLog.Commons.Enumerations;

namespace AbLog.Commons.Interfaces
{
    public interface IAbLog
    {
        /// <summary>Where the lines go.</summary>
        string Target { get; }

        AbLogStatus Status { get; }

        bool IsUnlocked { get; }

        bool IsInitialized { get; }

        void Debug(object message);

        void Debug(object message, Exception exception);

        void Info(object message);

        void Info(object message, Exception exception);

        void Warn(object message);

        void Warn(object message, Exception exception);

        void Error(object message);

        void Error(object message, Exception exception);

        void Fatal(object message);

        void Fatal(object message, Exception exception);

        List<string> FetchBufferedLogItems();

        Task Flush();

        void Lock();

        void Unlock();

        void Shutdown();
    }
}
