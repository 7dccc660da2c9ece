using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace EverDoc.Helpers
{
    /// <summary>
    /// Finds the processes that hold a file open, through the Windows Restart Manager. Where it
    /// can't be asked (another system, an error) the answer is no process.
    /// </summary>
    public static class FileLockerFinder
    {
        /// <summary>
        /// RmGetList fills this in; it starts as "no reboot needed" and is not read afterwards.
        /// </summary>
        private const int RmRebootReasonNone = 0;
        private const int CchRmMaxAppName = 255;
        private const int CchRmMaxSvcName = 63;
        private const int ErrorMoreData = 234;

        [StructLayout(LayoutKind.Sequential)]
        private struct RmUniqueProcess
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// The layout must match the native record exactly. Each name is a fixed buffer of its
        /// maximum length plus one for the terminator, so a wrong size shifts every field and entry
        /// after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RmProcessInfo
        {
            public RmUniqueProcess Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxAppName + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CchRmMaxSvcName + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, [In] RmUniqueProcess[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RmProcessInfo[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// Returns an empty list when the session, the registration or the listing fails, or when
        /// no process holds the file. The Process objects returned belong to the caller, who
        /// disposes them.
        /// </summary>
        public static List<Process> FindLockers(string path, IAbLog log)
        {
            var processes = new List<Process>();
            try
            {
                // A new key per call keeps concurrent lookups in separate sessions. A session that
                // fails to start needs no RmEndSession.
                if (RmStartSession(out uint handle, 0, Guid.NewGuid().ToString()) != 0)
                    return processes;

                try
                {
                    uint needed = 0, count = 0, rebootReasons = RmRebootReasonNone;
                    if (RmRegisterResources(handle, 1, new[] { path }, 0, null, 0, null) != 0)
                        return processes;

                    // With a zero-length buffer the call only reports how many entries are needed.
                    // ErrorMoreData means at least one locker; any other result leaves the list
                    // empty.
                    if (RmGetList(handle, out needed, ref count, null, ref rebootReasons) == ErrorMoreData)
                    {
                        var infos = new RmProcessInfo[needed];
                        // count tells RmGetList how many entries the array holds and comes back as
                        // the number it filled. Any result other than 0, such as more lockers
                        // appearing since the first call, leaves the list empty.
                        count = needed;
                        if (RmGetList(handle, out needed, ref count, infos, ref rebootReasons) == 0)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                try
                                {
                                    processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId));
                                }
                                catch (ArgumentException)
                                {
                                    // the process has ended meanwhile
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on every path once the session has started, including the early return
                    // after a failed registration.
                    RmEndSession(handle);
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Reached only when rstrtmgr.dll or one of its entry points is missing; other
                // exceptions go to the caller.
                log?.Info("Cannot look up the processes locking '" + path + "' here.");
            }

            return processes;
        }
    }
}
