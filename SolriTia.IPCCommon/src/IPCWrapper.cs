/*
 * Runs method, property and field calls in a helper process over a pair of named pipes, passing
 * calls and results as line-delimited JSON. IPCManager keeps one helper process and one
 * IPCClientServer per app id. Starting a helper creates two pipe names and launches the executable
 * with them; this side then connects as client to one pipe and hosts the other. Send writes a
 * request and, when a reply is wanted, tags it with a guid and polls with guid-only requests until
 * the peer has a result. On the receiving side a background task only queues incoming calls, while
 * a dispatcher timer dequeues them, runs them through IPCGenericInvoker and stores results by guid
 * for the polls.
 */
using ProdLib_Common;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using System.Threading;
using ElreRia;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace SolriTia.IPCCommon
{
    /// <summary>
    /// Wraps one argument or result as an untyped object. The Is and As pairs are plain type tests
    /// and casts, so an As call on a mismatched value throws InvalidCastException, except AsString,
    /// which returns null.
    /// </summary>
    public class IPCValue
    {
        public IPCValue(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Leaves Value null; IPCSerialization's converter creates values this way and fills Value
        /// afterwards.
        /// </summary>
        public IPCValue()
        {
        }

        public bool IsString()
        {
            return Value is string;
        }

        public bool IsDouble()
        {
            return Value is double;
        }

        public bool IsLong()
        {
            return Value is int;
        }

        public bool IsBool()
        {
            return Value is bool;
        }

        public bool Is<T>()
        {
            return Value is T;
        }

        public string AsString()
        {
            return Value as string;
        }

        public double AsDouble()
        {
            return (Double)Value;
        }

        public long AsLong()
        {
            return (int)Value;
        }

        public bool AsBool()
        {
            return (bool)Value;
        }

        public T As<T>()
        {
            return (T)Value;
        }

        public object Value { get; set; }

        public object AsObject()
        {
            return Value;
        }

    }

    /// <summary>
    /// Ordered argument list for an IPCCall; position i here is matched to parameter i of the
    /// target method.
    /// </summary>
    public class IPCValues
    {
        public IList<IPCValue> Values { get; set; } = new List<IPCValue>();

        public IPCValues()
        {

        }

        public int Count => Values.Count;

        public IPCValue At(int i)
        {
            return Values[i];
        }

        /// <summary>
        /// Unwraps each IPCValue into a plain object array in the same order, the form that
        /// reflection Invoke and the argument-count check in IPCGenericInvoker use.
        /// </summary>
        public object[] ToArray()
        {
            object[] rv = new object[Values.Count];
            for (int i = 0; i < Values.Count; i++)
                rv[i] = Values[i].AsObject();
            return rv;
        }

        /// <summary>
        /// Returns this so arguments can be chained, e.g. new IPCValues().Push(1).Push("a") gives
        /// Count 2.
        /// </summary>
        public IPCValues Push(object value)
        {
            Values.Add(new IPCValue(value));
            return this;
        }

    }

    /// <summary>
    /// Names a member to reach on the receiving side: Type is matched against a type's simple Name
    /// and Member against a method, property or field name there.
    /// </summary>
    public class IPCCall
    {
        /// <summary>
        /// args may be left null here, while the other constructors always set an empty or
        /// one-element list.
        /// </summary>
        public IPCCall(string type, string member, IPCValues args = null)
        {
            Type = type;
            Member = member;
            Args = args;
        }

        /// <summary>
        /// Copies the wrapped object into a fresh one-element list instead of storing arg itself.
        /// </summary>
        public IPCCall(string type, string member, IPCValue arg)
        {
            Type = type;
            Member = member;
            Args = new IPCValues().Push(arg.AsObject());
        }

        public IPCCall(string type, string member)
        {
            Type = type;
            Member = member;
            Args = new IPCValues();
        }

        public IPCCall()
        {
            Args = new IPCValues();
        }

        public string Type { get; set; }

        public string Member { get; set; }

        public IPCValues Args { get; set; }

        public override string ToString()
        {
            return $"Type={Type}, Member={Member}, Args={Args?.ToString()}";
        }
    }

    /// <summary>
    /// Result of one invoked call; a Failure status carries ErrorMessage, which the sender's
    /// SendImpl turns into an exception.
    /// </summary>
    public class IPCResponse
    {
        public IPCResponse(object value)
        {
            Status = StatusCode.OK;
            Value = new IPCValue(value);
            ErrorMessage = "";
        }

        public IPCResponse(StatusCode status, object value, string errorMessage = "")
        {
            Status = status;
            Value = new IPCValue(value);
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Used by the JSON deserializer; Value and ErrorMessage start null and are filled from the
        /// message.
        /// </summary>
        public IPCResponse()
        {
            Status = StatusCode.OK;
            Value = null;
            ErrorMessage = null;
        }

        public IPCValue Value { get; set; }

        public StatusCode Status { get; set; }

        public enum StatusCode
        {
            OK = 0,
            Failure = 1,
        }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Guid and Call together choose the request kind: Call set with an empty Guid is
    /// fire-and-forget, Call set with a Guid asks the peer to keep the result, and Call null with a
    /// Guid polls for that kept result.
    /// </summary>
    public class IPCRequest
    {
        public string Guid { get; set; }

        public IPCCall Call { get; set; }

        public override string ToString()
        {
            return $"Guid={Guid}, Call: {Call?.ToString()}";
        }
    }

    public static class IPCManager
    {
        /// <summary>
        /// The flag file is read only on the first call; after that DoWriteIPCLog_Read stays true,
        /// so creating or deleting the file later changes nothing until the process restarts. Each
        /// line is prefixed with the process name and managed thread id, e.g. "(App/7) IPC: Send:
        /// Foo", and DoWritePerfLog is passed to WriteLogLine as its last argument.
        /// </summary>
        public static void WritePerfLog(string msg)
        {
            if (!DoWriteIPCLog_Read)
            {
                DoWriteIPCLog_Read = true;
                var flagFile = FileHelpers.PathCombine(CommonHelpers.GetDataFolderPath(CommonHelpers.EDataFolder.Common), "DoWriteIPCLog");
                if (File.Exists(flagFile))
                    DoWritePerfLog = true;
            }
            msg = $"({Process.GetCurrentProcess().ProcessName}/{Thread.CurrentThread.ManagedThreadId}) {msg}";
            CommonHelpers.WriteLogLine(msg, true, "IPC", DoWritePerfLog);
        }
        /// <summary>
        /// Set on the first WritePerfLog call so the flag file is checked once per process.
        /// </summary>
        public static bool DoWriteIPCLog_Read = false;
        public static bool DoWritePerfLog = false;

        /// <summary>
        /// One entry per app id: the launched helper process and the pipe pair connected to it.
        /// </summary>
        class RemoteApp
        {
            public IPCServerProcess _process;

            public IPCClientServer _clientServer;
        }

        /// <summary>
        /// Entries are added by StartServerProcess and removed only by StopServerProcess.
        /// </summary>
        static Dictionary<string, RemoteApp> _remoteApps = new Dictionary<string, RemoteApp>();

        /// <summary>
        /// With startIfNotRunning true this goes through StartServerProcess on every call, which
        /// scans the running processes each time; null is returned only when no entry exists for
        /// appId.
        /// </summary>
        public static IPCClientServer GetClientServer(string appId, bool startIfNotRunning = true)
        {
            if (startIfNotRunning)
                StartServerProcess(appId);

            if (_remoteApps.TryGetValue(appId, out var ra))
                return ra._clientServer;
            return null;
        }

        public static bool IsServerProcessRunning(string appId)
        {
            if (_remoteApps.TryGetValue(appId, out var ra))
            {
                if (ra._process != null && ra._process.IsRunning())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Can be called repeatedly for the same id: the entry and IPCServerProcess are created on
        /// first use, and the process is launched only when it is not running. Each launch also
        /// creates a new IPCClientServerNamedPipe, because Start produces fresh pipe names.
        /// </summary>
        public static void StartServerProcess(string appId)
        {
            if (!_remoteApps.ContainsKey(appId))
                _remoteApps.Add(appId, new RemoteApp());
            var ra = _remoteApps[appId];

            if (ra._process == null)
                ra._process = new IPCServerProcess();
            if (!ra._process.IsRunning())
            {
                ra._process.Start(appId);
                ra._clientServer = new IPCClientServerNamedPipe(ra._process.ClientPipe, ra._process.ServerPipe);
            }

            // The local receive side is started only for the two app ids below; for any other id
            // no receive loop runs for calls coming from that helper.
            if (!ra._clientServer.IsServerRunning())
            {
                if (appId == IPCWrapper_WebLib.AppId)
                {
                    ra._clientServer.RunServer(IPCWrapper_WebLib.Instance);
                }
                else if (appId == "MainWindow")
                {
                    ra._clientServer.RunServer(IPCWrapper_MainWindow.Instance);
                }
            }
        }

        /// <summary>
        /// Keys are copied first because StopServerProcess removes entries, and removing from a
        /// Dictionary while enumerating it throws InvalidOperationException.
        /// </summary>
        public static void StopAllServerProcesses()
        {
            var appIds = new HashSet<string>();

            foreach (var kv in _remoteApps)
                appIds.Add(kv.Key);

            foreach (var appId in appIds)
                StopServerProcess(appId);
        }

        /// <summary>
        /// Closes the helper, then drops its pipe pair and removes the entry, so the next
        /// StartServerProcess for this id launches a new process with new pipes.
        /// </summary>
        public static void StopServerProcess(string appId)
        {
            if (_remoteApps.TryGetValue(appId, out var ra))
            {
                if (ra._process != null)
                {
                    ra._process.Stop();
                    ra._process = null;

                    if (ra._clientServer != null)
                    {
                        if (ra._clientServer.IsServerRunning())
                            ra._clientServer.StopServer();
                        ra._clientServer = null;
                    }
                }

                _remoteApps.Remove(appId);
            }
        }

        public static IPCServerProcess GetServerProcess(string appId)
        {
            if (_remoteApps.TryGetValue(appId, out var ra))
                return ra._process;
            return null;
        }
    }

    /// <summary>
    /// Resolves an IPCCall by reflection against registered instances or a static type and runs the
    /// matching member.
    /// </summary>
    public class IPCGenericInvoker
    {
        public IList<object> Instances { get; } = new List<object>();

        /// <summary>
        /// Tries candidates in order: index -1 is a static lookup through Type.GetType with no
        /// instance, then each object in Instances in list order. A candidate is used only if its
        /// simple Name equals call.Type, so the static path matches only a name that Type.GetType
        /// can resolve and that is also the type's simple Name. The first candidate that completes
        /// the call returns; one whose member exists but whose arguments do not fit falls through
        /// to the next, and if none fits a Failure response comes back.
        /// </summary>
        public virtual IPCResponse Invoke(IPCCall call)
        {
            for (int i = -1; i < Instances.Count; i++)
            {
                object instance = null;

                Type type = null;
                if (i == -1)
                    type = Type.GetType(call.Type);
                else
                {
                    instance = Instances[i];
                    type = instance.GetType();
                }

                if (type != null && type.Name == call.Type)
                {
                    // try method
                    MethodInfo method = type.GetMethod(call.Member);
                    // GetMethod by name alone throws AmbiguousMatchException for an overloaded
                    // name, so members reached this way need a single public overload. Once a
                    // method is found, properties and fields are not tried for this candidate.
                    if (method != null)
                    {
                        var param = method.GetParameters();
                        var args = call.Args.ToArray();

                        // Only the count is compared here; on a count mismatch the loop moves on
                        // to the next candidate.
                        if (param.Length == args.Length)
                        {
                            // invoke method
                            int numArgs = param.Length;
                            if (numArgs > 0)
                            {
                                bool canInvoke = true;

                                object[] args2 = new object[numArgs];
                                for (int ii = 0; ii < numArgs && canInvoke; ii++)
                                {
                                    args2[ii] = Convert(args[ii], param[ii].ParameterType);
                                    // The call is made only if every converted argument has
                                    // exactly the parameter type, or is null for a parameter that
                                    // accepts null; a derived or interface-typed argument blocks
                                    // the call.
                                    if (args2[ii] == null
                                        ? (param[ii].ParameterType.IsValueType && Nullable.GetUnderlyingType(param[ii].ParameterType) == null)
                                        : param[ii].ParameterType != args2[ii].GetType())
                                        canInvoke = false;
                                }

                                // If any argument failed the check, this candidate is skipped
                                // instead of being reported as an error.
                                if (canInvoke)
                                {
                                    var IPCRetVal = new IPCResponse(method.Invoke(instance, args2));
                                    return IPCRetVal;
                                }
                            }
                            else
                            {
                                // Invoke's return value, null for a void method, becomes the
                                // response Value.
                                var IPCRetVal = new IPCResponse(method.Invoke(instance, null));
                                return IPCRetVal;
                            }
                        }
                    }
                    else
                    {
                        // try property / field
                        if (call.Args.Count <= 1)
                        {
                            // Reached only when the type has no public method of that name and at
                            // most one argument was sent: zero arguments read the member, one
                            // argument writes it.
                            PropertyInfo prop = type.GetProperty(call.Member);
                            if (prop != null)
                            {
                                // A property that cannot be written but can be read is read even
                                // when an argument was sent.
                                if (call.Args.Count > 0 && prop.CanWrite)
                                {
                                    var val = call.Args.At(0).AsObject();
                                    object valAsT = Convert(val, prop.PropertyType);

                                    prop.SetValue(instance, valAsT);
                                    // The response echoes the value as received, not the converted
                                    // one assigned to the property.
                                    return new IPCResponse(val);
                                }
                                else if (prop.CanRead)
                                {
                                    var IPCRetVal = new IPCResponse(prop.GetValue(instance));
                                    return IPCRetVal;
                                }
                            }

                            // Fields are tried when no property of that name exists or the
                            // property could not be used in either direction.
                            FieldInfo fld = type.GetField(call.Member);
                            if (fld != null)
                            {
                                if (call.Args.Count > 0)
                                {
                                    var val = call.Args.At(0).AsObject();
                                    object valAsT = Convert(val, fld.FieldType);
                                    fld.SetValue(instance, valAsT);
                                    return new IPCResponse(val);
                                }
                                else
                                {
                                    var IPCRetVal = new IPCResponse(fld.GetValue(instance));
                                    return IPCRetVal;
                                }
                            }
                        }
                    }
                }
            }

            return new IPCResponse(IPCResponse.StatusCode.Failure, null, "Could not invoke call: " + call.ToString());
        }

        /// <summary>
        /// Adapts a deserialized argument to a member type. Null stays null; enum targets need the
        /// source boxed as an int, since unboxing another type throws, e.g. 2 becomes the enum
        /// member with value 2. Nullable&lt;T&gt; is unwrapped to T, and any IConvertible source
        /// goes through Convert.ChangeType, e.g. a long 5 for an int parameter becomes int 5.
        /// Anything else is returned unchanged for the caller's type check.
        /// </summary>
        static object Convert(object source, Type destinationType)
        {
            if (source == null)
                return null;

            if (destinationType.IsEnum)
                return Enum.ToObject(destinationType, (int)source);

            if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                destinationType = Nullable.GetUnderlyingType(destinationType);

            if (source is IConvertible)
                return System.Convert.ChangeType(source, destinationType);

            return source;
        }
    }

    /// <summary>
    /// Both ends of one connection in one object: Send plays the client and RunServer hosts the
    /// receiver, and the two halves share the request queue and the response table. A subclass
    /// supplies the transport: SendImpl performs one exchange and returns null when the reply is
    /// empty, and ReceiveLoop must hand each incoming request to OnReceive and send back what it
    /// returns.
    /// </summary>
    public abstract class IPCClientServer
    {
        protected abstract IPCResponse SendImpl(IPCRequest request);
        /// <summary>
        /// The whole exchange runs under _sendLocker because the transport carries one request and
        /// one reply at a time. Without waitForResponse the peer's reply is only an empty
        /// acknowledgement and null is returned.
        /// </summary>
        public IPCResponse Send(IPCCall call, bool waitForResponse = false)
        {
            lock (_sendLocker)
            {
                try
                {
                    IPCResponse IPCRetVal = null;
                    IPCManager.WritePerfLog($"IPC: Send: {call.Member}");
                    var request = new IPCRequest {
                        Call = call,
                    };
                    if (waitForResponse)
                    {
                        // With a guid the peer keeps the result after running the call; this first
                        // exchange only queues the call there and gets an empty reply.
                        request.Guid = ElreRia.Helpers.CreateGUID();
                        SendImpl(request);
                        // Polls carry only the guid; a null Call is what makes the peer's
                        // OnReceive look up the stored result instead of queuing.
                        var request2 = new IPCRequest
                        {
                            Guid = request.Guid,
                        };
                        do
                        {
                            IPCRetVal = SendImpl(request2);
                            if (IPCRetVal == null)
                            {
                                // Between polls this thread pumps its dispatcher and runs one
                                // queued incoming call, so calls the peer makes into this process
                                // while it waits still get executed. Each idle round costs at
                                // least 100 ms, and the loop has no time limit: it ends only on a
                                // result or when SendImpl throws, for example on a Failure status.
                                DoEvents();
                                Thread.Sleep(100);
                                DispatchCall();
                            }
                        } while (IPCRetVal == null);
                    }
                    else
                        SendImpl(request);
                    IPCManager.WritePerfLog($"IPC: Send finished: {call.Member}");
                    return IPCRetVal;
                }
                catch (Exception e)
                {
                    IPCManager.WritePerfLog($"IPC: Send thrown exception: {call.Member}: {e.Message}");
                    // The exception is logged and rethrown, and the lock is released as it leaves.
                    throw e;
                }
            }
        }

        /// <summary>
        /// Runs the current thread's dispatcher until queued work above Background priority is
        /// done: the Background callback clears Continue on the nested frame, which makes PushFrame
        /// return. Exceptions raised in between are caught and dropped.
        /// </summary>
        public void DoEvents()
        {
            try
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new DispatcherOperationCallback((f) => { ((DispatcherFrame)f).Continue = false; return null; }),
                    frame);
                Dispatcher.PushFrame(frame);
            }
            catch (Exception e)
            {
                var msg = e.Message;
            }
        }

        /// <summary>
        /// Non-null while a receive loop counts as running; FinilizeServer in the subclass resets
        /// it when the loop ends.
        /// </summary>
        protected Task _server = null;
        DispatcherTimer _dispatchTimer;
        IPCGenericInvoker _invoker;
        /// <summary>
        /// Must be called on a thread with a running WPF dispatcher, because the timer is bound to
        /// the calling thread's dispatcher and queued calls run there, while pipe reading happens
        /// on a separate long-running task. Each 25 ms tick dispatches at most one request, so 4
        /// queued calls take about 100 ms to drain.
        /// </summary>
        public void RunServer(IPCGenericInvoker invoker, bool continueAfterError = false)
        {
            StopServer();

            _invoker = invoker;

            _server = Task.Factory.StartNew(() =>
            {
                ReceiveLoop(continueAfterError);
            }, TaskCreationOptions.LongRunning);

            _dispatchTimer = new DispatcherTimer(DispatcherPriority.Send);
            _dispatchTimer.Interval = TimeSpan.FromMilliseconds(25);
            _dispatchTimer.Tick += DispatchCallOnTimer;
            _dispatchTimer.Start();
        }

        protected abstract void ReceiveLoop(bool continueAfterError);

        public void StopServer()
        {
            if (_server != null)
            {
                _server = null;
            }
        }

        public bool IsServerRunning()
        {
            if (_server != null)
                return true;
            return false;
        }


        /// <summary>
        /// _sendLocker guards the whole outgoing exchange. The other two locks guard the incoming
        /// queue, which the pipe task fills and the dispatcher drains, and the response table,
        /// which DispatchCall fills and the pipe task reads.
        /// </summary>
        object _sendLocker = new object();

        object _requestsLocker = new object();
        Queue<IPCRequest> _requests = new Queue<IPCRequest>();

        object _responsesLocker = new object();
        Dictionary<string, IPCResponse> _responses = new Dictionary<string, IPCResponse>();
        List<string> _responsesGuids = new List<string>();
        /// <summary>
        /// Stored results are capped at 1000: when the 1001st is added, the oldest guid in
        /// _responsesGuids is dropped together with its result, and a poll for it afterwards finds
        /// nothing.
        /// </summary>
        int _responsesHistoryMax = 1000;

        /// <summary>
        /// Runs on the pipe task and never invokes anything itself. A request with a Call is queued
        /// and answered with null, which goes out as an empty line. A guid-only poll returns and
        /// removes the stored result, or null if DispatchCall has not produced it yet. A poll
        /// without a guid throws, which ReceiveLoop handles according to continueAfterError.
        /// </summary>
        protected IPCResponse OnReceive(IPCRequest request)
        {
            if (request.Call != null)
            {
                IPCManager.WritePerfLog($"IPC: OnReceive: {request.ToString()}");
                lock (_requestsLocker)
                {
                    _requests.Enqueue(request);
                    return null; // do not wait
                }
            }
            else
            {
                if (string.IsNullOrEmpty(request.Guid))
                    throw new Exception("Empty guid in null Call request.");
                lock (_responsesLocker)
                {
                    _responses.TryGetValue(request.Guid, out var retVal);
                    if (retVal != null)
                    {
                        // Removing on delivery hands each result out once; a second poll for the
                        // same guid gets null.
                        _responses.Remove(request.Guid);
                        _responsesGuids.Remove(request.Guid);
                    }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Processes at most one queued request per call, on the calling thread; both the timer and
        /// the polling loop in Send call it.
        /// </summary>
        public void DispatchCall()
        {
            IPCRequest request = null;
            lock (_requestsLocker)
            {
                if (_requests.Count > 0)
                    request = _requests.Dequeue();
            }
            if (request != null)
            {
                // Only OnReceive enqueues, and it queues only requests that carry a Call.
                if (request.Call == null)
                    throw new Exception("Request with null Call queued.");
                IPCManager.WritePerfLog($"IPC: Invoke: {request.Call.Member}");
                IPCResponse IPCRetVal = null;
                try
                {
                    IPCRetVal = _invoker.Invoke(request.Call);
                }
                catch (Exception e)
                {
                    IPCManager.WritePerfLog($"IPC: Invoke exception: {request.Call.Member}: {e.Message}");
                    // An exception from the invoked member shows a message box on this side and is
                    // also sent back as a Failure, which the sender's SendImpl raises as an
                    // exception.
                    MessageBox.Show(e.Message, "Operation failed");
                    IPCRetVal = new IPCResponse(IPCResponse.StatusCode.Failure, null, e.Message);
                }
                // Fire-and-forget calls have no guid, so their result is discarded. Dictionary.Add
                // throws if the same guid is already stored.
                if (!string.IsNullOrEmpty(request.Guid))
                    lock (_responsesLocker)
                    {
                        _responsesGuids.Add(request.Guid);
                        _responses.Add(request.Guid, IPCRetVal);
                        while (_responsesGuids.Count > _responsesHistoryMax)
                        {
                            var guid = _responsesGuids.First();
                            _responsesGuids.RemoveAt(0);
                            _responses.Remove(guid);
                        }
                    }
                IPCManager.WritePerfLog($"IPC: Invoke finished: {request.Call.Member}");
            }
        }

        private void DispatchCallOnTimer(object source, EventArgs e)
        {
            DispatchCall();
        }

    }

    /// <summary>
    /// Uses two pipes: this object connects as client to _clientPipe to send its own calls and
    /// hosts _serverPipe to receive the peer's. Messages are single lines of JSON, and every
    /// request is answered by exactly one line, empty when there is nothing to return.
    /// </summary>
    public class IPCClientServerNamedPipe : IPCClientServer
    {
        private string _clientPipe;
        private NamedPipeClientStream _clientStream = null;
        private StreamWriter _clientWriter = null;
        private StreamReader _clientReader = null;

        private string _serverPipe;
        private NamedPipeServerStream _serverStream = null;
        private StreamReader _serverReader = null;
        private StreamWriter _serverWriter = null;

        public IPCClientServerNamedPipe(string clientPipe, string serverPipe) : base()
        {
            _clientPipe = clientPipe;
            _serverPipe = serverPipe;
        }

        /// <summary>
        /// One blocking exchange: write one line, flush, read one line. An empty or missing line,
        /// or a body that deserializes to null, is returned as null, which Send treats as no result
        /// yet; a non-OK status is raised as an exception carrying the peer's message.
        /// </summary>
        protected override IPCResponse SendImpl(IPCRequest request)
        {
            InitializeClient();

            var data = IPCSerialization.Serialize(request);
            _clientWriter.WriteLine(data);
            _clientWriter.Flush();

            var responseStr = _clientReader.ReadLine();
            if (string.IsNullOrEmpty(responseStr))
                return null;

            var response = IPCSerialization.DeserializeResponse(responseStr);
            if (response == null)
                return null;

            if (response.Status != IPCResponse.StatusCode.OK)
                throw new Exception(response.ErrorMessage);

            return response;
        }

        /// <summary>
        /// Connects on the first send; Connect without a timeout blocks until the peer has created
        /// its server end of that pipe name. The stream is then reused for every later send.
        /// </summary>
        void InitializeClient()
        {
            if (_clientStream == null)
            {
                _clientStream = new NamedPipeClientStream(".", _clientPipe, PipeDirection.InOut, PipeOptions.None);
                _clientStream.Connect();
                _clientWriter = new StreamWriter(_clientStream);
                _clientReader = new StreamReader(_clientStream);
            }
        }

        /// <summary>
        /// Reads requests until the peer closes the pipe, when ReadLine returns null. The finally
        /// block writes a reply line for every request read, even after an error, so the sender's
        /// ReadLine always gets its answer. With continueAfterError false the error is then
        /// rethrown, and the outer catch closes the server, logs the message and shows it.
        /// </summary>
        protected override void ReceiveLoop(bool continueAfterError)
        {
            InitializeServer();

            try
            {
                while (true)
                {
                    var requestStr = _serverReader.ReadLine();
                    if (requestStr == null)
                        break;
                    string responseStr = "";
                    try
                    {
                        var request = IPCSerialization.DeserializeRequest(requestStr);
                        var response = OnReceive(request);
                        if (response != null)
                            responseStr = IPCSerialization.Serialize(response);
                        else
                            Thread.Sleep(100);
                    }
                    catch (Exception e)
                    {
                        if (continueAfterError)
                            MessageBox.Show(e.Message, "Pipe receiving error", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            throw e;
                    }
                    finally
                    {
                        try
                        {
                            _serverWriter.WriteLine(responseStr);
                            _serverWriter.Flush();
                        }
                        catch (Exception e)
                        {
                            if (continueAfterError)
                                MessageBox.Show(e.Message, "Pipe sending response error", MessageBoxButton.OK, MessageBoxImage.Error);
                            else
                                throw e;
                        }
                    }
                }

                FinilizeServer();
            }
            catch (Exception e)
            {
                FinilizeServer();
                CommonHelpers.WriteLogLine(e.Message, true, "", false);
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void InitializeServer()
        {
            if (_serverStream == null)
            {
                // This allows one server instance, with the default pipe access. Calling
                // WaitForConnection here blocks the worker task until the helper connects.
                _serverStream = new NamedPipeServerStream(_serverPipe, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None);
                _serverStream.WaitForConnection();
                _serverReader = new StreamReader(_serverStream);
                _serverWriter = new StreamWriter(_serverStream);
            }
        }

        /// <summary>
        /// Resets _server so IsServerRunning reports false and a later StartServerProcess can run
        /// the server again. Each dispose step has its own try, so one failure does not stop the
        /// rest, and all fields end null so InitializeServer builds a new pipe next time.
        /// </summary>
        void FinilizeServer()
        {
            _server = null;

            try
            {
                _serverReader.Dispose();
            }
            catch { }
            _serverReader = null;

            try
            {
                _serverWriter.Dispose();
            }
            catch { }
            _serverWriter = null;

            try
            {
                if (_serverStream.IsConnected)
                    _serverStream.Disconnect();
                _serverStream.Dispose();
            }
            catch { }
            _serverStream = null;
        }
    }

    /// <summary>
    /// When loaded in other process (on client side): Provides static local methods to facilitate accessing members of shared objects.
    /// </summary>
    public class IPCWrapper : IPCGenericInvoker
    {
        /// <summary>
        /// Starts the helper for appId if needed, then sends. With waitForResponse false the result
        /// is null; with true the call blocks until the peer has stored a result.
        /// </summary>
        protected static IPCResponse MakeCallManyArgs(string appId, string remoteTypeName, string member, IPCValues values, bool waitForResponse = false)
        {
            var call = new IPCCall(remoteTypeName, member, values);
            var cs = IPCManager.GetClientServer(appId, true);
            return cs.Send(call, waitForResponse);
        }

        /// <summary>
        /// A null value sends an empty argument list, not one null argument, so on the other side
        /// it reaches a parameterless method or a property or field read.
        /// </summary>
        protected static IPCResponse MakeCallOneArg(string appId, string remoteTypeName, string member, IPCValue value, bool waitForResponse = false)
        {
            var values = new IPCValues();
            if (value != null)
                values.Push(value.AsObject());
            return MakeCallManyArgs(appId, remoteTypeName, member, values, waitForResponse);
        }

        protected static IPCResponse MakeCallNoArg(string appId, string remoteTypeName, string member, bool waitForResponse = false)
        {
            return MakeCallManyArgs(appId, remoteTypeName, member, new IPCValues(), waitForResponse);
        }
    }

    /// <summary>
    /// Launches and tracks one helper executable by process id; ProcessId 0 means no known process.
    /// </summary>
    public class IPCServerProcess
    {
        const uint WM_SYSCOMMAND = 0x0112;
        const int SC_CLOSE = 0xF060;

        string _exeFilePath = Path.Combine("SolriTia.IPCProcess", "bin", "SolriTia.IPCProcess.exe");

        /// <summary>
        /// Tries candidate locations in order: beside the executing assembly, its parent folder,
        /// four and six levels up with the project-relative path, then a fixed install folder. The
        /// first existing file wins, and if none exists this throws.
        /// </summary>
        public string ExeFilePath
        {
            get
            {
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var rv = Path.Combine(dir, Path.GetFileName(_exeFilePath));
                if (File.Exists(rv))
                    return rv;
                rv = Path.Combine(dir, @"..\" + Path.GetFileName(_exeFilePath));
                if (File.Exists(rv))
                    return rv;
                rv = Path.Combine(dir, @"..\..\..\..\" + _exeFilePath);
                if (File.Exists(rv))
                    return rv;
                rv = Path.Combine(dir, @"..\..\..\..\..\..\" + _exeFilePath);
                if (File.Exists(rv))
                    return rv;
                rv = Path.Combine(dir, @"..\..\..\..\" + _exeFilePath);
                if (File.Exists(rv))
                    return rv;
                rv = Path.Combine(@"C:\Program Files\SolriTia\SolriTia", Path.GetFileName(_exeFilePath));
                if (File.Exists(rv))
                    return rv;
                throw new Exception("Could not find file: " + Path.GetFileName(_exeFilePath));
            }
        }

        public int ProcessId { get; private set; }

        public string ClientPipe { get; private set; }

        public string ServerPipe { get; private set; }

        /// <summary>
        /// Each check enumerates all processes through GetProcess.
        /// </summary>
        public bool IsRunning()
        {
            if (GetProcess() != null)
                return true;
            return false;
        }

        /// <summary>
        /// A fresh 32-hex-digit guid gives both pipe names, so every start uses new pipes. The
        /// helper gets the names, this process's id, the stored window handle and the app name on
        /// its command line; ClientPipe is the name this side connects to and ServerPipe the one it
        /// hosts.
        /// </summary>
        public void Start(string applicationToStart)
        {
            var pipeId = Guid.NewGuid().ToString("N");
            ClientPipe = "Client" + pipeId;
            ServerPipe = "Server" + pipeId;

            var processId = Process.GetCurrentProcess().Id;
            // This is 0 unless IPCProcessTools.SetClientWindowHwnd was called earlier.
            var clientWindowHwnd = IPCProcessTools.GetClientWindowHwnd();
            Process process = new Process();
            process.StartInfo.FileName = ExeFilePath;
            process.StartInfo.Arguments = $"/ClientPipe={ClientPipe} /ServerPipe={ServerPipe} /ClientProcessId={processId} /ClientWindowHwnd={clientWindowHwnd} /App={applicationToStart}";
            process.StartInfo.UseShellExecute = true;
            process.Start();
            ProcessId = process.Id;
        }

        /// <summary>
        /// Sends the helper's main window a close command, then kills the process and waits for it
        /// to exit whatever the window did. ProcessId is reset so IsRunning reports false.
        /// </summary>
        public void Stop()
        {
            var p = GetProcess();
            if (p != null)
            {
                ProcessTools.SendMessage(p.MainWindowHandle, WM_SYSCOMMAND, SC_CLOSE, 0);
                Kill(p);
                ProcessId = 0;
            }
        }

        /// <summary>
        /// A process that cannot be found or has exited clears ProcessId, so later checks return at
        /// once without scanning.
        /// </summary>
        public Process GetProcess()
        {
            var rv = GetProcess(ProcessId);
            if (rv == null)
                ProcessId = 0;
            return rv;
        }

        /// <summary>
        /// Zero is never searched. A matching process that has already exited is passed to Kill,
        /// which waits on it, and is reported as not running.
        /// </summary>
        public static Process GetProcess(int processId)
        {
            if (processId != 0)
            {
                foreach (var p in Process.GetProcesses())
                {
                    if (p.Id == processId)
                    {
                        if (!p.HasExited)
                            return p;
                        Kill(p);
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Errors from Kill or WaitForExit, such as on a process that has already exited, are
        /// caught and dropped, so callers do not see them.
        /// </summary>
        public static void Kill(Process p)
        {
            try
            {
                p.Kill();
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
            }
        }
    }

    /// <summary>
    /// Holds the window handle passed to helper processes on their command line; a helper receives
    /// it only if it is set before StartServerProcess launches that helper.
    /// </summary>
    public static class IPCProcessTools
    {
        static nint _clientWindowHwnd = 0;
        public static nint GetClientWindowHwnd()
        {
            return _clientWindowHwnd;
        }

        public static void SetClientWindowHwnd(nint hwnd)
        {
            _clientWindowHwnd = hwnd;
        }
    }
    public static class IPCSerialization
    {

        /// <summary>
        /// Encodes an IPCValue as an object whose Value is the value's own JSON text stored as a
        /// string, plus a Type name when the runtime type is one of StrongTypes. For example, an
        /// int 5 becomes {"Value":"5"}, while a listed type adds "Type" with its simple name.
        /// </summary>
        public class IPCValueConverter : JsonConverter<IPCValue>
        {
            public override bool CanConvert(Type objectType)
            {
                if (objectType == typeof(IPCValue))
                    return true;
                return false;
            }

            /// <summary>
            /// With a Type property the name is looked up among StrongTypes by simple name. Without
            /// one, the inner text is deserialized with object as the target, so what comes back
            /// depends on the shared options, not on the sender's type. A missing Value leaves the
            /// result's Value null.
            /// </summary>
            public override IPCValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                IPCValue res = new IPCValue();

                using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                {
                    JsonElement root = document.RootElement;

                    Type t = typeof(object);

                    if (root.TryGetProperty("Type", out var typeElem) && typeElem.ValueKind == JsonValueKind.String)
                    {
                        var typeName = typeElem.GetString();
                        t = StrongTypes.FirstOrDefault(t => t.Name == typeName);
                    }

                    if (root.TryGetProperty("Value", out var valueElem))
                    {
                        // GetString requires the Value element to be a JSON string, which Write
                        // always produces.
                        var valueStr = valueElem.GetString();

                        // PropertyValues is rebuilt from a nested string dictionary, copied entry
                        // by entry with Add.
                        if (t == typeof(PropertyValues))
                        {
                            var tmp1 = JsonSerializer.Deserialize(valueStr, typeof(Dictionary<string, Dictionary<string, string>>), GetDeserializeOptions()) as Dictionary<string, Dictionary<string, string>>;
                            var tmp = new PropertyValues();
                            foreach (var elem in tmp1)
                                tmp.Add(elem.Key, elem.Value);
                            res.Value = tmp;
                        }
                        else
                        {
                            res.Value = JsonSerializer.Deserialize(valueStr, t, GetDeserializeOptions());
                        }
                    }
                }

                return res;
            }

            public override void Write(Utf8JsonWriter writer, IPCValue val, JsonSerializerOptions options)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("Value");
                var jsonString = JsonSerializer.Serialize(val.Value, GetSerializeOptions());
                writer.WriteStringValue(jsonString);

                // A null value writes only Value, holding the text null as a string, and no Type.
                if (val.Value != null)
                {
                    var t = val.Value.GetType();
                    // Contains checks the exact runtime type, so a subclass of a listed type,
                    // EventArgs included, is sent without a Type.
                    if (StrongTypes.Contains(t))
                    {
                        writer.WritePropertyName("Type");
                        writer.WriteStringValue(t.Name);
                    }
                }

                writer.WriteEndObject();
            }
        }

        static JsonSerializerOptions _serializeOptions = null;
        static JsonSerializerOptions _deserializeOptions = null;


        /// <summary>
        /// Built on first use, with the converter added before the options are ever passed to the
        /// serializer, because System.Text.Json options cannot be changed after their first use.
        /// </summary>
        static JsonSerializerOptions GetSerializeOptions()
        {
            if (_serializeOptions == null)
            {
                _serializeOptions = JsonHelpers.CreateSerializeOptions();

                _serializeOptions.Converters.Add(new IPCValueConverter());
            }
            return _serializeOptions;
        }

        static JsonSerializerOptions GetDeserializeOptions()
        {
            if (_deserializeOptions == null)
            {
                _deserializeOptions = JsonHelpers.CreateDeserializeOptions();

                _deserializeOptions.Converters.Add(new IPCValueConverter());
            }
            return _deserializeOptions;
        }

        /// <summary>
        /// Request and response each become one JSON document, which the named-pipe transport
        /// writes as one line, so the text must not contain line breaks.
        /// </summary>
        public static string Serialize(IPCRequest request)
        {
            return JsonSerializer.Serialize(request, GetSerializeOptions());
        }

        public static IPCRequest DeserializeRequest(string str)
        {
            return JsonSerializer.Deserialize<IPCRequest>(str, GetDeserializeOptions());
        }
        public static string Serialize(IPCResponse response)
        {
            return JsonSerializer.Serialize(response, GetSerializeOptions());
        }

        public static IPCResponse DeserializeResponse(string str)
        {
            return JsonSerializer.Deserialize<IPCResponse>(str, GetDeserializeOptions());
        }

        /// <summary>
        /// Types whose values keep their type across the pipe; the receiving side matches Type
        /// names only against its own copy of this set.
        /// </summary>
        public static ISet<Type> StrongTypes = new HashSet<Type> { typeof(CADData), typeof(UITab), typeof(InsertRequestEventArgs), typeof(CADRequestEventArgs), typeof(RestartUIEventArgs), typeof(EventArgs), typeof(ActionInformation), typeof(ExtensionCallData), typeof(PropertyValues) };
    }

}
