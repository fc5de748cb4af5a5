/*
 * Wraps user32 SendMessage, SetParent and ShowWindow, and finds the main window of another process
 * by id, by name or by title text. The id and name lookups poll through WaitForHandle every 100 ms
 * until a non-zero handle turns up or the timeout passes; the title lookup checks once. The
 * lookups return IntPtr.Zero when nothing is found.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ProdLib_Common
{
    /// <summary>
    /// Finds, parents, shows and messages the top-level windows of other processes (user32).
    /// </summary>
    public static class ProcessTools
    {
        /// <summary>
        /// Values for ShowWindow's nCmdShow: hide, or show without taking focus.
        /// </summary>
        public const int SW_HIDE = 0;
        public const int SW_SHOWNOACTIVATE = 4;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetParent")]
        private static extern IntPtr NativeSetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool NativeShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Sends a window message; a zero handle (no window) sends nothing.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam)
        {
            if (hWnd == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            // SendMessage returns only once the target window has handled the message.
            return NativeSendMessage(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
        }

        public static IntPtr SetParentWindow(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            return NativeSetParent(hWndChild, hWndNewParent);
        }

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            return NativeShowWindow(hWnd, nCmdShow);
        }

        /// <summary>
        /// Waits up to timeoutMilliseconds for the process to show its main window; IntPtr.Zero
        /// when it does not.
        /// </summary>
        public static IntPtr GetWindowHandleFromProcessId(int processId, int timeoutMilliseconds)
        {
            return WaitForHandle(() =>
            {
                // A new Process on each poll reads MainWindowHandle afresh rather than from an
                // object's cached value; an unknown id throws ArgumentException, which ends the
                // wait at once.
                using (Process process = Process.GetProcessById(processId))
                {
                    return process.MainWindowHandle;
                }
            }, timeoutMilliseconds);
        }

        public static IntPtr GetWindowHandleFromProcessName(string processName, int timeoutMilliseconds)
        {
            // GetProcessesByName takes the name without ".exe"; no match yields IntPtr.Zero, so
            // polling goes on.
            return WaitForHandle(() => Process.GetProcessesByName(processName).Select(p => p.MainWindowHandle).FirstOrDefault(h => h != IntPtr.Zero), timeoutMilliseconds);
        }

        public static IntPtr GetWindowHandleFromWindowTitleContains(string titlePart)
        {
            // Checks once without waiting; an empty titlePart matches the first process that has a
            // main window.
            return Process.GetProcesses()
                .Where(p => p.MainWindowHandle != IntPtr.Zero && p.MainWindowTitle.IndexOf(titlePart, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(p => p.MainWindowHandle).FirstOrDefault();
        }

        private static IntPtr WaitForHandle(Func<IntPtr> find, int timeoutMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The do-while makes at least one attempt even for a zero timeout; with 250 ms the
            // attempts fall near 0, 100 and 200 ms.
            do
            {
                try
                {
                    IntPtr handle = find();
                    if (handle != IntPtr.Zero)
                    {
                        return handle;
                    }
                }
                catch (ArgumentException)
                {
                    // the process has ended
                    return IntPtr.Zero;
                }
                Thread.Sleep(100);
            }
            while (watch.ElapsedMilliseconds < timeoutMilliseconds);
            return IntPtr.Zero;
        }
    }
}
