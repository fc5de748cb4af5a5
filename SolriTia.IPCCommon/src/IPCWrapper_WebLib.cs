/*
 * Acts as a proxy for the SolriTiaOnline remote process in the same way as the main window
 * wrapper. The SelectionChanged setter and CloseLastInstance send named calls addressed by the
 * static AppId and RemoteTypeName, and Invoke turns incoming calls into three local events. Unlike
 * the main window wrapper, construction sends nothing to the remote side and only publishes the
 * newest instance through Instance.
 */
using System;
using ElreRia;

namespace SolriTia.IPCCommon
{
    public class IPCWrapper_WebLib : IPCWrapper
    {
        public static IPCWrapper_WebLib Instance { get; private set; }

        public IPCWrapper_WebLib()
        {
            Instance = this;
        }

        public static string AppId = "SolriTiaOnline";

        public static string RemoteTypeName = "SolriTiaOnline";

        public string SelectionChanged
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "SelectionChanged", new IPCValue(value), false); }
        }


        /// <summary>
        /// Returns true whether or not a running server was found. When one is running, the close
        /// call is sent before StopServerProcess.
        /// </summary>
        public static bool CloseLastInstance()
        {
            if (IPCManager.IsServerProcessRunning(AppId))
            {
                MakeCallNoArg(AppId, RemoteTypeName, "CloseLastInstance", false);
                IPCManager.StopServerProcess(AppId);
            }
            return true;
        }


        /// <summary>
        /// Member names not listed and events with no subscribers are ignored. The reply is always
        /// an empty IPCResponse.
        /// </summary>
        public override IPCResponse Invoke(IPCCall call)
        {
            switch (call.Member)
            {
                case "OnInsertRequested":
                    {
                        var iret = call.Args.At(0).As<InsertRequestEventArgs>();
                        if (OnInsertRequested != null) OnInsertRequested(this, iret);
                        break;
                    }
                    
                case "OnCADEXtensionRequested":
                    {
                        var iret= call.Args.At(0).As<CADRequestEventArgs>();
                        if (OnCADEXtensionRequested != null) OnCADEXtensionRequested(this, iret);
                        break;
                    }
                case "OnRestartUI":
                    {
                        var iret = call.Args.At(0).As<RestartUIEventArgs>();
                        if (OnRestartUI != null) OnRestartUI(this, iret);
                        break;
                    }
                default:
                    break;
            }

            return new IPCResponse();
        }
        public event EventHandler<InsertRequestEventArgs> OnInsertRequested;

        public event EventHandler<CADRequestEventArgs> OnCADEXtensionRequested;

        public event EventHandler<RestartUIEventArgs> OnRestartUI;
    }
}
