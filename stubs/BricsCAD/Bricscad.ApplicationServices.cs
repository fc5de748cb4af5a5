// Stand-in for BricsCAD's Bricscad.ApplicationServices (BrxMgd): the host application, its documents, system variables and idle loop.
using System;
using System.Collections.Generic;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace Bricscad.ApplicationServices
{
    public static class Application
    {
        private static readonly Dictionary<string, object> _sysvars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "COLORTHEME", (short)0 },
            { "CMDNAMES", "" },
            { "FILEDIA", (short)1 },
        };

        /// <summary>The version this stand-in reports as the running host.</summary>
        public static Version Version { get; set; } = new Version(24, 2, 3, 0);

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static MainWindow MainWindow { get; } = new MainWindow();

        /// <summary>The COM application object (BricscadApp.AcadApplication).</summary>
        public static object AcadApplication { get; } = new BricscadApp.AcadApplication();

        /// <summary>Alerts shown so far (the host shows each in a message box).</summary>
        public static List<string> Alerts { get; } = new List<string>();

        public static event EventHandler Idle;
        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        public static object GetSystemVariable(string name)
        {
            if (string.Equals(name, "CMDNAMES", StringComparison.OrdinalIgnoreCase))
                return DocumentManager.MdiActiveDocument?.CommandInProgress ?? "";
            return _sysvars.TryGetValue(name, out var v) ? v : null;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!_sysvars.ContainsKey(name)) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput, "unknown system variable " + name);
            bool changed = !Equals(_sysvars[name], value);
            _sysvars[name] = value is int i && _sysvars[name] is short ? (short)i : value;
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name, changed));
        }

        public static void ShowAlertDialog(string message)
        {
            Alerts.Add(message);
            Console.WriteLine("[alert] " + message);
        }

        /// <summary>The host's idle loop: raised by whoever drives this stand-in.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }

    public class MainWindow
    {
        public IntPtr Handle => System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed) { Name = name; Changed = changed; }
        public string Name { get; }
        public bool Changed { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentCollection
    {
        private readonly List<Document> _documents = new List<Document>();

        /// <summary>The host starts with one empty drawing.</summary>
        internal DocumentCollection() { Add(""); }

        public Document MdiActiveDocument { get; private set; }

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        /// <summary>Opens a new, empty drawing and makes it the active one.</summary>
        public Document Add(string templateFileName)
        {
            var doc = new Document("Drawing" + (_documents.Count + 1) + ".dwg");
            _documents.Add(doc);
            MdiActiveDocument = doc;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            return doc;
        }
    }

    public class Document
    {
        internal Document(string name)
        {
            Name = name;
            Database = new Database(true, false);
            Editor = new Editor(this);
        }

        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }

        /// <summary>The running command's name, "" when none runs (set by whoever drives the command line).</summary>
        public string CommandInProgress { get; set; } = "";

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Queues the string on the command line: it runs when the host next reads input.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Editor.Input.Enqueue(command);
        }
    }

    public class DocumentLock : IDisposable
    {
        internal DocumentLock() { }
        public void Dispose() { }
    }
}
