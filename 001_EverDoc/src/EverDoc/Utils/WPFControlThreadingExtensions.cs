/*
 * Runs an action on a Dispatcher's thread, synchronously through Invoke at the given priority when
 * called from another thread, or directly when already on it.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Everdoc.Utils
{
    public static class WPFControlThreadingExtensions
    {
        public static void InvokeIfRequired(this Dispatcher disp, Action action,
           DispatcherPriority priority)
        {
            if (disp.Thread != Thread.CurrentThread)
            {
                disp.Invoke(priority, action);
            }
            else
                action();
        }
    }
}
