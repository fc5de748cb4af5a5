/*
 * Starts ProdLib Online as a separate process, links it to BricsCAD through a pair of named pipes
 * and carries out the inserts it asks for. Execute starts the pipe server with a WebLibInvoker,
 * launches the executable with the pipe name on its command line and parents its window to
 * BricsCAD's. Calls arriving on the pipe go through WebLibInvoker.Invoke, and insert requests are
 * queued under a lock. The Idle handler registered in the constructor takes one request per Idle
 * event. The window is hidden while a request waits and shown again once it is handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ElreRia;
using ProdLib_Common;
using SolriTia.IPCCommon;
using Application = Bricscad.ApplicationServices.Application;
using Path = System.IO.Path;

namespace ProdLib_BcadExtension
{
    /// <summary>
    /// Opens ProdLib Online beside BricsCAD, its window parented to BricsCAD's main window. The online
    /// library calls back over named pipes; its insert requests are carried out on BricsCAD's main
    /// thread, when the application is idle.
    /// </summary>
    public class WebLibCommandClass
    {
        private readonly IntPtr _mainWindowHandle;
        /// <summary>
        /// Shared between the pipe thread, which enqueues, and the Idle handler, which dequeues;
        /// every access locks the queue itself.
        /// </summary>
        private readonly Queue<InsertRequestEventArgs> _insertRequests = new Queue<InsertRequestEventArgs>();

        public IPCClientServerNamedPipe _server;
        /// <summary>
        /// Stays 0 until a process has been started.
        /// </summary>
        public int _processId = 0;
        public string _currentSoftware = "BricsCAD";
        /// <summary>
        /// Stays Zero until the window is found, and while it is Zero, ShowWebLib and HideWebLib do
        /// nothing.
        /// </summary>
        public IntPtr _webLibHwnd = IntPtr.Zero;

        public WebLibCommandClass(IntPtr mainWindowHandle)
        {
            _mainWindowHandle = mainWindowHandle;
            Application.Idle += ApplicationIdling;
        }

        public void Execute()
        {
            // A running ProdLib Online is shown again rather than started twice.
            if (_processId != 0 && IPCServerProcess.GetProcess(_processId) != null)
            {
                ShowWebLib();
                return;
            }

            BcadTools.ReadBcadVersion(out decimal cadMajor, out decimal cadMinor);
            string version = cadMinor.ToString(CultureInfo.InvariantCulture);
            // Joins software and version, lower-cased and without spaces, with a fresh GUID.
            // "BricsCAD" and 24.2 give "bricscad24.2_" followed by 32 hex digits, so each start
            // gets new pipe names.
            string hash = (_currentSoftware + version).Replace(" ", "").ToLower() + "_" + Guid.NewGuid().ToString("N");

            // Any earlier server is stopped before a new one replaces it.
            _server?.StopServer();
            // The pipe pair is named hash+"-client" and hash, and the same hash is passed to
            // ProdLib Online below.
            _server = new IPCClientServerNamedPipe(hash + "-client", hash);
            _server.RunServer(new WebLibInvoker(this), true);

            string directory = ProdLibOnlineFolderPath;
            string exePath = Path.Combine(directory, "ProdLib Online.exe");
            if (!File.Exists(exePath))
            {
                Application.ShowAlertDialog("Could not find " + exePath);
                return;
            }

            Process process = new Process();
            process.StartInfo.FileName = exePath;
            process.StartInfo.WorkingDirectory = directory;
            // Gives "BricsCAD*24.2 <hash>": software and version joined by an asterisk, then the
            // pipe name.
            process.StartInfo.Arguments = _currentSoftware + "*" + version + " " + hash;
            process.Start();
            _processId = process.Id;

            // If no handle comes back, _webLibHwnd stays Zero and the window is left unparented.
            _webLibHwnd = ProcessTools.GetWindowHandleFromProcessId(_processId, 10000);
            if (_webLibHwnd != IntPtr.Zero && _mainWindowHandle != IntPtr.Zero)
                ProcessTools.SetParentWindow(_webLibHwnd, _mainWindowHandle);
        }

        /// <summary>ProdLib Online beside the plug-in, else one folder up.</summary>
        public static string ProdLibOnlineFolderPath
        {
            get
            {
                string path = Path.Combine(ApplicationClass.AssemblyDirectory, "ProdLib.Online");
                DirectoryInfo parentDir = Directory.GetParent(ApplicationClass.AssemblyDirectory);
                // With the plug-in in <dir>, <dir>\ProdLib.Online is used if it exists, else
                // <parent of dir>\ProdLib.Online. That second path is returned even when it does
                // not exist, and Execute then reports the missing exe.
                if (!Directory.Exists(path) && parentDir != null)
                    path = Path.Combine(parentDir.FullName, "ProdLib.Online");
                return path;
            }
        }

        public void HideWebLib()
        {
            if (_webLibHwnd != IntPtr.Zero)
                ProcessTools.ShowWindow(_webLibHwnd, ProcessTools.SW_HIDE);
        }

        public void ShowWebLib()
        {
            if (_webLibHwnd != IntPtr.Zero)
                ProcessTools.ShowWindow(_webLibHwnd, ProcessTools.SW_SHOWNOACTIVATE);
        }

        /// <summary>Called on the pipe's thread: the request waits for the next Idle event.</summary>
        public void OnInsertRequested(InsertRequestEventArgs e)
        {
            // Hides the window right away on the pipe thread; ApplicationIdling shows it again
            // after handling the request.
            HideWebLib();
            lock (_insertRequests)
                _insertRequests.Enqueue(e);
        }

        private void ApplicationIdling(object sender, EventArgs e)
        {
            InsertRequestEventArgs request;
            // Only one request is taken per Idle event, and the insert runs outside the lock, so
            // the pipe thread can keep enqueueing meanwhile.
            lock (_insertRequests)
            {
                if (_insertRequests.Count == 0)
                    return;
                request = _insertRequests.Dequeue();
            }

            // Lower-cased so that ".DWG" and ".DXF" match too; every other type only raises an
            // alert.
            string extension = Path.GetExtension(request.FullFilename).ToLower();
            if (extension == ".dwg" || extension == ".dxf")
                ApplicationClass.InsertDwgAsBlock(request.FullFilename, request.SupplierGUID, request.ItemGUID, request.PropertyValueInfos, request.EnableDoNotSetCADParametersForAttachment);
            else
                Application.ShowAlertDialog("This item can not be inserted from ProdLib Online: " + Path.GetFileName(request.FullFilename));
            // Shown again after each request, whether it was inserted or refused.
            ShowWebLib();
        }
    }

    /// <summary>Handles the calls that ProdLib Online makes into BricsCAD.</summary>
    class WebLibInvoker : IPCGenericInvoker
    {
        WebLibCommandClass _commandClass;

        public WebLibInvoker(WebLibCommandClass commandClass)
        {
            _commandClass = commandClass;
        }

        public override IPCResponse Invoke(IPCCall call)
        {
            // Dispatches on the member name. An unknown name or a null argument returns a Failure
            // response with a message instead of throwing.
            switch (call.Member)
            {
                case "OnInsertRequested":
                    var insertArgs = call.Args.At(0).As<InsertRequestEventArgs>();
                    if (insertArgs == null)
                        return new IPCResponse(IPCResponse.StatusCode.Failure, null, "OnInsertRequested with null arg.");
                    _commandClass.OnInsertRequested(insertArgs);
                    return new IPCResponse();

                case "OnOpenRequested":
                    var openArgs = call.Args.At(0).As<InsertRequestEventArgs>();
                    if (openArgs == null)
                        return new IPCResponse(IPCResponse.StatusCode.Failure, null, "OnOpenRequested with null arg.");
                    // Opens the file with the shell's associated program, outside BricsCAD.
                    Process.Start(new ProcessStartInfo(openArgs.FullFilename) { UseShellExecute = true });
                    return new IPCResponse();

                default:
                    return new IPCResponse(IPCResponse.StatusCode.Failure, null, "Unsupported call type: " + call.Member);
            }
        }
    }
}
