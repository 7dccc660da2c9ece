// Stand-in for AbCommons.SingleInstance of the maker's AbCommons library: lets only one instance of
// an application run and hands a second start over to the running one.
using System.Threading;
using System.Windows.Input;

namespace AbCommons
{
    public static class SingleInstance
    {
        // Held for the life of the process; while it is held, the id counts as running.
        private static Mutex _mutex;

        /// <summary>
        /// True when no other instance runs under <paramref name="applicationId"/>; this instance then
        /// runs <paramref name="showCommand"/> each time a later start asks it to show itself. False
        /// when one runs already; with <paramref name="notifyRunningInstance"/> that one is asked.
        /// </summary>
        public static bool Register(string applicationId, ICommand showCommand, bool notifyRunningInstance)
        {
            var mutex = new Mutex(true, applicationId, out var createdNew);
            var showRequest = new EventWaitHandle(false, EventResetMode.AutoReset, applicationId + ".Show");
            if (!createdNew)
            {
                mutex.Dispose();
                if (notifyRunningInstance)
                {
                    showRequest.Set();
                }
                showRequest.Dispose();
                return false;
            }

            _mutex = mutex;
            var listener = new Thread(() =>
            {
                while (showRequest.WaitOne())
                {
                    showCommand.Execute(null);
                }
            })
            {
                IsBackground = true,
                Name = applicationId + " show requests"
            };
            listener.Start();
            return true;
        }
    }
}
