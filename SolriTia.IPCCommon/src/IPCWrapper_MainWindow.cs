/*
 * Acts as a proxy for a remote main window that runs in a server process identified by AppId.
 * Property setters and methods send each value as a named call through the base class helpers
 * MakeCallNoArg, MakeCallOneArg and MakeCallManyArgs. Every call is addressed by the static AppId
 * and RemoteTypeName. Only MainSupplierGUID and Cancelled read data back, by passing true and
 * unwrapping the Value of the result. Calls coming from the remote side arrive in Invoke and are
 * raised as the three local events. The static Instance holds the most recently constructed
 * wrapper, and constructing one at once sends a start notice to the remote window.
 */
using System;
using static ProdLib_Common.ConstsAndEnums;
using ElreRia;

namespace SolriTia.IPCCommon
{
    public class IPCWrapper_MainWindow: IPCWrapper
    {
        public static IPCWrapper_MainWindow Instance { get; private set; }

        /// <summary>
        /// Instance is assigned before the remote call, so it is already set even if that call
        /// throws. Constructing a second wrapper replaces the earlier reference.
        /// </summary>
        public IPCWrapper_MainWindow()
        {
            Instance = this;
            MakeCallOneArg(AppId, RemoteTypeName, "ProcessStartedFromNetCore", new IPCValue(true), false);
        }

        public CADSoftware CadSoftware
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "CadSoftware", new IPCValue(value), false); }
        }

        public decimal SoftwareVersion
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "SoftwareVersion", new IPCValue(value), false); }
        }

        public static string MainSupplierGUID
        {
            get 
            {
                // Unlike the setters, which pass false and ignore the result, this passes true and
                // reads Value. A null or non-string reply yields null rather than an exception.
                var ret = MakeCallNoArg(AppId, RemoteTypeName, "MainSupplierGUID", true).Value;
                if (ret != null && ret.IsString()) return ret.AsString();
                else return null;
            }
            set { MakeCallOneArg(AppId, RemoteTypeName, "MainSupplierGUID", new IPCValue(value), false); }
        }

        public static bool IsUpdatingFamily
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "IsUpdatingFamily", new IPCValue(value), false); }
        }

        public bool Cancelled
        {
            get
            {
                // Only a reply that is a bool holding true counts as cancelled. A null reply or
                // any other type reads as false.
                var ret = MakeCallNoArg(AppId, RemoteTypeName, "Cancelled", true).Value;
                return (ret != null && ret.IsBool() && ret.AsBool());
            }
        }

        public string PreselectedItemGUID
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "PreselectedItemGUID", new IPCValue(value), false); }
        }

        public string PreselectedLocalization
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "PreselectedLocalization", new IPCValue(value), false); }
        }

        public string PreviousHtmlFile
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "PreviousHtmlFile", new IPCValue(value), false); }
        }

        public PropertyValues UserEditedPropertyValues
        { 
            set 
            {
                var ipcValue = new IPCValue(value);
                MakeCallOneArg(AppId, RemoteTypeName, "UserEditedPropertyValues", ipcValue, false); 
            }
        }

        public CADData CadData
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "CadData", new IPCValue(value), false); }
        }

        public string UserConfigurationToLoad
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "UserConfigurationToLoad", new IPCValue(value), false); }
        }

        public static void EnqueueAction(ActionInformation ai)
        {
            MakeCallOneArg(AppId, RemoteTypeName, "EnqueueAction", new IPCValue(ai), false);
        }

        public event EventHandler<InsertRequestEventArgs> OnInsertRequested;

        public event EventHandler<CADRequestEventArgs> OnCADEXtensionRequested;

        public event EventHandler<RestartUIEventArgs> OnRestartUI;

        public UITab OverrideOpenInUITab
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "OverrideOpenInUITab", new IPCValue(value), false); }
        }

        public void Show()
        {
            MakeCallNoArg(AppId, RemoteTypeName, "Show", false);
        }

        public static bool CloseLastInstance()
        {
            // The close call and the process stop happen only when the server for AppId is
            // running. The call is sent before the stop, while the remote side can still receive
            // it. True is returned in both cases, so the result does not show whether anything was
            // closed.
            if (IPCManager.IsServerProcessRunning(AppId))
            {
                MakeCallNoArg(AppId, RemoteTypeName, "CloseLastInstance", false);
                IPCManager.StopServerProcess(AppId);
            }
            return true;
        }

        public static bool windowRunning
        {
            get
            {
                // Only the server process for AppId is checked; no call reaches the remote window.
                return IPCManager.IsServerProcessRunning(AppId);
            }
        }

        public static void UpdateExtensionCallData(string requestGUID, bool finished, string result)
        {
            var args = new IPCValues();
            // Push chains on the same collection, so the arguments are ordered requestGUID,
            // finished, result.
            args.Push(requestGUID).Push(finished).Push(result);
            MakeCallManyArgs(AppId,RemoteTypeName,"UpdateExtensionCallData",args,false);
        }





        public bool updateMode
        { set { MakeCallOneArg(AppId, RemoteTypeName, "updateMode", new IPCValue(value), false); } }

        public string updateAttachmentName
        { set { MakeCallOneArg(AppId, RemoteTypeName, "updateAttachmentName", new IPCValue(value), false); }}



        /// <summary>
        /// AppId selects the server process and RemoteTypeName the remote object. Both are mutable
        /// statics, so reassigning either one redirects every call made by every instance.
        /// </summary>
        public static string AppId = "MainWindow";

        public static string RemoteTypeName = "MainWindow";

        public StructuralTypes RevitStructuralType
        {
            set { MakeCallOneArg(AppId, RemoteTypeName, "RevitStructuralType", new IPCValue(value), false); }
        }

        /// <summary>
        /// The member name picks the event, and the first argument is converted to that event's
        /// argument type. Handlers receive this wrapper as the sender. Unknown member names and
        /// events with no subscribers are ignored, and an empty IPCResponse is returned in every
        /// case.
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
    }
}
