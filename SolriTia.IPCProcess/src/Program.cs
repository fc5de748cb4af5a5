using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ElreRia;
using ProdLib_Common;
using SolriTia.ClientUI;
using SolriTia.IPCCommon;

namespace SolriTia.IPCProcess
{
    /// <summary>
    /// The catalogue's process, started by IPCManager.StartServerProcess with
    /// /ClientPipe= /ServerPipe= /ClientProcessId= /ClientWindowHwnd= /App=. The pipe names are the
    /// caller's: it serves on ServerPipe and connects to ClientPipe, so this side serves on
    /// ClientPipe and sends to ServerPipe.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string arg(string name) => args.Where(a => a.StartsWith("/" + name + "=", StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(name.Length + 2)).FirstOrDefault() ?? "";

            string app = arg("App");
            if (app != IPCWrapper_MainWindow.AppId)
            {
                Console.Error.WriteLine("SolriTia.IPCProcess: unknown /App=" + app);
                return 1;
            }
            long.TryParse(arg("ClientWindowHwnd"), out long hwnd);
            IPCProcessTools.SetClientWindowHwnd((nint)hwnd);
            WatchClientProcess(arg("ClientProcessId"));

            // The server runs first, so the caller's first call can connect while the window is
            // being built; queued calls are invoked on this thread's dispatcher once it runs.
            var clientServer = new IPCClientServerNamedPipe(arg("ServerPipe"), arg("ClientPipe"));
            var invoker = new IPCGenericInvoker();
            clientServer.RunServer(invoker);
            Console.WriteLine("SolriTia.IPCProcess: serving " + app + " on pipe " + arg("ClientPipe") + ", answering on " + arg("ServerPipe"));
            try
            {
                RunMainWindow(clientServer, invoker);
                return 0;
            }
            catch (Exception ex)
            {
                CommonHelpers.WriteLogLine("SolriTia.IPCProcess: " + ex);
                Console.Error.WriteLine("SolriTia.IPCProcess: could not open the window: " + ex.Message);
                return 2;
            }
        }

        static void RunMainWindow(IPCClientServer clientServer, IPCGenericInvoker invoker)
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var window = new MainWindow();
            if (IPCProcessTools.GetClientWindowHwnd() != 0)
            {
                new WindowInteropHelper(window).Owner = IPCProcessTools.GetClientWindowHwnd();
            }
            invoker.Instances.Add(window);

            // The window's requests go back to the caller's IPCWrapper_MainWindow, which raises
            // its events of the same names.
            string remoteType = nameof(IPCWrapper_MainWindow);
            window.OnInsertRequested += (sender, e) => clientServer.Send(new IPCCall(remoteType, "OnInsertRequested", new IPCValue(e)));
            window.OnCADEXtensionRequested += (sender, e) => clientServer.Send(new IPCCall(remoteType, "OnCADEXtensionRequested", new IPCValue(e)));
            window.OnRestartUI += (sender, e) => clientServer.Send(new IPCCall(remoteType, "OnRestartUI", new IPCValue(e)));

            application.Run();
        }

        /// <summary>
        /// The process ends with the program that started it.
        /// </summary>
        static void WatchClientProcess(string processId)
        {
            if (!int.TryParse(processId, out int id))
            {
                return;
            }
            var watcher = new Thread(() =>
            {
                try
                {
                    // Polled: Mono's WaitForExit returns at once for a process that is not a child.
                    Process client = Process.GetProcessById(id);
                    while (!client.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (ArgumentException)
                {
                }
                Environment.Exit(0);
            });
            watcher.IsBackground = true;
            watcher.Start();
        }
    }
}
