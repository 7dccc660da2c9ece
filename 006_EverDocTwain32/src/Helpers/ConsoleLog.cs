/*
 * Writes log messages to the console, with a color for each level. Error and fatal messages go to
 * standard error, and debug, info and warning messages go to standard out. Each level method sets
 * the foreground color and then calls Log, which writes the message, adds the exception text on
 * the next line when one is given, and resets the color. The status flags are fixed, and
 * buffering, flushing, locking and shutdown do nothing.
 */
using System;
using System.Collections.Generic;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;
using System.IO;
using System.Threading.Tasks;

namespace EverDocTwain32.Helpers
{
    internal sealed class ConsoleLog : IAbLog
    {
        public string Target { get; } = "Console";

        public AbLogStatus Status { get; } = AbLogStatus.Initialized;

        public bool IsUnlocked { get; } = true;

        public bool IsInitialized { get; } = true;

        public void Debug(object message)
        {
            // Every single-argument overload passes a null exception, so Log writes the message
            // line alone.
            Debug(message, null);
        }

        public void Debug(object message, Exception exception)
        {
            Console.ForegroundColor = ConsoleColor.Gray;
            Log(message, Console.Out, exception);
        }

        public void Error(object message)
        {
            Error(message, null);
        }

        public void Error(object message, Exception exception)
        {
            Console.ForegroundColor = ConsoleColor.DarkRed;
            Log(message, Console.Error, exception);
        }

        public void Fatal(object message)
        {
            Fatal(message, null);
        }

        public void Fatal(object message, Exception exception)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Log(message, Console.Error, exception);
        }

        public void Info(object message)
        {
            Info(message, null);
        }

        public void Info(object message, Exception exception)
        {
            // Info shows in the default colors because it resets the color instead of picking one.
            Console.ResetColor();
            Log(message, Console.Out, exception);
        }

        public void Warn(object message)
        {
            Warn(message, null);
        }

        public void Warn(object message, Exception exception)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Log(message, Console.Out, exception);
        }

        /// <summary>
        /// Every level method ends here, so the color that method set is reset after one write and
        /// does not carry into later console output.
        /// </summary>
        private static void Log(object message, TextWriter output = default, Exception exception = default)
        {
            // This fallback is used only when no writer is passed, and each level method here
            // passes one explicitly.
            output = output ?? (exception != null ? Console.Error : Console.Out);

            if (exception != null)
            {
                output.WriteLine($"{message}\n{exception}");
            }
            else
            {
                output.WriteLine(message);
            }

            Console.ResetColor();
        }

        public List<string> FetchBufferedLogItems()
        {
            // A new empty list is returned on every call, because nothing is buffered.
            return [];
        }

        public Task Flush()
        {
            return Task.CompletedTask;
        }

        public void Lock()
        {
        }

        public void Shutdown()
        {
        }

        public void Unlock()
        {
        }
    }
}
