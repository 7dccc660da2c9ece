/*
 * Runs a file action and retries it when it throws IOException, waiting longer after each failure
 * and logging a warning for each retry. After the last attempt fails, it logs an error and, for
 * each given path, the processes that lock it. It returns whether the action succeeded.
 */
using AbLog.Commons.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace EverDoc.Helpers
{
    public static class FileOperationHelper
    {
        public static bool PerformFileOperation(
            Action action,
            IAbLog log = null,
            string failMessage = null,
            int maxRetryCount = 5,
            params string[] logLockersForPaths)
        {
            for (int tryCount = 1; tryCount <= maxRetryCount; tryCount++)
            {
                try
                {
                    // A null action counts as success. Exceptions other than IOException are not
                    // caught and escape on the first attempt.
                    action?.Invoke();
                    return true;
                }
                catch (IOException ioEx)
                {
                    if (tryCount < maxRetryCount)
                    {
                        // The wait grows linearly: with the default of five tries, waits of 100,
                        // 200, 300 and 400 ms come before attempts two to five.
                        var delay = tryCount * 100;
                        log?.Warn($"Attempt #{tryCount} failed. Retrying in {delay}ms", ioEx);
                        Thread.Sleep(delay);
                    }
                    else
                    {
                        log?.Error(failMessage, ioEx);
                        foreach (var item in logLockersForPaths)
                        {
                            var processes = FileLockerFinder.FindLockers(item, log).Select(p => p.ProcessName);
                            log?.Warn("'" + item + "' is locked by " + string.Join(", ", processes));
                        }
                        break;
                    }
                }
            }

            return false;
        }
    }
}
