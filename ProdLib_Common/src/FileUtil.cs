/*
 * Finds the processes that hold a file open by asking the Windows Restart Manager in rstrtmgr.dll.
 * WhoIsLocking opens a session, registers the one path and calls RmGetList twice: first to get the
 * count, then with an array of that size. It then turns each reported process id into a Process.
 * The private structs mirror the native declarations so that array marshals field by field, and
 * once the session has started it is ended on the way out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ProdLib_Common
{
    public static class FileUtil
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Laid out field for field like the native structure, with the names in fixed inline
        /// character buffers, so RmGetList can fill an array of it in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)] public bool bRestartable;
        }

        private const int ERROR_MORE_DATA = 234;

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// The processes that hold the file open, found with Windows' Restart Manager; empty when
        /// there are none or the Restart Manager is not there.
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            List<Process> processes = new List<Process>();
            uint handle;
            try
            {
                // A new GUID as session key keeps this session apart from others; a non-zero
                // return means no session was opened, so there is nothing to end.
                if (RmStartSession(out handle, 0, Guid.NewGuid().ToString()) != 0)
                {
                    return processes;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Without the Restart Manager library or entry point, the call reports no lockers
                // instead of throwing.
                return processes;
            }
            // The session is open from here, so the finally block ends it on every exit, including
            // the early return when registration fails.
            try
            {
                uint needed = 0, count = 0, rebootReasons = 0;
                if (RmRegisterResources(handle, 1, new[] { path }, 0, null, 0, null) != 0)
                {
                    return processes;
                }
                // With a zero count and a null array this call only asks how many: 0 means nobody
                // holds the file, and ERROR_MORE_DATA puts the number in needed.
                int result = RmGetList(handle, out needed, ref count, null, ref rebootReasons);
                if (result == ERROR_MORE_DATA)
                {
                    RM_PROCESS_INFO[] infos = new RM_PROCESS_INFO[needed];
                    // count tells the second call the array size; on return it holds how many
                    // entries were filled, which bounds the loop.
                    count = needed;
                    if (RmGetList(handle, out needed, ref count, infos, ref rebootReasons) == 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            try
                            {
                                // The caller receives these Process objects and is responsible for
                                // disposing them.
                                processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId));
                            }
                            catch (ArgumentException)
                            {
                                // the process has ended since
                            }
                        }
                    }
                }
            }
            finally
            {
                RmEndSession(handle);
            }
            return processes;
        }
    }
}
