/*
 * Runs inside the CAD application as a loaded extension: at load it builds a ribbon tab and a
 * partial CUI menu that list the supplier libraries, hooks document, idle and file-watcher events,
 * and can restore a docked palette of supplier panels. Commands open an external manager program,
 * an IPC-hosted catalog window or a web library command. When the catalog window asks for an
 * insert, the file extension picks the path: drawings become a block reference placed with a move
 * jig and then a rotate jig, .rfa files go through the import command, and .dll files are loaded
 * and invoked through reflection. Dataset file changes arrive on watcher threads and are queued in
 * a static queue, so the ribbon and menu are rebuilt later on the main thread during an Idle
 * event. The palette's size, dock side and visibility are kept in a registry key that is specific
 * to the CAD major version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using BricscadApp;
using Teigha.Runtime;
using Application = Bricscad.ApplicationServices.Application;
using Exception = System.Exception;
using ElreRia;
using ProdLib_Common;
using DaldeVo;
using Microsoft.Win32;
using MelsaZa;
using Bricscad.Windows;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using Teigha.Geometry;
using SolriTia.IPCCommon;
using ComponentManager = Bricscad.Windows.ComponentManager;
using Helpers = ElreRia.Helpers;
using CommonHelpers = ProdLib_Common.CommonHelpers;
using FileHelpers = ProdLib_Common.FileHelpers;
using Path = System.IO.Path;
using ProdLibDataset = ElreRia.SolriTiaDataset;


// This line is not mandatory, but improves loading performances

[assembly: ExtensionApplication(typeof(ProdLib_BcadExtension.ApplicationClass))]

namespace ProdLib_BcadExtension
{
    // This class is instantiated by the CAD application once and kept alive for the
    // duration of the session.
    public class ApplicationClass : IExtensionApplication
    {
        /// <summary>
        /// Used by OpenLibraryManager to bring an already running manager process's main window to
        /// the front instead of starting a second copy.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Filled by OnDatasetChanged on file-watcher threads and drained by ApplicationIdling on
        /// the main thread, one item per Idle event.
        /// </summary>
        public static Queue<ActionInformation> ProcessActions = new Queue<ActionInformation>();
        /// <summary>
        /// The trailing space ends the command when the string runs as a ribbon or menu macro.
        /// Supplier buttons append a GUID and another space to the PRODLIB_SHOWUI string, so the
        /// GUID answers that command's "Supplier:" prompt.
        /// </summary>
        public static string COMMAND_PRODLIB_LOAD = "PRODLIB_LOAD ";
        public static string COMMAND_PRODLIB_LIBRARY_MANAGER = "PRODLIB_LIBRARY_MANAGER ";
        public static string COMMAND_PRODLIB_SHOWUI = "PRODLIB_SHOWUI ";
        public static string COMMAND_PRODLIB_WEB_LIB = "PRODLIB_WEB_LIB ";

        public static string COMMAND_PRODLIB_SHOW_HIDE_PRODLIB = "PRODLIB_SHOW_HIDE_PRODLIB";

        /// <summary>
        /// Shared by the static docking-panel handlers. It stays null until CreateDockingPalette
        /// first builds the palette set, and that method afterwards only toggles its visibility.
        /// </summary>
        static PaletteSet _ps = null;
        /// <summary>
        /// Holds the text before the first dot of the application version, so each CAD major
        /// version keeps its own palette state under HKCU.
        /// </summary>
        static string regKeyPaletteVisibilityState = "SOFTWARE\\ProdLib\\AcadDockingPanel_Brx_v" + Application.Version.ToString().Split('.')[0];

        /// <summary>
        /// Static, so the notice about Revit family parameter defaults appears at most once per
        /// session, not once per insert.
        /// </summary>
        private static bool _exclamationShown = false;

        /// <summary>
        /// Both watchers call OnDatasetChanged. Their Changed subscription is dropped while a
        /// rebuild is pending and is restored by ApplicationIdling.
        /// </summary>
        private FileSystemWatcher fileWatcherSuppliers;
        private FileSystemWatcher fileWatcherSettings;

        /// <summary>
        /// Created on the first PRODLIB_WEB_LIB call with the main window handle and reused by
        /// later calls.
        /// </summary>
        private WebLibCommandClass _webLibCmd;

        // ARTIFICIAL MENU
        private static string _cuiFile = "ProdLib.cui";
        /// <summary>
        /// CreateOrUpdateMenu also compares these labels with the items of an already loaded menu
        /// group to decide whether the menu must be rebuilt.
        /// </summary>
        private static string _menuName = "ProdLib";
        private static string _libraryManagerLabel = "Manage";
        private static string _libraryManagerDescription = "Install, update and remove libraries";
        private static string _dockingPanelLabel = "Libraries";
        private static string _dockingPanelDescription = "Show/Hide ProdLib Libraries";
        private static string _webLibLabel = "WebLib";
        /// <summary>
        /// {0} is filled with the supplier name.
        /// </summary>
        public static string _supplierItemDescription = "Launch {0} User Interface";

        /// <summary>
        /// Running the load command at extension load builds the ribbon, the menu and the event
        /// hooks without the user having to type anything.
        /// </summary>
        public void Initialize()
        {
            this.PRODLIB_LOAD();
        }

        public void Terminate()
        {
            // Stops the out-of-process catalog windows started through IPC so that they do not
            // outlive the CAD session.
            IPCManager.StopAllServerProcesses();
        }

        /// <summary>
        /// Handles at most one queued action per Idle event, which is where UI objects may safely
        /// be touched. A DatasetUpdated action restores the Changed handlers that OnDatasetChanged
        /// removed and then rebuilds the ribbon and the menu from the current datasets. Created and
        /// Deleted handlers are never removed, so they stay attached during this cycle.
        /// </summary>
        private void ApplicationIdling(object sender, EventArgs e)
        {
            if (ProcessActions.Count == 0)
                return;

            ActionInformation ai = ProcessActions.Dequeue();

            switch (ai.Action)
            {
                case ActionInformation.Actions.DatasetUpdated:
                    // Re-subscribing only after the rebuild has been queued means a burst of write
                    // events for one save leads to a single rebuild and not one per event.
                    this.fileWatcherSettings.Changed += OnDatasetChanged;
                    this.fileWatcherSuppliers.Changed += OnDatasetChanged;

                    this.CreateOrUpdateRibbonButtons();
                    this.CreateOrUpdateMenu();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs when the catalog window asks to insert an item. It refuses while a command is
        /// active, sends the file to the insert routine that matches its extension, and closes the
        /// catalog window afterwards unless the request asks to keep it open.
        /// </summary>
        private void window_OnInsertRequested(object sender, InsertRequestEventArgs e)
        {
            // A request with no supplier GUID is ignored, because XData and logging both depend on
            // it.
            if (e == null || String.IsNullOrEmpty(e.SupplierGUID))
                return;

            // CMDNAMES lists the commands that are currently running. A non-empty value means
            // inserting now would collide with an active command.
            var cmdNames = Application.GetSystemVariable("CMDNAMES");
            if (cmdNames != null && cmdNames.ToString() != "")
            {
                Application.ShowAlertDialog("Please cancel any ongoing AutoCAD commands before inserting an item.");
                return;
            }

            string fileExtension = Path.GetExtension(e.FullFilename);
            // The comparison is lower-cased, so ".DWG" and ".dwg" take the same branch. Extensions
            // that are not listed, such as .dxf, fall to the default branch, where
            // InsertDwgAsBlock chooses DxfIn itself.
            switch (fileExtension.ToLower())
            {
                case ".dwg":
                    InsertDwgAsBlock(e.FullFilename, e.SupplierGUID, e.ItemGUID, e.PropertyValueInfos, e.EnableDoNotSetCADParametersForAttachment);
                    break;
                case ".rfa":
                    this.InsertRfa(e);
                    break;
                case ".dll":
                    string extensionResult = LaunchItemExtension(e); // We have an extension dll, invoke via reflection if possible.
                    // LaunchItemExtension marks failures by starting the text with "Error ", so
                    // any other result, including an empty one, counts as success.
                    if (!String.IsNullOrEmpty(extensionResult) && extensionResult.StartsWith("Error "))
                    {
                        ShowMessage(extensionResult, true);
                        // Returning here skips the window close below, so the catalog stays open
                        // after an extension error.
                        return;
                    }
                    break;
                default:
                    InsertDwgAsBlock(e.FullFilename, e.SupplierGUID, e.ItemGUID, e.PropertyValueInfos, e.EnableDoNotSetCADParametersForAttachment);
                    break;
            }

            // Only the most recently created catalog window instance is closed.
            if (!e.ReOpenUIAfterInsert)
                IPCWrapper_MainWindow.CloseLastInstance();
        }

        /// <summary>
        /// Runs a CAD extension with the data sent by the catalog window and answers the same
        /// request GUID with the error text, which may be empty.
        /// </summary>
        public void window_OnCADEXtensionRequested(object sender, CADRequestEventArgs e)
        {
            string error = ExtensionsTools.LaunchCADExtension(e.Data);
            IPCWrapper_MainWindow.UpdateExtensionCallData(e.RequestGUID, true, error);
        }

        // Returns the result of the extension, or an error message
        public string LaunchItemExtension(InsertRequestEventArgs e)
        {
            var result = "";
            var UpdateMode = e.UpdateMode ? e.SelectedObjectId != 0L : false;
            try
            {
                // The extension DLL is only loaded after the certificate check for this supplier
                // passes. A failed check returns the "Error " message below without loading
                // anything.
                if(BcadTools.VerifyFileCertificate(e.FullFilename, e.SupplierGUID, false))
                {
                    Helpers.VerifyFileCertificate(e.FullFilename, e.SupplierGUID, true);

                    // 1. Load the assembly from the dll dynamically:
                    var types = FileHelpers.LoadAssemblyOrUseLoaded(e.FullFilename).GetExportedTypes();

                    // 2. Find the Initiator class from the assembly dynamically:
                    Type Initiator = null;
                    // Scans the exported types in the order the assembly returns them and picks
                    // the first one that implements IItemBcadExtension. The inner break leaves the
                    // interface loop and the outer check leaves the type loop.
                    foreach (Type typExtension in types)
                    {
                        foreach (Type intExtension in typExtension.GetInterfaces())
                        {
                            // This is an exact Type comparison, so it only matches when the plugin
                            // was built against the same loaded copy of the interface assembly.
                            if (intExtension == typeof(IItemBcadExtension))
                            {
                                Initiator = typExtension;
                                break;
                            }
                        }

                        if (Initiator != null)
                            break;
                    }

                    MethodInfo MyMethodInfo = null;
                    // GetMethod looks the method up by name among public members. Overloads named
                    // OnInsertRequested raise AmbiguousMatchException, which the catch below turns
                    // into an "Error " message.
                    if (Initiator != null)
                        MyMethodInfo = Initiator.GetMethod("OnInsertRequested");

                    // 3. Initiate an instance of the Initiator class and call an Initiator method dynamically:
                    if (MyMethodInfo != null)
                    {
                        // The target method must accept two parameters. The first receives null
                        // and the second the insert request arguments.
                        object[] parameters = new object[2] { null, e };
                        // The chosen type needs a public parameterless constructor, otherwise
                        // Activator throws and the catch reports it.
                        object myInstance = Activator.CreateInstance(Initiator);
                        // A return value that is not a string raises InvalidCastException, which
                        // is reported through the catch. When no type or method is found, result
                        // stays "" and the caller treats it as success.
                        result = (string)MyMethodInfo.Invoke(myInstance, parameters);
                    }
                }
                else
                {
                    // Starts with "Error " so window_OnInsertRequested shows it and keeps the
                    // catalog open.
                    string message = $"Error while verifying. File: {e.FullFilename}, Message: \nThis file may have been corrupted by an outside source!";
                    return message;
                }
            }
            catch (Exception ex)
            {
                // Walks the exception chain and puts each message on its own line. Reflection
                // wraps plugin exceptions in TargetInvocationException, so the plugin's own
                // message appears on the second line.
                string error = "";
                Exception temp = ex;
                do
                {
                    error += temp.Message + "\n";
                    temp = temp.InnerException;
                }
                while (temp != null);

                string message = $"Error in OnInsertRequested()-method. File: {e.FullFilename}, Message: \n" + error;
                return message;
            }
            return result;
        }

        /// <summary>
        /// The catalog asked to restart, so a new window opens for the given supplier, optionally
        /// with a saved user configuration.
        /// </summary>
        public void window_OnRestartUI(object sender, RestartUIEventArgs e)
        {
            ShowUI(e.SupplierGUID, e.UserConfigurationToLoad);
        }

        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                return Path.GetDirectoryName(new Uri(codeBase).LocalPath);
            }
        }

        /// <summary>
        /// Uses a WPF message box. Errors get a title and an error icon, other messages a plain
        /// box.
        /// </summary>
        public static void ShowMessage(string message, bool error = true)
        {
            if (error)
            {
                System.Windows.MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                System.Windows.MessageBox.Show(message);
            }
        }

        #region Load/Re-load

        /// <summary>The main PRODLIB_LOAD command, which also triggers any other command automatically!</summary>
        [CommandMethod("PRODLIB_MAIN", "PRODLIB_LOAD", CommandFlags.Interruptible)]
        public void PRODLIB_LOAD()
        {
            // The ribbon palette set must exist before the ribbon tab below can be built.
            if (Bricscad.Ribbon.RibbonServices.RibbonPaletteSet == null)
            {
                Bricscad.Ribbon.RibbonServices.CreateRibbonPaletteSet();
            }

            CreateOrUpdateRibbonButtons();

            CreateOrUpdateMenu();

            // The ribbon control may not be loaded yet at startup, so the buttons are built again
            // once it fires Loaded.
            RibbonControl ribbon = ComponentManager.Ribbon;
            if (ribbon != null)
                ribbon.Loaded += RibbonControlLoaded;

            // Only the document that is active at load is hooked here. Documents activated later
            // are hooked in DocumentManager_DocumentActivated.
            Document doc = Application.DocumentManager.MdiActiveDocument;

            if (doc != null)
            {
                doc.Database.ObjectAppended += Database_ObjectAppended;
            }

            // Idle drives the ProcessActions queue that the file watchers feed.
            Application.Idle += ApplicationIdling;
            Application.DocumentManager.DocumentActivated +=
                    new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
            Application.DocumentManager.DocumentToBeDestroyed +=
                new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDestroyed);

            // Create filewatchers to get new datasets faster
            this.fileWatcherSuppliers = AddFileWatcher(Helpers.GetPublicSolritiaDataFolderPath(), Path.GetFileName(Helpers.GetInstalledSuppliersDatasetPath()));
            // The settings watcher watches the directory of the user settings file and filters on
            // that file's name. FileSystemWatcher throws ArgumentException if a watched directory
            // does not exist, and that exception leaves this command.
            this.fileWatcherSettings = AddFileWatcher(Path.GetDirectoryName(Helpers.GetUserSettingsDatasetPath()), Path.GetFileName(Helpers.GetUserSettingsDatasetPath()));

            bool visible = false;
            try
            {
                // CreateSubKey opens the key or creates it when it is missing. A missing IsVisible
                // value yields false, so the palette is not built until the user asks for it.
                RegistryKey browsePathKey = Registry.CurrentUser.CreateSubKey(regKeyPaletteVisibilityState);
                // SavePanelStateToRegistry writes a bool, which the registry stores as the string
                // "True" or "False". Convert.ToBoolean parses that string back.
                visible = Convert.ToBoolean(browsePathKey.GetValue("IsVisible", false));
                browsePathKey.Close();
            }
            catch { }

            // When the panel was visible at the last save, it is rebuilt and shown at load.
            if (visible)
                CreateDockingPalette();
        }

        /// <summary>
        /// Runs on a watcher thread. It removes both Changed handlers so that further write events
        /// do not queue duplicate rebuilds, and it leaves all UI work to ApplicationIdling on the
        /// main thread.
        /// </summary>
        private void OnDatasetChanged(object source, System.IO.FileSystemEventArgs e)
        {
            this.fileWatcherSettings.Changed -= OnDatasetChanged;
            this.fileWatcherSuppliers.Changed -= OnDatasetChanged;

            // Call UI update in Idle in the main thread
            ActionInformation ai = new ActionInformation("", ActionInformation.Actions.DatasetUpdated, "", "", "");
            // Only the Action field matters to ApplicationIdling; the empty strings carry no data.
            ProcessActions.Enqueue(ai);
        }

        /// <summary>
        /// Unhooks the closing document's database and saves the palette state, so the state is
        /// written each time any document closes.
        /// </summary>
        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            if (e == null || e.Document == null)
                return;

            e.Document.Database.ObjectAppended -= Database_ObjectAppended;
            SavePanelStateToRegistry();
        }

        /// <summary>
        /// Removing first and then adding keeps one subscription per database even when a document
        /// is activated many times, because removing a handler that is not attached does nothing.
        /// </summary>
        private void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (e == null || e.Document == null)
                return;

            e.Document.Database.ObjectAppended -= Database_ObjectAppended;
            e.Document.Database.ObjectAppended += Database_ObjectAppended;
        }

        /// <summary>
        /// Logs a use of a catalog item each time one of its block references is appended during a
        /// copy or paste command. Only references that carry this extension's XData count.
        /// </summary>
        private void Database_ObjectAppended(object sender, ObjectEventArgs e)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                if (doc == null)
                    return;

                // Matches any command whose upper-cased name contains PASTE or COPY. All other
                // appends, including this extension's own inserts, are ignored here.
                if (doc.CommandInProgress == null || (!doc.CommandInProgress.ToUpper().Contains("PASTE") && !doc.CommandInProgress.ToUpper().Contains("COPY")))
                    return;

                DBObject dBObject = e.DBObject;

                // An object that cannot be read yet is skipped, because reading its name or XData
                // would fail.
                if (!dBObject.IsReadEnabled)
                    return;
                BlockReference blockReference = dBObject as BlockReference;
                // Block references whose name starts with "*A" are passed over without logging.
                if (blockReference != null && blockReference.BlockName != null && !blockReference.BlockName.StartsWith("*A"))
                {
                    string file = null;
                    string owner = null;
                    string landscape = null;
                    // XData written by InsertDwgAsBlock supplies the owner and landscape values
                    // used for the log entry.
                    if (XDataHelper.GetXData(blockReference, out file, out owner, out landscape))
                    {
                        BcadTools.ReadBcadVersion(out decimal cadMajor, out decimal cadMinor);
                        // The log gets the minor version value returned by ReadBcadVersion, not
                        // the major one.
                        SolriTia.Logger.Logger.Log(owner, ConstsAndEnums.CADSoftware.Bricscad + " " + cadMinor.ToString(), landscape, ConstsAndEnums.StructuralTypes.Items, true);
                    }
                    return;
                }

            }
            catch (Teigha.Runtime.Exception)
            {
            }
        }

        /// <summary>
        /// Watches one file in one directory. Only last-write changes are reported, and Changed,
        /// Created and Deleted all go to OnDatasetChanged.
        /// </summary>
        private FileSystemWatcher AddFileWatcher(string filePath, string fileName)
        {
            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = filePath;
            watcher.Filter = fileName;
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += OnDatasetChanged;
            watcher.Created += OnDatasetChanged;
            watcher.Deleted += OnDatasetChanged;
            watcher.EnableRaisingEvents = true;

            return watcher;
        }

        #endregion

        #region Library Manager

        /// <summary>Launch Library Manager UI.</summary>
        [CommandMethod("PRODLIB_MAIN", "PRODLIB_LIBRARY_MANAGER", CommandFlags.Session)]
        public void PRODLIB_LIBRARY_MANAGER()
        {
            this.OpenLibraryManager();
        }

        private void OpenLibraryManager()
        {
            // Looks for a running process named "ProdLib". When one exists, its first process gets
            // focus and no new copy starts.
            Process[] runningProcesses = Process.GetProcessesByName("ProdLib");
            if (runningProcesses.Length > 0)
            {
                // MainWindowHandle is zero when the process has no main window, and then the focus
                // call has nothing to act on.
                IntPtr handle = runningProcesses[0].MainWindowHandle;
                SetForegroundWindow(handle);
                return;
            }

            Process process = new Process();
            string directory = ApplicationClass.AssemblyDirectory;
            // The manager executable is looked for below the assembly's directory first, then
            // below its parent directory.
            string libMan = FileHelpers.PathCombine(directory, "\\ProdLib.Application\\ProdLib Manager.exe");
            if (!File.Exists(libMan))
            {
                DirectoryInfo parentDir = Directory.GetParent(directory);
                if (parentDir != null)
                {
                    directory = parentDir.FullName;
                    libMan = FileHelpers.PathCombine(directory, "ProdLib.Application\\ProdLib Manager.exe");
                }
            }
            if (File.Exists(libMan))
            {
                process.StartInfo.FileName = libMan;
                // The working directory is the application folder next to the directory where the
                // executable was found.
                process.StartInfo.WorkingDirectory = FileHelpers.PathCombine(directory, "\\ProdLib.Application");
                process.Start();
            }
            else
            {
                // Shows the last path that was tried.
                MessageBox.Show($"Could not find {libMan}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Show UI

        /// <summary>Launch supplier product catalog.</summary>
        [CommandMethod("PRODLIB_MAIN", "PRODLIB_SHOWUI", CommandFlags.Transparent)]
        public void PRODLIB_SHOWUI()
        {
            // Passes the CAD main window handle to the IPC layer, so the catalog window can be
            // tied to it.
            IPCProcessTools.SetClientWindowHwnd(Process.GetCurrentProcess().MainWindowHandle);
            Document doc = Application.DocumentManager.MdiActiveDocument;

            PromptStringOptions pStr = new PromptStringOptions("\nSupplier: ");
            pStr.AllowSpaces = false;
            // AllowSpaces is false, so a space ends the input. Ribbon and menu macros rely on
            // this, as "PRODLIB_SHOWUI <guid> " answers the prompt and ends it.
            string supplierGuid = doc.Editor.GetString(pStr).StringResult;

            ShowUI(supplierGuid);
        }

        /// <summary>show supplier product catalog.</summary>
        public void ShowUI(string supplierGuid, string userConfigurationToLoad = null)
        {
            // Only the empty string stops here.
            if (supplierGuid == "")
                return;

            // Any running catalog server is stopped first, so one catalog window is open at a
            // time.
            if (IPCManager.IsServerProcessRunning(IPCWrapper_MainWindow.AppId))
                IPCManager.StopServerProcess(IPCWrapper_MainWindow.AppId);

            IPCWrapper_MainWindow window = new IPCWrapper_MainWindow();
            // The wrapper can report Cancelled right after construction, and then nothing is
            // shown.
            if (window.Cancelled)
                return;

            BcadTools.ReadBcadVersion(out decimal cadMajor, out decimal cadMinor);
            // The catalog gets the minor version from ReadBcadVersion, the same value that the
            // append logger uses.
            window.SoftwareVersion = cadMinor;
            window.CadSoftware = ConstsAndEnums.CADSoftware.Bricscad;

            // A static field, so the supplier is shared by all wrapper instances and not stored on
            // this window.
            IPCWrapper_MainWindow.MainSupplierGUID = supplierGuid;
            if (userConfigurationToLoad != null)
                window.UserConfigurationToLoad = userConfigurationToLoad;

            // Each new window gets its own handlers. Insert, extension and restart requests all
            // come back to this instance.
            window.OnInsertRequested += this.window_OnInsertRequested;
            window.OnCADEXtensionRequested += this.window_OnCADEXtensionRequested;
            window.OnRestartUI += this.window_OnRestartUI;

            // Reset these 2 properties.
            window.UserEditedPropertyValues = null;
            // Empty values keep the new window from reusing edited values or the HTML page of an
            // earlier session.
            window.PreviousHtmlFile = "";

            window.Show();
        }

        #endregion

        #region WebLib In CAD

        /// <summary>Launch supplier product catalog for current supplier.</summary>
        [CommandMethod("PRODLIB_MAIN", "PRODLIB_WEB_LIB", CommandFlags.Session)]
        public void PRODLIB_WEB_LIB()
        {
            // The web library only runs when the WebLibInCad setting reports it as enabled for the
            // AutoCAD value of the CAD enum. Otherwise the command does nothing.
            var weblib = ProdLibAppSettings.Get().features.WebLibInCad;
            if (weblib.IsEnabled(ConstsAndEnums.CADSoftware.AutoCAD))
            {
                if (_webLibCmd == null)
                    _webLibCmd = new WebLibCommandClass(Application.MainWindow.Handle);

                _webLibCmd.Execute();
            }
        }

        #endregion

        #region Taking Action

        /// <summary>
        /// On later calls it only sets visibility. On the first call it reads the saved size and
        /// dock side, builds the palette with one panel per supplier list, and then docks it or
        /// gives it the saved floating size.
        /// </summary>
        public void CreateDockingPalette(bool visible = true)
        {
            if (_ps != null)
            {
                _ps.Visible = visible;
                return;
            }

            // Defaults used when the registry has no saved values or reading fails: 400 by 800,
            // docked left.
            int width = 400;
            int height = 800;
            DockSides dockSide = DockSides.Left;

            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(regKeyPaletteVisibilityState);
                // The values are cast to int directly. SavePanelStateToRegistry writes them as
                // ints, so they come back as DWORDs.
                width = (int)key.GetValue("Width", width);
                height = (int)key.GetValue("Height", height);
                dockSide = (DockSides)(int)key.GetValue("DockSides", (int)dockSide);
                key.Close();
            }
            catch { }

            _ps = new AutoHidePaletteSet("ProdLib Libraries");
            // The panels are filled before the palette is shown, so it never appears empty.
            this.FillSupplierLists();
            _ps.Visible = visible;
            _ps.Icon = UIHelpers.IconFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "logo_16.png"));
            // Docking is only allowed on the left and right edges.
            _ps.DockEnabled = DockSides.Left | DockSides.Right;

            // A saved dock side of None means the palette was floating, so the saved size is
            // restored instead of a dock side.
            if (dockSide == DockSides.None)
                _ps.Size = new System.Drawing.Size(width, height);
            else
                _ps.Dock = dockSide;
        }

        /// <summary>
        /// Stores visibility, size and dock side under the version-specific key read by
        /// PRODLIB_LOAD and CreateDockingPalette. Nothing is written before the palette exists, and
        /// registry errors are ignored.
        /// </summary>
        public static void SavePanelStateToRegistry()
        {
            try
            {
                if (_ps != null)
                {
                    RegistryKey key = Registry.CurrentUser.CreateSubKey(regKeyPaletteVisibilityState);
                    key.SetValue("IsVisible", _ps.Visible);
                    key.SetValue("Width", _ps.Size.Width);
                    key.SetValue("Height", _ps.Size.Height);
                    // The dock side is stored as an int, so CreateDockingPalette can cast it back
                    // to DockSides.
                    key.SetValue("DockSides", (int)_ps.Dock);
                    key.Close();
                }

            }
            catch { }
        }

        /// <summary>Switch visibility of the Product Catalog docking panel.</summary>
        [CommandMethod("PRODLIB_MAIN", "PRODLIB_SHOW_HIDE_PRODLIB", CommandFlags.Session)]
        public void PRODLIB_SHOW_HIDE_PRODLIB()
        {
            // With no palette yet, the argument is !false, so the palette is created visible.
            CreateDockingPalette(!(_ps != null ? _ps.Visible : false));
        }

        /// <summary>
        /// Adds one palette panel per generated supplier list, wires its events, reopens the last
        /// active tab, and then follows theme changes. It runs when the palette set is first
        /// created.
        /// </summary>
        private void FillSupplierLists()
        {
            // COLORTHEME 0 selects the dark colors and any other value the light ones.
            PanelSettings.ThemeColors tc = ((short)Application.GetSystemVariable("COLORTHEME") == 0) ?
                PanelSettings.ThemeColors.kAcadDARK : PanelSettings.ThemeColors.kAcadLIGHT;

            List<SupplierList> panelList = Generator.GeneratePanels(tc, ConstsAndEnums.CADSoftware.AutoCAD);
            foreach (SupplierList sl in panelList)
            {
                AddEventTriggers(sl);

                _ps.AddVisual(sl.Settings.Name, sl);
            }

            // MAKE SURE THE TAB THAT WAS OPEN LAST TIME THIS DOCUMENTS CLOSED IS ACTIVE ON STARTUP
            int active = panelList.FindIndex(x => x.Settings.Name == Generator.ActiveTabName);
            if (active > -1)
                _ps.Activate(active);

            // The handler captures this call's panel list, so a theme change recolors exactly
            // those panel objects.
            Application.SystemVariableChanged += (s, e) =>
            {
                if (e.Name == "COLORTHEME" && e.Changed && panelList != null)
                {
                    PanelSettings.ThemeColors newTc = ((short)Application.GetSystemVariable("COLORTHEME") == 0) ?
                    PanelSettings.ThemeColors.kAcadDARK : PanelSettings.ThemeColors.kAcadLIGHT;

                    foreach (SupplierList panel in panelList)
                        panel.ChangeThemeColors(newTc);
                }
            };
        }

        /// <summary>
        /// Runs the command text sent by a palette panel in the active document. The added space
        /// ends the command, as it does in the ribbon macros.
        /// </summary>
        private static void DockingPanel_CADCommandCalled(object sender, CADCommandCalledEventArgs e)
        {
            if (e.CommandArgs != "")
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                doc.SendStringToExecute(e.CommandArgs + " ", false, false, false);
            }
        }

        /// <summary>
        /// Replaces every palette panel with one "Search Results" panel for the current search.
        /// </summary>
        private static void DockingPanel_SearchCommandCalled(object sender, SearchCommandCalledEventArgs e)
        {
            if (e.CommandArgs != "")
            {
                int panelCount = _ps.Count;
                // The count is taken before removing, and index 0 is removed each time because the
                // remaining panels shift down. For 3 panels that means three calls to Remove(0).
                for (int i = 0; i < panelCount; i++)
                {
                    _ps.Remove(0);
                }
                PanelSettings.ThemeColors tc = ((short)Application.GetSystemVariable("COLORTHEME") == 0) ?
                PanelSettings.ThemeColors.kAcadDARK : PanelSettings.ThemeColors.kAcadLIGHT;

                SupplierList panel = Generator.GenerateSearchResults(tc, ConstsAndEnums.CADSoftware.AutoCAD);
                AddEventTriggers(panel);
                _ps.AddVisual("Search Results", panel);
            }
        }

        private static void DockingPanel_ClearSearchCommandCalled(object sender, ClearSearchCommandCalledEventArgs e)
        {
            // Only acts while the palette shows the single search panel. It then rebuilds the
            // normal supplier panels.
            if (_ps.Count == 1 && _ps[0].Name == "Search Results")
            {
                RefreshDockingPanelContent();
            }
        }

        /// <summary>
        /// Rebuilds the normal supplier panels after a search: it removes all panels, generates
        /// them again with the current theme, wires their events and reactivates the saved tab.
        /// </summary>
        private static void RefreshDockingPanelContent()
        {
            int panelCount = _ps.Count;
            for (int i = 0; i < panelCount; i++)
            {
                _ps.Remove(0);
            }
            PanelSettings.ThemeColors tc = ((short)Application.GetSystemVariable("COLORTHEME") == 0) ?
                PanelSettings.ThemeColors.kAcadDARK : PanelSettings.ThemeColors.kAcadLIGHT;

            var result = Generator.GeneratePanels(tc, ConstsAndEnums.CADSoftware.AutoCAD);
            foreach (SupplierList panel in result)
            {
                AddEventTriggers(panel);
                _ps.AddVisual(panel.Settings.Name, panel);
            }
            int active = result.FindIndex(x => x.Settings.Name == Generator.ActiveTabName);
            if (active > -1)
                _ps.Activate(active);
        }

        /// <summary>
        /// Every panel that is added, including the search results panel, needs these handlers so
        /// that commands and search requests from it reach the palette code.
        /// </summary>
        private static void AddEventTriggers(SupplierList panel)
        {
            panel.CADCommandCalled += DockingPanel_CADCommandCalled;
            panel.SearchControl.SearchCommandCalled += DockingPanel_SearchCommandCalled;
            panel.SearchControl.ClearSearchCommandCalled += DockingPanel_ClearSearchCommandCalled;
        }

        /// <summary>
        /// Copies the drawing into the current drawing as a block definition and places a reference
        /// with two jigs, first position and then rotation. It then sets the numeric dynamic
        /// properties from the catalog values and attaches XData. Cancelling either jig ends the
        /// method before anything is committed.
        /// </summary>
        public static void InsertDwgAsBlock(string dwgpath, string supplierguid, string itemguid, Dictionary<string, PropertyValueInfo> propertyvalues, bool enableDoNotSetCADParametersForAttachment)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;

            // The request comes from a catalog window event and not from a command, so the
            // document has to be locked before its database is changed.
            using (DocumentLock DocumentLock = acDoc.LockDocument())
            {
                Database localDb = acDoc.Database;
                Editor ed = acDoc.Editor;
                string dwgPath = dwgpath;
                ObjectId btrId = ObjectId.Null;
                // Start a transaction
                using (Transaction tr = localDb.TransactionManager.StartTransaction())
                {
                    BlockTable bt = localDb.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                    BlockTableRecord currSpace = (BlockTableRecord)tr.GetObject(localDb.CurrentSpaceId, OpenMode.ForWrite);

                    // The block is named after the file, with spaces trimmed: "C:\lib\ Pump A
                    // .dwg" gives "Pump A".
                    string blockName = Path.GetFileNameWithoutExtension(dwgPath).Trim(' ');

                    // Import block from external DWG file

                    if (dwgPath.ToLower().Contains(".dxf"))
                    {
                        // DXF files are read with DxfIn
                        using (Database dwgDb = new Database(false, true))
                        {
                            string temp = ElreRia.Helpers.GetDataFolderPath(CommonHelpers.EDataFolder.Temp);
                            dwgDb.DxfIn(dwgPath, FileHelpers.PathCombine(temp, "DxfInLog.txt"));
                            // The source database is read into a separate in-memory database and
                            // then copied in as a block definition named blockName. Insert returns
                            // that definition's id.
                            btrId = localDb.Insert(blockName, dwgDb, true);
                        }
                    }
                    else
                    {
                        using (Database dwgDb = new Database(false, true))
                        {
                            dwgDb.ReadDwgFile(dwgPath, System.IO.FileShare.Read, false, "");
                            btrId = localDb.Insert(blockName, dwgDb, true);
                        }
                    }

                    // The reference starts at the origin and is then moved into the current UCS,
                    // so its start position and rotation follow the UCS.
                    BlockReference br = new BlockReference(Point3d.Origin, btrId);
                    br.TransformBy(ed.CurrentUserCoordinateSystem);
                    // The reference is added to the current space before the jigs, because
                    // attribute references can only be appended to a reference that is already in
                    // the database.
                    currSpace.AppendEntity(br);
                    tr.AddNewlyCreatedDBObject(br, true);

                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt[blockName], OpenMode.ForRead);
                    // See if the block has any attributes
                    Dictionary<ObjectId, ObjectId> cloned = new Dictionary<ObjectId, ObjectId>();
                    if (btr.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in btr)
                        {
                            AttributeDefinition ad = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                            // Constant attributes are skipped, because their text comes from the
                            // definition and has no reference of its own.
                            if (ad != null && !ad.Constant)
                            {
                                AttributeReference ar = new AttributeReference();
                                ar.SetAttributeFromBlock(ad, br.BlockTransform);
                                ar.Position = ad.Position.TransformBy(br.BlockTransform);
                                // Text that is not base-left justified is placed by its alignment
                                // point, so that point has to be transformed as well.
                                if (ad.Justify != AttachmentPoint.BaseLeft)
                                {
                                    ar.AlignmentPoint = ad.AlignmentPoint.TransformBy(br.BlockTransform);
                                }
                                if (ar.IsMTextAttribute)
                                {
                                    ar.UpdateMTextAttribute();
                                }

                                // Every non-constant attribute gets a field expression that points
                                // at this new reference. The object id's text form has its
                                // parentheses removed, so "(123)" becomes "123", as the field
                                // syntax needs.
                                ar.TextString = @"%<\AcObjProp Object(%<\_ObjId " + br.ObjectId.ToString().Replace("(", "").Replace(")", "") + ">%).Parameter(1).UpdatedDistance \\f \"%lu2%pr0\">%";

                                ObjectId newAttId = br.AttributeCollection.AppendAttribute(ar);
                                tr.AddNewlyCreatedDBObject(ar, true);
                                cloned.Add(newAttId, ad.ObjectId);
                            }
                        }
                    }

                    // Prompt for the insertion point using the jig
                    InsertBlockJig jig1 = new InsertBlockJig(br);
                    // Leaving here disposes the transaction without Commit, which aborts it. The
                    // imported definition, the reference and its attributes are all rolled back
                    // and no XData is set.
                    if (ed.Drag(jig1).Status != PromptStatus.OK)
                        return;

                    // Prompt for the rotation using the jig
                    RotateBlockJig jig2 = new RotateBlockJig(br, tr, cloned);

                    if (ed.Drag(jig2).Status != PromptStatus.OK)
                        return;
                    // Applies the final angle and the attribute layout once more after the drag
                    // ends.
                    jig2.UpdateRotation();

                    // set the new blockref to the id variable of the method
                    btrId = br.ObjectId;


                    // Commit the transaction
                    tr.Commit();
                }

                // Different transaction, since we have to read the new blockRef first, before trying to add XData and update the dynamic blockVisibility attribute
                using (Transaction tr = localDb.TransactionManager.StartTransaction())
                {
                    BlockReference br = tr.GetObject(btrId, OpenMode.ForWrite) as BlockReference;

                    if (br != null && br.IsDynamicBlock)
                    {
                        // Each dynamic property is checked against every catalog value. When
                        // several values share a property name, the last one wins.
                        foreach (DynamicBlockReferenceProperty prop in br.DynamicBlockReferencePropertyCollection)
                        {
                            foreach (PropertyValueInfo pvi in propertyvalues.Values)
                            {
                                bool ok = true;
                                // When this option is on, values whose row is marked
                                // DoNotSetCADParameter are not applied.
                                if (enableDoNotSetCADParametersForAttachment)
                                {
                                    if (pvi.PropertyValueRow != null)
                                        if (pvi.PropertyValueRow.DoNotSetCADParameter)
                                            ok = false;
                                }

                                if (ok && pvi.AutoCADPropertyName == prop.PropertyName && pvi.ValueTypeGUID == "valuetype_double")
                                {
                                    // Commas become dots and the text is parsed with the invariant
                                    // culture, so "12,5" and "12.5" both give 12.5. Text that
                                    // still does not parse throws out of this method.
                                    prop.Value = double.Parse(pvi.FinalValue.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }

                    tr.Commit();
                }

                // Writes the supplier, item and file XData that Database_ObjectAppended reads
                // later. It runs after both commits, inside the document lock.
                XDataHelper.SetXData(btrId, supplierguid, itemguid, dwgpath);
            }
        }

        /// <summary>
        /// Inserts a Revit family through the import command after checking the extension and that
        /// the file exists. Errors are shown in a message box and not thrown.
        /// </summary>
        public void InsertRfa(InsertRequestEventArgs e)
        {
            try
            {
                Document acDoc = Application.DocumentManager.MdiActiveDocument;

                string filename = e.FullFilename;

                // The extension must be exactly ".rfa" for the insert to go on.
                if (Path.GetExtension(filename) != ".rfa")
                    throw new Exception("Wrong type of file: " + Path.GetFileName(filename));

                if (!System.IO.File.Exists(filename))
                    throw new Exception("File does not exist: " + filename);

                if (!_exclamationShown)
                {
                    System.Windows.MessageBox.Show("Imported Revit Families will have default values of parameters.", "Import", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    _exclamationShown = true;
                }

                // FILEDIA 0 makes import read the file name from the command line. The old value
                // is kept so it can be restored.
                int filedia = Convert.ToInt32(Application.GetSystemVariable("FILEDIA"));
                Application.SetSystemVariable("FILEDIA", 0);
                bool queued = false;
                try
                {
                    // SendStringToExecute is queued and runs later, so FILEDIA is restored by a
                    // command queued after _import.
                    acDoc.SendStringToExecute($"._import \"{filename}\"\n" + (filedia != 0 ? $"FILEDIA\n{filedia}\n" : ""), true, false, false);
                    queued = true;
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    // FILEDIA is written back here only when queuing failed and its old value was
                    // non-zero, since a zero value is already in place.
                    if (filedia != 0 && !queued)
                        Application.SetSystemVariable("FILEDIA", filedia);
                }
            }
            catch (System.Exception ex)
            {
                ShowMessage(ex.Message, true);
            }
        }

        /// <summary>
        /// Asks for a point in the active document. It returns false only when the user cancels;
        /// any other status, even one other than OK, returns true with the prompt's value.
        /// </summary>
        public static bool AskForInsertionPoint(out Point3d point)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // additional possible useful info: acDoc.ActiveLayoutBlockTableRecord Property

            // Prompt user for insertion point
            PromptPointResult pPtRes;
            PromptPointOptions pPtOpts = new PromptPointOptions("");

            // Prompt for the start point
            pPtOpts.Message = "\nEnter the insertion point: ";
            pPtRes = acDoc.Editor.GetPoint(pPtOpts);
            // The out parameter is set before the status check, so it has a value even when the
            // method returns false.
            point = pPtRes.Value;

            // Exit if the user presses ESC or cancels the command
            if (pPtRes.Status == PromptStatus.Cancel)
                return false;

            return true;
        }
        #endregion

        #region Manage Bricscad Artificial/Partial MENU
        /// <summary>
        /// Keeps the menu group when the loaded one already matches the current suppliers.
        /// Otherwise it unloads the group, writes a new partial CUI file and loads it.
        /// </summary>
        public void CreateOrUpdateMenu()
        {
            AcadApplication app = Application.AcadApplication as AcadApplication;

            GetSuppliers(out List<ProdLibDataset.SuppliersRow> preinstalled_, out List<ProdLibDataset.SuppliersRow> suppliers_, out List<ProdLibDataset.SuppliersRow> customSuppliers_);

            bool createMenu = true;

            // 1. Remove if loaded
            foreach (AcadMenuGroup mg in app.MenuGroups)
            {
                // If no group with the menu name is loaded, createMenu stays true and a fresh menu
                // is built.
                if (mg.Name == _menuName)
                {
                    HashSet<string> items = new HashSet<string>();
                    // Labels are collected only when the group has exactly one menu. Otherwise the
                    // set stays empty, the Manage label is not found, and the group is rebuilt.
                    if (mg.Menus.Count == 1)
                    {
                        foreach (AcadPopupMenuItem item in mg.Menus.Item(0))
                        {
                            if (item.Type == AcMenuItemType.acMenuItem)
                            {
                                items.Add(item.Label);
                            }
                        }
                    }

                    bool mod = false;
                    if (items.Contains(_libraryManagerLabel))
                    {
                        items.Remove(_libraryManagerLabel);

                        // The three supplier lists are checked in order: preinstalled, installed,
                        // then custom. Each matched name is removed from the set, and the first
                        // supplier without a matching label marks the menu as changed.
                        for (int i = 0; i < 3 && !mod; ++i)
                        {
                            List<ProdLibDataset.SuppliersRow> main_supp = i == 0 ? preinstalled_ : i == 1 ? suppliers_ : customSuppliers_;

                            foreach (ProdLibDataset.SuppliersRow sup in main_supp)
                            {
                                // FixName puts a line break in multi-word names, so the comparison
                                // uses that form of the name.
                                string name = FixName(sup.Name);
                                if (items.Contains(name))
                                {
                                    items.Remove(name);
                                }
                                else
                                {
                                    mod = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        mod = true;
                    }

                    if (!mod)
                    {
                        mod = false;
                        if (items.Contains(_dockingPanelLabel))
                        {
                            items.Remove(_dockingPanelLabel);

                            for (int i = 0; i < 3 && !mod; ++i)
                            {
                                List<ProdLibDataset.SuppliersRow> main_supp = i == 0 ? preinstalled_ : i == 1 ? suppliers_ : customSuppliers_;

                                foreach (ProdLibDataset.SuppliersRow sup in main_supp)
                                {
                                    string name = FixName(sup.Name);
                                    if (items.Contains(name))
                                    {
                                        items.Remove(name);
                                    }
                                    else
                                    {
                                        mod = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            mod = true;
                        }
                    }

                    // The group is kept only when nothing differed and every collected label was
                    // accounted for. Leftover labels, such as those of suppliers that were
                    // removed, force a rebuild.
                    if (!mod && items.Count == 0)
                        createMenu = false;
                    else
                        mg.Unload();
                }
            }

            if (!createMenu)
                return;

            // The partial CUI file is written in the public data folder and loaded from there once
            // it is saved.
            PartialCUICreator creator = new PartialCUICreator(System.IO.Path.Combine(Helpers.GetPublicDMDFolderPath(), _cuiFile));
            creator.CreateMenuGroup(_menuName);

            {
                string logo = System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_icon_gears_32.png");
                creator.AddMenuItem(_libraryManagerLabel, COMMAND_PRODLIB_LIBRARY_MANAGER, _libraryManagerDescription, logo);

                logo = System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_panel.png");
                creator.AddMenuItem(_dockingPanelLabel, COMMAND_PRODLIB_SHOW_HIDE_PRODLIB, _dockingPanelDescription, logo);

                WebLibInCad weblib = ProdLibAppSettings.Get().features.WebLibInCad;
                if (weblib.IsEnabled(ConstsAndEnums.CADSoftware.AutoCAD))
                {
                    logo = System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_weblib_32.png");
                    creator.AddMenuItem(_webLibLabel, COMMAND_PRODLIB_WEB_LIB, weblib.name, logo);
                }

                // Menu order: Manage, Libraries, the optional WebLib item, the preinstalled
                // suppliers, a separator, then one name-sorted block per user group, the remaining
                // suppliers, and last the custom suppliers.
                foreach (ProdLibDataset.SuppliersRow sup in preinstalled_)
                {
                    creator.AddMenuItem(sup);
                }

                creator.AddSeparator();

                string path = Helpers.GetUserSettingsDatasetPath();
                UserSettings userSettings = new UserSettings();
                // This is the same list object as suppliers_, so the removals below also change
                // suppliers_.
                var allSuppliers = suppliers_;

                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        userSettings.SafeReadXml(path);

                        for (int l = 0; l < userSettings.Groups.Count; l++)
                        {
                            // Find current Group name in xml for Categories.
                            List<UserSettings.SupplierGUIDRow> currentRows = userSettings.Groups[l].GetSupplierGUIDRows().ToList();

                            if (currentRows != null && currentRows.Count > 0)
                            {
                                List<ProdLibDataset.SuppliersRow> tempsr = new List<ProdLibDataset.SuppliersRow>();

                                foreach (var supplierRow in currentRows)
                                {
                                    var curr = allSuppliers.FirstOrDefault(x => x.GUID == supplierRow.SupplierGUID_Column);
                                    if (curr != null)
                                    {
                                        tempsr.Add(curr);
                                        // A supplier taken by a group is removed from the shared
                                        // list. If it is in groups 1 and 3, it appears only under
                                        // group 1 and not again among the ungrouped suppliers.
                                        allSuppliers.Remove(curr);
                                    }
                                }

                                if (tempsr.Count > 0)
                                {
                                    tempsr.Sort(delegate (ProdLibDataset.SuppliersRow emp1, ProdLibDataset.SuppliersRow emp2)
                                    {
                                        return emp1.Name.CompareTo(emp2.Name);
                                    });
                                    tempsr.ForEach(delegate (ProdLibDataset.SuppliersRow row)
                                    {
                                        creator.AddMenuItem(row);
                                    });

                                    creator.AddSeparator();
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }

                for (int c = 0; c < allSuppliers.Count; c++)
                {
                    creator.AddMenuItem(allSuppliers[c]);
                }

                if (customSuppliers_.Count > 0)
                {
                    // The separator is only added when ungrouped suppliers were listed just before
                    // the custom ones.
                    if (allSuppliers.Count > 0)
                        creator.AddSeparator();

                    foreach (ProdLibDataset.SuppliersRow sup in customSuppliers_)
                    {
                        creator.AddMenuItem(sup);
                    }
                }

                creator.Save();
                // The group is loaded from the file path that the creator has just saved.
                app.MenuGroups.Load(creator._path);
            }
        }
        #endregion

        #region Manage Bricscad ribbon

        /// <summary>
        /// Runs when the ribbon control finishes loading, which can be after PRODLIB_LOAD, so that
        /// the tab gets its buttons.
        /// </summary>
        private void RibbonControlLoaded(object sender, EventArgs e)
        {
            CreateOrUpdateRibbonButtons();
        }

        /// <summary>
        /// Rebuilds the tab from scratch. Its first panel holds the fixed buttons and the
        /// preinstalled suppliers, then come one panel per user group, a "Libraries" panel for
        /// ungrouped suppliers and a "My libraries" panel for custom suppliers. Empty panels are
        /// removed at the end, and errors are shown in a message box.
        /// </summary>
        public void CreateOrUpdateRibbonButtons()
        {

            try
            {
                RibbonControl ribbon = Bricscad.Windows.ComponentManager.Ribbon;
                if (ribbon == null)
                    return;

                bool activeTab = false;

                // remove existing panels:
                var tab = ribbon.FindTab("ProdLib");
                if (tab != null)
                {
                    // Remembers whether the user was on this tab, so it can be shown again after
                    // its panels are replaced.
                    activeTab = ribbon.ActiveTab.Id == "ProdLib";

                    // n is read once, and index 0 is removed n times because the remaining panels
                    // shift down after each removal.
                    for (int i = 0, n = tab.Panels.Count; i < n; i++)
                    {
                        tab.Panels.RemoveAt(0);
                    }
                }
                else
                {
                    tab = new RibbonTab { Title = "ProdLib", Id = "ProdLib" };

                    // We want to make sure that the active tab is restored after we add our new ribbon tab...
                    var activeTabTemp = ribbon.ActiveTab;
                    ribbon.Tabs.Add(tab);
                    ribbon.ActiveTab = activeTabTemp;
                }

                RibbonPanel panel = new RibbonPanel();
                var panelsource1 = new RibbonPanelSource { Title = "Prodlib" };
                var panel1 = new RibbonPanel
                {
                    Source = panelsource1
                };
                // This first panel gets Manage, Libraries, the optional WebLib button and, further
                // down, every preinstalled supplier.
                tab.Panels.Add(panel1);

                // We add these two buttons first, to be able to disable them for trial licences.
                string logo = System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_icon_gears_32.png");
                CreateOrUpdateRibbonButton(panelsource1, COMMAND_PRODLIB_LIBRARY_MANAGER, "Manage", "Install, update and remove libraries", logo);

                logo = System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_panel.png");
                var img = UIHelpers.ImageSourceFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_panel.png"));
                CreateOrUpdateRibbonButton(panelsource1, COMMAND_PRODLIB_SHOW_HIDE_PRODLIB, "Libraries", "Show/Hide ProdLib Libraries", logo);

                WebLibInCad weblib = ProdLibAppSettings.Get().features.WebLibInCad;
                if (weblib.IsEnabled(ConstsAndEnums.CADSoftware.AutoCAD))
                {
                    logo = System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_weblib_32.png");
                    CreateOrUpdateRibbonButton(panelsource1, COMMAND_PRODLIB_WEB_LIB, weblib.name, weblib.description, logo);
                }

                // Get a two group member-panel list first:
                Dictionary<string, RibbonPanelSource> ribbonPanels_GroupMembers = new Dictionary<string, RibbonPanelSource>();

                string path = Helpers.GetUserSettingsDatasetPath();
                UserSettings userSettings = new UserSettings();
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        userSettings.SafeReadXml(path);

                        int panelCount = 1;
                        for (int l = 0; l < userSettings.Groups.Count; l++)
                        {
                            // Find current Group name in xml for Categories.
                            List<UserSettings.SupplierGUIDRow> currentRows = userSettings.Groups[l].GetSupplierGUIDRows().ToList();

                            if (currentRows != null && currentRows.Count > 0)
                            {
                                // One panel is added per group that has supplier rows. Group
                                // panels that stay empty are removed by the cleanup loop further
                                // down.
                                var ribbonPanelSourceGroup = new RibbonPanelSource { Title = userSettings.Groups[l].Name };
                                RibbonPanel rp = new RibbonPanel
                                {
                                    Source = ribbonPanelSourceGroup
                                };
                                tab.Panels.Add(rp);

                                if (rp != null)
                                {
                                    panelCount++;
                                    currentRows.ForEach(x => ribbonPanels_GroupMembers.Add(x.SupplierGUID_Column.ToString(), ribbonPanelSourceGroup));
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }

                RibbonPanelSource ribbonPanelSource1 = null; // Panel with no customer group
                // Suppliers that belong to no group go into this panel.
                ribbonPanelSource1 = new RibbonPanelSource { Title = "Libraries" };

                var panel2 = new RibbonPanel
                {
                    Source = ribbonPanelSource1
                };
                tab.Panels.Add(panel2);

                GetSuppliers(out List<ProdLibDataset.SuppliersRow> preinstalled_, out List<ProdLibDataset.SuppliersRow> suppliers_, out List<ProdLibDataset.SuppliersRow> customSuppliers_);

                foreach (ProdLibDataset.SuppliersRow row in suppliers_)
                {
                    RibbonPanelSource ribbonPanelSource = null; // Panel used depending on the panel it is assigned to
                    bool addNewRow = false;
                    bool insertSeperatorAfter = false;

                    RibbonPanelSource b;
                    if (ribbonPanels_GroupMembers.TryGetValue(row.GUID, out b) && b != null)
                    {
                        ribbonPanelSource = b;
                        // In group panels, items after the first five start new rows. addNewRow is
                        // true once the panel has 5 items. The separator flag uses the remainder
                        // of (count − 6) / 2 divided by 10: at count 7, (1)/2 = 0 leaves remainder
                        // 0 and the flag is set; at 25, 19/2 = 9 leaves remainder 9 and it is not
                        // set.
                        int columns = 5;
                        int panelBreaks = 10;
                        addNewRow = ribbonPanelSource.Items.Count >= columns;
                        var rest = (int)Math.DivRem((ribbonPanelSource.Items.Count - columns - 1) / 2, panelBreaks, out int result);
                        insertSeperatorAfter = ribbonPanelSource.Items.Count > columns && result == 0;

                        // When exactly five items are in place, a panel break is added, so the
                        // following buttons go into the panel's overflow part. Breaks and
                        // separators count as items in the checks above.
                        if (ribbonPanelSource.Items.Count == columns)
                        {
                            ribbonPanelSource.Items.Add(new RibbonPanelBreak());
                        }
                    }
                    else
                    {
                        ribbonPanelSource = ribbonPanelSource1;
                    }

                    string logoPath = GetLogoImagePath(row.Name, Helpers.GetSupplierSmallLogoImage(row.GUID));
                    // The macro "PRODLIB_SHOWUI <guid> " starts the command and answers its
                    // supplier prompt.
                    CreateOrUpdateRibbonButton(ribbonPanelSource, COMMAND_PRODLIB_SHOWUI + row.GUID + " ", FixName(row.Name), string.Format("Launch {0} User Interface", row.Name), logoPath, addNewRow, insertSeperatorAfter);
                }
                // The Libraries panel was added last, so when no ungrouped supplier went into it,
                // removing the last panel removes that panel.
                if (ribbonPanelSource1.Items.Count == 0)
                    tab.Panels.RemoveAt(tab.Panels.Count - 1);

                foreach (ProdLibDataset.SuppliersRow row in preinstalled_)
                {
                    string logoPath = GetLogoImagePath(row.Name, Helpers.GetSupplierSmallLogoImage(row.GUID));
                    CreateOrUpdateRibbonButton(panelsource1, COMMAND_PRODLIB_SHOWUI + row.GUID + " ", FixName(row.Name), string.Format("Launch {0} User Interface", row.Name), logoPath);
                }

                if (customSuppliers_.Count > 0)
                {
                    var ribbonPanelSourceGroup = new RibbonPanelSource { Title = "My libraries" };
                    RibbonPanel rp = new RibbonPanel
                    {
                        Source = ribbonPanelSourceGroup
                    };
                    tab.Panels.Add(rp);

                    foreach (ProdLibDataset.SuppliersRow row in customSuppliers_)
                    {
                        string logoPath = GetLogoImagePath(row.Name, Helpers.GetSupplierSmallLogoImage(row.GUID));
                        CreateOrUpdateRibbonButton(ribbonPanelSourceGroup, COMMAND_PRODLIB_SHOWUI + row.GUID + " ", FixName(row.Name), string.Format("Launch {0} User Interface", row.Name), logoPath);
                    }
                }

                // A panel cannot be removed while the collection is being enumerated, so one empty
                // panel is found and removed per pass until a pass finds none.
                while (true)
                {
                    RibbonPanel toDelete = null;

                    foreach (RibbonPanel panelToCheck in tab.Panels)
                    {
                        if (panelToCheck.Source.Items.Count == 0)
                        {
                            toDelete = panelToCheck;
                            break;
                        }
                    }

                    if (toDelete == null)
                        break;

                    tab.Panels.Remove(toDelete);
                }

                // When the tab was active, the active tab is switched to the first tab and then
                // back, which shows the rebuilt tab again.
                if (activeTab)
                {
                    ribbon.ActiveTab = ribbon.Tabs.FirstOrDefault();
                    ribbon.ActiveTab = tab;
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, true);
            }

        }

        /// <summary>
        /// Builds three supplier lists: preinstalled and installed ones from the main dataset, and
        /// custom ones from the custom datasets. Only suppliers with bit 1 of CADPlatforms set are
        /// kept; for example 3 is kept and 2 is not. Errors in either part are shown, and the lists
        /// keep whatever was added before the error.
        /// </summary>
        private void GetSuppliers(out List<ProdLibDataset.SuppliersRow> preinstalled_, out List<ProdLibDataset.SuppliersRow> suppliers_, out List<ProdLibDataset.SuppliersRow> customSuppliers_)
        {
            preinstalled_ = new List<ProdLibDataset.SuppliersRow>();
            suppliers_ = new List<ProdLibDataset.SuppliersRow>();
            customSuppliers_ = new List<ProdLibDataset.SuppliersRow>();
            try
            {
                string datasetPath = Helpers.GetInstalledSuppliersDatasetPath();

                InstalledSuppliersDataset installedDS = new InstalledSuppliersDataset();
                installedDS.SafeReadXml(datasetPath, ReadXmlExtension.Mode.Standard);

                string path = Helpers.GetSolriTiaDatasetPath();
                ProdLibDataset ds = new ProdLibDataset();
                if (System.IO.File.Exists(path))
                {
                    // A failed read of the main dataset leaves the whole method, so the custom
                    // suppliers are not loaded either and all three lists stay empty.
                    if (!ds.SafeReadXml(path, ReadXmlExtension.Mode.Standard))
                        return;

                    foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in installedDS.InstalledSuppliers)
                    {
                        foreach (ProdLibDataset.SuppliersRow row2 in ds.Suppliers)
                        {
                            // A non-preinstalled supplier is listed only if the
                            // installed-suppliers dataset has its GUID.
                            if (row2.GUID == row.SupplierGUID)
                            {
                                if (row2.IsPreInstalledNull() || row2.PreInstalled == false)
                                {
                                    if (!row2.IsCADPlatformsNull() && (row2.CADPlatforms & 1) > 0)
                                    {
                                        suppliers_.Add(row2);
                                    }
                                }
                            }
                        }
                    }

                    foreach (ProdLibDataset.SuppliersRow row2 in ds.Suppliers)
                    {
                        // Preinstalled suppliers are taken straight from the main dataset, whether
                        // or not they appear in the installed list.
                        if (!row2.IsPreInstalledNull() && row2.PreInstalled == true)
                        {
                            if (!row2.IsCADPlatformsNull() && (row2.CADPlatforms & 1) > 0)
                            {
                                preinstalled_.Add(row2);
                            }
                        }
                    }

                    // Both lists are sorted by name with string.CompareTo, which compares using
                    // the current culture.
                    preinstalled_.Sort(delegate (ProdLibDataset.SuppliersRow emp1, ProdLibDataset.SuppliersRow emp2)
                    {
                        return emp1.Name.CompareTo(emp2.Name);
                    });

                    suppliers_.Sort(delegate (ProdLibDataset.SuppliersRow emp1, ProdLibDataset.SuppliersRow emp2)
                    {
                        return emp1.Name.CompareTo(emp2.Name);
                    });
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, true);
            }

            try
            {
                // Look for custom internal suppliers
                bool useNetworkFolder = false;
                var clientSettings = new ProdLib_Common.ClientSettings.ClientSettings();
                if (System.IO.File.Exists(Helpers.GetClientSettingsDatasetPath()))
                {
                    clientSettings.SafeReadXml(Helpers.GetClientSettingsDatasetPath());
                    // When the first settings row asks for the centralized data path, the custom
                    // datasets are read from the network folder.
                    if (clientSettings.Singles[0].UseCentralizedDataPath)
                        useNetworkFolder = true;
                }
                string customInstalledSuppliersDatasetPath = Helpers.GetCustomInstalledSuppliersDatasetPath(useNetworkFolder);
                string customProdLibDatasetPath = Helpers.GetCustomSolriTiaDatasetPath(useNetworkFolder);

                InstalledSuppliersDataset customInstalledDS = new InstalledSuppliersDataset();
                customInstalledDS.SafeReadXml(customInstalledSuppliersDatasetPath, ReadXmlExtension.Mode.Custom);
                if (customInstalledDS.InstalledSuppliers.Count > 0)
                {
                    // Rows without an Index get 0, 1, 2 and so on in dataset order. The counter
                    // only advances for those rows, so indexes [null, 5, null] become [0, 5, 1]
                    // before the rows are sorted with the comparer.
                    int i = 0;
                    foreach (InstalledSuppliersDataset.InstalledSuppliersRow installedSuppliersRow in customInstalledDS.InstalledSuppliers)
                    {
                        if (installedSuppliersRow.IsIndexNull())
                        {
                            installedSuppliersRow.Index = i++;
                        }
                    }

                    List<InstalledSuppliersDataset.InstalledSuppliersRow> rows = customInstalledDS.InstalledSuppliers.ToList();
                    rows.Sort(new ElreRia.InstalledSuppliersRowIndexComparer());

                    ProdLibDataset customDS = new ProdLibDataset();
                    if (System.IO.File.Exists(customProdLibDatasetPath))
                    {
                        customDS.SafeReadXml(customProdLibDatasetPath, ReadXmlExtension.Mode.Custom);
                        foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in rows)
                        {
                            // A row with no supplier GUID matches nothing. When several suppliers
                            // share the GUID, the first one is used.
                            var tempRows = customDS.Suppliers.Cast<ProdLibDataset.SuppliersRow>().Where(suppliersrow => !row.IsSupplierGUIDNull() && suppliersrow.GUID == row.SupplierGUID);
                            if (tempRows.Count() > 0)
                            {
                                var tempSupplierRow = tempRows.First();
                                if (!tempSupplierRow.IsCADPlatformsNull() && (tempSupplierRow.CADPlatforms & 1) > 0)
                                {
                                    customSuppliers_.Add(tempSupplierRow);
                                }
                            }
                        }
                    }
                    else
                    {
                        customDS.SafeReadXml(customProdLibDatasetPath, ReadXmlExtension.Mode.Custom);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, true);
            }
        }

        /// <summary>
        /// When the panel already has a button with the same command, only its text and tooltip are
        /// updated. Otherwise a new large button is added, with an optional row break before it and
        /// a line separator after it. All exceptions are swallowed, so a failure just leaves the
        /// button out.
        /// </summary>
        private void CreateOrUpdateRibbonButton(RibbonPanelSource oOwnerRibbonPanelSource,
                                        string command,
                                        string buttonText,
                                        string description,
                                        string logo48,
                                        bool showInSlideOut = false,
                                        bool addNewRow = false)
        {
            try
            {
                foreach (RibbonItem item in oOwnerRibbonPanelSource.Items)
                {
                    if (item is RibbonButton)
                    {
                        RibbonButton existing = (RibbonButton)item;
                        // Matching on the command string keeps repeated calls from adding
                        // duplicate buttons for the same supplier.
                        if (existing.CommandParameter == command)
                        {
                            existing.Text = buttonText;
                            existing.ToolTip = description;
                            return;
                        }
                    }
                }

                // New buttons show each space in the text as a line break.
                RibbonButton button = new RibbonButton
                {
                    CommandParameter = command,
                    Text = buttonText.Replace(" ", "\n"),
                    ToolTip = description,
                    ButtonStyle = RibbonButtonStyle.LargeWithText,
                    ExternalImage = true,
                    LargeImage = logo48
                };
                // In slide-out mode, texts longer than 11 characters are cut to 8 characters plus
                // "...": "Hydraulic Pumps" becomes "Hydrauli...".
                if (showInSlideOut && buttonText.Length > 11)
                {
                    button.Text = buttonText.Substring(0, 8).TrimEnd(' ') + "...";
                }
                if (addNewRow)
                {
                    oOwnerRibbonPanelSource.Items.Add(new RibbonRowBreak());
                }
                oOwnerRibbonPanelSource.Items.Add(button);

                // The separator is only added after the button when no row break was added before
                // it.
                if (showInSlideOut && !addNewRow)
                {
                    oOwnerRibbonPanelSource.Items.Add(new RibbonSeparator() { SeparatorStyle = RibbonSeparatorStyle.Line });
                }

            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region Formatting of Ribbon/CUI/Menu

        /// <summary>
        /// Puts the first word on one line and the remaining words on the next: "Acme Pump Works"
        /// gives "Acme" and "Pump Works" split by a newline, while a single word comes back
        /// unchanged. Runs of spaces produce empty words, so "A  B" gives "A", a newline and " B".
        /// </summary>
        public static string FixName(string name)
        {
            var words = name.Split(' ');

            if (words.Count() == 1)
            {
                return words.First();
            }
            else
            {
                var add1 = words.First();
                var add2 = words.Skip(1).Aggregate((a, b) => $"{a} {b}");
                var result = add1 + "\n" + add2;
                return result;
            }
        }

        /// <summary>
        /// Returns the cached logo path and writes the image there only when the file is missing:
        /// "Acme Pump" maps to logo_acme_pump.png in the logo images folder. If saving fails, or
        /// the image is null, the path is returned anyway.
        /// </summary>
        public static string GetLogoImagePath(string name, System.Drawing.Image img)
        {
            string f = System.IO.Path.Combine(FreeCADHelper.fixPath(Path.GetFullPath(FreeCADHelper.fixPath(CommonHelpers.GetDataFolderPath(CommonHelpers.EDataFolder.LogoImages)))), "logo_" + name.ToLower().Replace(" ", "_") + ".png");

            if (!System.IO.File.Exists(f))
            {
                try
                {
                    img.Save(f, System.Drawing.Imaging.ImageFormat.Png);
                }
                catch (Exception msg)
                {
                }
            }

            return f;
        }
        #endregion

        #region Class InsertBlockJig
        // The InsertBlockJig will be used to relocate the block initially to the relative position of the cursor.
        // We can remove this InsertBlockJig if we want the user to be able to rotate the object without having to first indicate the insertion location.
        public class InsertBlockJig : EntityJig
        {
            /// <summary>
            /// The last sampled cursor point. Update copies it onto the reference.
            /// </summary>
            protected Point3d position;
            protected BlockReference br;

            public InsertBlockJig(BlockReference br)
              : base(br)
            {
                this.br = br;
                position = br.Position;
            }

            protected override SamplerStatus Sampler(JigPrompts prompts)
            {
                try
                {
                    var jigOpts = new JigPromptPointOptions();

                    jigOpts.UserInputControls = (UserInputControls.Accept3dCoordinates |
                                                  UserInputControls.NullResponseAccepted);

                    jigOpts.Message = "\nSpecify the insertion point: ";

                    var dres = prompts.AcquirePoint(jigOpts);

                    // Movements smaller than the global point tolerance report NoChange, so the
                    // drawing is not redrawn.
                    if (position.DistanceTo(dres.Value) < Tolerance.Global.EqualPoint)
                        return SamplerStatus.NoChange;

                    position = dres.Value;
                    return SamplerStatus.OK;
                }
                catch (Exception ex) { }

                return SamplerStatus.NoChange;
            }

            protected override bool Update()
            {
                br.Position = position;
                return true;
            }
        }
        #endregion

        #region Class RotateBlockJig
        // The rotation of the block occurs after the insertion point has been set, so we can dynamically rotate the block/image to see it in different orientations before inserting it.
        public class RotateBlockJig : EntityJig
        {
            protected BlockReference br;
            protected double rot;
            /// <summary>
            /// The rotation that the UCS transform gave the reference before dragging. The dragged
            /// angle is added to it.
            /// </summary>
            protected double ucsRot;
            private Transaction _tr;
            /// <summary>
            /// Maps attribute reference ids to definition ids. It covers every attribute of this
            /// reference, because all of them were created by InsertDwgAsBlock.
            /// </summary>
            private Dictionary<ObjectId, ObjectId> _atts;

            public RotateBlockJig(BlockReference br, Transaction tr, Dictionary<ObjectId, ObjectId> atts)
              : base(br)
            {
                this.br = br;
                this.ucsRot = br.Rotation;
                this._tr = tr;
                this._atts = atts;
            }

            protected override SamplerStatus Sampler(JigPrompts prompts)
            {
                var jigOpts = new JigPromptAngleOptions();
                jigOpts.Message = "\nSpecify the rotation: ";
                // UseBasePoint with the block position draws a rubber band from the insertion
                // point, and the angle is measured from there.
                jigOpts.DefaultValue = 0.0;
                jigOpts.UseBasePoint = true;
                jigOpts.BasePoint = br.Position;
                jigOpts.Cursor = CursorType.RubberBand;

                jigOpts.UserInputControls = (UserInputControls.Accept3dCoordinates |
                                              UserInputControls.NullResponseAccepted);

                var dres = prompts.AcquireAngle(jigOpts);

                // The same angle as the last sample reports NoChange, so Update is not called
                // again.
                if (rot == dres.Value)
                    return SamplerStatus.NoChange;

                rot = dres.Value;
                return SamplerStatus.OK;
            }

            protected override bool Update()
            {
                UpdateRotation();
                return true;
            }

            public void UpdateRotation()
            {
                // The final angle is the UCS rotation plus the dragged angle: 0.5 rad plus a
                // dragged 1.0 rad gives 1.5 rad.
                br.Rotation = rot + ucsRot;

                if (br.AttributeCollection.Count > 0)
                {
                    foreach (ObjectId item in br.AttributeCollection)
                    {
                        // The attribute is opened for read and then upgraded, because it is
                        // changed inside the caller's transaction.
                        AttributeReference attribute = _tr.GetObject(item, OpenMode.ForRead) as AttributeReference;
                        if (attribute != null)
                        {
                            attribute.UpgradeOpen();
                            ObjectId origAtt = this._atts[attribute.ObjectId];
                            AttributeDefinition atdef = (AttributeDefinition)_tr.GetObject(origAtt, OpenMode.ForRead);

                            // Taking the position and rotation from the definition again with the
                            // new block transform keeps each attribute turning with the block.
                            attribute.SetAttributeFromBlock(atdef, br.BlockTransform);
                            attribute.AdjustAlignment(br.Database); // Needed when using the WorldLine attribute rotation updating approach
                        }
                    }
                }
            }
        }
        #endregion
    }
}
