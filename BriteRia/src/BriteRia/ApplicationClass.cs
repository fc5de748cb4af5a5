using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolriTia.IPCCommon;
using ElreRia;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Autodesk.Revit;
using Autodesk.Revit.DB.ExtensibleStorage;
using ProdLib_Common;
using ProdLib_Common.ClientSettings;
using static ProdLib_Common.ConstsAndEnums;
using ProdLibExtensibleStorage;


namespace BriteRia
{
    /// <summary>
    /// Revit loads this as the add-in's entry point through IExternalApplication; OnStartup and
    /// OnShutdown bracket its lifetime, and most fields are static so command classes and event
    /// handlers can share them.
    /// </summary>
    class ApplicationClass : IExternalApplication
    {
        /// <summary>
        /// Maps a supplier GUID to the ribbon panel created for the user-settings group that lists
        /// it. One panel is stored under as many keys as the group has suppliers, which is why the
        /// panels are passed through Distinct when their items are collected. Add throws on a GUID
        /// that is already a key.
        /// </summary>
        Dictionary<string, RibbonPanel> ribbonPanels_GroupMembers = new Dictionary<string, RibbonPanel>();
        /// <summary>
        /// Item count at which a group panel gets a slide-out before the next button; the test uses
        /// ==, so it fires only when the panel holds exactly this many items.
        /// </summary>
        int maxVisible = 5;
        /// <summary>
        /// Tab that the group, Libraries and My libraries panels are created on;
        /// CreateMainRibbonPanel creates the tab from its own literal, so the two strings must stay
        /// equal or CreateRibbonPanel will target a tab that does not exist.
        /// </summary>
        private string _tabName = "SolriTia";
        /// <summary>
        /// Filled from the running Revit version number in OnStartup.
        /// </summary>
        public static string CADVersion = "";
        public static readonly bool EnableNewRevitFeatures = false;
        /// <summary>
        /// Revit's main window handle, captured in OnStartup and handed to
        /// IPCProcessTools.SetClientWindowHwnd.
        /// </summary>
        public static IntPtr _mainWndHandle = IntPtr.Zero;
        /// <summary>
        /// Set once the dockable pane has been registered; it prevents a second registration and
        /// makes the pane show/hide handlers do nothing until the pane exists.
        /// </summary>
        public static bool _DockableManagerRegistered = false;
        /// <summary>
        /// Selection captured just before Revit's Create Similar command runs; every idle resets it
        /// to null, so it only holds a value between that command starting and the next idle event.
        /// </summary>
        public static ICollection<ElementId> _CreateSimilarSelection = null;
        /// <summary>
        /// Taken from the Idling sender, so it stays null until the first idle event;
        /// CommandCreateSimilar and PanelEvent read it.
        /// </summary>
        public static UIApplication _uiapp;
        /// <summary>
        /// Content of the dockable pane, created in RegisterDockableManager and refreshed when a
        /// ReRegisterFileWatchers action is processed.
        /// </summary>
        public static ManagerPanel_Shared MainDockableWindow = null;
        /// <summary>
        /// Tri-state: -1 means no document has been closed yet, 1 or 0 records whether the pane was
        /// shown at the last DocumentClosing; showHideSolriTiaPanel does nothing while it is -1.
        /// </summary>
        static int _wasSolriTiaPanelVisible = -1;
        /// <summary>
        /// Kept so OnIdling can unsubscribe itself from the same application object.
        /// </summary>
        Autodesk.Revit.UI.UIControlledApplication _application;
        /// <summary>
        /// Work queue drained one item per Idling event, so queued actions run where the Revit API
        /// may be called.
        /// </summary>
        public static Queue<ActionInformation> ProcessActions = new Queue<ActionInformation>();
        /// <summary>
        /// Holds the restart arguments of the last RestartUI or RestartAndOpenUi action whose
        /// supplier GUID and name were both present.
        /// </summary>
        public static RestartUIEventArgs AfterRestartUI = null;

        /// <summary>
        /// Element ids added to the model while an insert runs; filled by
        /// applicationOnDocumentChanged and NewAddedElementId, handed to AfterInsertRequested and
        /// cleared in application_Idling.
        /// </summary>
        static List<ElementId> _addedElementsIds = new List<ElementId>();
        /// <summary>
        /// The three watchers are kept in fields so they stay referenced after
        /// InitFileAndRibbonWatchers returns and so Idling can reattach their Changed handlers.
        /// </summary>
        FileSystemWatcher fileWatcherSuppliers;
        FileSystemWatcher fileWatcherMyLibraries;
        FileSystemWatcher fileWatcherSettings;
        RibbonPanel _ribbonPanel_LibraryManager;
        /// <summary>
        /// Set when the installed suppliers list contains the BuildUp supplier; AddNewButton uses
        /// it to pick the BuildUp logo and CreatePredefinedSuppliersButtons uses it to add that
        /// button even when it is not installed. Nothing in this class sets it back to false.
        /// </summary>
        bool isBuildUpInstalled;
        /// <summary>
        /// Libraries panel, created lazily on the first call that has a UIControlledApplication and
        /// at least one installed supplier; later calls reuse it.
        /// </summary>
        RibbonPanel ribbonPanel_Companies;
        /// <summary>
        /// My libraries panel for custom suppliers, created when local or centralized custom
        /// datasets list at least one installed supplier.
        /// </summary>
        RibbonPanel ribbonPanel_CustomSuppliers;
        /// <summary>
        /// User group settings read in CreateSuppliersButtons; a later settings-update call only
        /// accepts its pending changes.
        /// </summary>
        UserSettings userSettings;

        /// <summary>
        /// Steps run in order: subscribe events, register the updater and its triggers, build the
        /// ribbon, capture the window handle, start the watchers and bind to Create Similar.
        /// Result.Succeeded is returned at the end, so an exception from any step propagates to
        /// Revit instead of being reported as a failed result.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            _application = application;
            CADVersion = application.ControlledApplication.VersionNumber;
            // CreateSuppliersButtons detaches this handler while it works and attaches it again at
            // the end, leaving one subscription after a successful run.
            application.Idling += application_Idling;
            application.ControlledApplication.DocumentOpening += application_DocumentOpening;
            application.ControlledApplication.DocumentOpened += application_DocumentOpened;
            application.ControlledApplication.DocumentCreated += application_DocumentCreated;
            application.ControlledApplication.DocumentClosing += application_DocumentClosing;

            // Updater registered under this add-in's id; OnShutdown unregisters it using the id of
            // a new ElementUpdater made from the same add-in id.
            ElementUpdater u = new ElementUpdater(application.ActiveAddInId);
            UpdaterRegistry.RegisterUpdater(u);

            // Change scope should be on elements
            ElementClassFilter filter = new ElementClassFilter(typeof(FamilyInstance));

            // Any addition to the model.
            UpdaterRegistry.AddTrigger(u.GetUpdaterId(), filter, Element.GetChangeTypeElementAddition());

            // Any deletion from the model.
            UpdaterRegistry.AddTrigger(u.GetUpdaterId(), filter, Element.GetChangeTypeElementDeletion());

            // Any change to a surface or area of elements.
            UpdaterRegistry.AddTrigger(u.GetUpdaterId(), filter, Element.GetChangeTypeGeometry());
            string url = "https://www.bimlibrary.example/support";
            // One ContextualHelp object is shared by the Manage, Libraries and online search
            // buttons and by the edit command.
            ContextualHelp help = new ContextualHelp(ContextualHelpType.Url, url);
            // Creates the tab as well as the main panel; this must come before
            // CreateSuppliersButtons, which adds further panels to the same tab.
            _ribbonPanel_LibraryManager = this.CreateMainRibbonPanel(application);
            CreateLibraryManagerButton(_ribbonPanel_LibraryManager, help);
            CreateDockableLibraryManagerButton(_ribbonPanel_LibraryManager, help);

            // The online search button is added only when the web-library feature in the app
            // settings is enabled for Revit.
            if (ElreRia.ProdLibAppSettings.Get().features.WebLibInCad.IsEnabled(CADSoftware.Revit))
            {
                CreateOnlineSearchButton(_ribbonPanel_LibraryManager, help);
            }

            #region Suppliers buttons

            // Called with the startup application, so it also reads the user settings and creates
            // the group panels, Libraries and My libraries panels after the main panel.
            CreateSuppliersButtons(application, _ribbonPanel_LibraryManager);

            #endregion

            #region Annotate

            // The creator supplies the button data and is passed again to CreateAnnotateCommand
            // below; only the large icon is set here before the button is added to the main panel.
            PushButtonCreator p = AnnotationsUtils.CreateAnnotateButton();
            var annotateButtonData = p.CreateButtonData();
            annotateButtonData.LargeImage = DaldeVo.UIHelpers.ImageSourceFromFile(Path.Combine(DaldeVo.UIHelpers.GenericPicturesDirectory, "annotate_command_32.png"));
            _ribbonPanel_LibraryManager.AddItem(annotateButtonData);


            AnnotationsUtils.CreateAnnotateCommand(application, p);

            #endregion

            // The edit command is created with the same contextual help as the ribbon buttons.
            EditUtils.CreateEditCommand(application, help);

            _mainWndHandle = application.MainWindowHandle;
            IPCProcessTools.SetClientWindowHwnd(_mainWndHandle);

            InitFileAndRibbonWatchers();

            // Binds to Revit's built-in Create Similar command; BeforeExecuted fires before that
            // command runs, so CommandCreateSimilar can record the selection without replacing the
            // command.
            var k = application.CreateAddInCommandBinding(RevitCommandId.LookupCommandId("ID_EDIT_CREATE_SIMILAR"));
            k.BeforeExecuted += CommandCreateSimilar;

            return Result.Succeeded;
        }


        private void CommandCreateSimilar(object sender, BeforeExecutedEventArgs args)
        {
            // If no idle has happened yet, _uiapp is null and the selection is left null.
            _CreateSimilarSelection = _uiapp?.ActiveUIDocument.Selection.GetElementIds();
        }

        /// <summary>
        /// PreviewExecute fires for ribbon item clicks before their command runs, so
        /// componentManager_PreviewExecute can record which supplier button was pressed. Three
        /// watchers follow: the installed suppliers dataset and the custom installed suppliers
        /// dataset in the public data folder, and the user settings file in its own folder. The
        /// first two share OnDatasetChanged, the third uses OnDatasetSettingsChanged.
        /// </summary>
        public void InitFileAndRibbonWatchers()
        {
            Autodesk.Windows.ComponentManager.PreviewExecute += componentManager_PreviewExecute;

	        fileWatcherSuppliers = AddFileWatcher(Helpers.GetPublicSolritiaDataFolderPath(), Path.GetFileName(Helpers.GetInstalledSuppliersDatasetPath()), OnDatasetChanged);
	        fileWatcherMyLibraries = AddFileWatcher(Helpers.GetPublicSolritiaDataFolderPath(), Path.GetFileName(Helpers.GetCustomInstalledSuppliersDatasetPath(false)), OnDatasetChanged);
            fileWatcherSettings = AddFileWatcher(Path.GetDirectoryName(Helpers.GetUserSettingsDatasetPath()), Path.GetFileName(Helpers.GetUserSettingsDatasetPath()), OnDatasetSettingsChanged);
        }

        /// <summary>
        /// Watches one file: Path is the folder and Filter the exact file name, so other files in
        /// the folder raise no events. The folder is created first because FileSystemWatcher
        /// rejects a Path that does not exist; if creation fails, a message box reports it and the
        /// watcher is still built, which then throws to the caller.
        /// </summary>
        private FileSystemWatcher AddFileWatcher(string filePath, string fileName, Action<object, FileSystemEventArgs> changedAction)
        {
            try
            {
                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"{ex.Message}. Path: {filePath}", "Access denied", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            FileSystemWatcher filewatcher = new FileSystemWatcher { Path = filePath, Filter = fileName, NotifyFilter = NotifyFilters.LastWrite};
            // changedAction.Invoke is wrapped as a FileSystemEventHandler, so Changed, Created and
            // Deleted all reach the same callback.
            filewatcher.Changed += new FileSystemEventHandler(changedAction.Invoke);
            filewatcher.Created += new FileSystemEventHandler(changedAction.Invoke);
            filewatcher.Deleted += new FileSystemEventHandler(changedAction.Invoke);
            // Watching starts here; events from now on arrive on the watcher's own threads, not
            // Revit's UI thread.
            filewatcher.EnableRaisingEvents = true;
            return filewatcher;
        }

        /// <summary>
        /// Prefers the formatted text from AsValueString and falls back to AsString when that
        /// returns null.
        /// </summary>
        public static string paramValue(Parameter p)
        {
            return p.AsValueString() == null ? p.AsString() : p.AsValueString();
        }
        /// <summary>
        /// One-shot handler: it unsubscribes itself on its first call and keeps the UIApplication
        /// sent with that idle event.
        /// </summary>
        void OnIdling(object sender, IdlingEventArgs e)
        {
            _application.Idling -= OnIdling;
            _uiapp = sender as UIApplication;
        }

        /// <summary>
        /// Local file path of this add-in's assembly, converted from the CodeBase URI; each
        /// PushButtonData here needs it so Revit can find the command class.
        /// </summary>
        public static string AssemblyFile
        {
            get
            {
                return new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            }
        }

        /// <summary>
        /// Returns null for null or empty data. CacheOption OnLoad makes the bitmap read all bytes
        /// during EndInit, which lets the MemoryStream be disposed at the end of the using block;
        /// Freeze then makes the image read-only so it can be used from other threads.
        /// </summary>
        static System.Windows.Media.Imaging.BitmapImage LoadImage(byte[] imageData)
        {

            if (imageData == null || imageData.Length == 0) return null;
            var image = new System.Windows.Media.Imaging.BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }


        /// <summary>
        /// Revit resolves the class name string by reflection inside the assembly at assemblyfile,
        /// so it must equal the full type name of the command class.
        /// </summary>
        public static void CreateLibraryManagerButton(RibbonPanel panel, ContextualHelp help)
        {
            string assemblyfile = AssemblyFile;
            PushButton button = panel.AddItem(new PushButtonData("Library Manager", "Manage", assemblyfile, "BriteRia.LibraryManagerCommandClass")) as PushButton;
            button.LargeImage = DaldeVo.UIHelpers.ImageSourceFromFile(Path.Combine(DaldeVo.UIHelpers.GenericPicturesDirectory, "solritia_icon_gears_32.png"));
            button.ToolTip = "Install, update or remove libraries";
            button.SetContextualHelp(help);
        }

        /// <summary>
        /// Only adds the toggle button that runs ShowHideDockableWindow; the pane itself is
        /// registered separately in RegisterDockableManager.
        /// </summary>
        public static void CreateDockableLibraryManagerButton(RibbonPanel panel, ContextualHelp help)
        {
            string assemblyfile = AssemblyFile;

            PushButtonData p = new PushButtonData("Show/Hide SolriTia Libraries", "Libraries", assemblyfile, "BriteRia.ShowHideDockableWindow");
            p.LargeImage = DaldeVo.UIHelpers.ImageSourceFromFile(Path.Combine(DaldeVo.UIHelpers.GenericPicturesDirectory, "solritia_panel.png"));
            p.ToolTip = "Show/Hide SolriTia Libraries";
            p.SetContextualHelp(help);
            PushButton pb = panel.AddItem(p) as PushButton;
        }

        /// <summary>
        /// Both callers invoke this only while ActiveUIDocument is null and then set
        /// _DockableManagerRegistered, so it runs once per session. The panel object becomes the
        /// pane's provider and is also kept in MainDockableWindow for later refreshes.
        /// </summary>
        public static void RegisterDockableManager(UIApplication app)
        {

            DockablePaneProviderData data = new DockablePaneProviderData();

            MainDockableWindow = new ManagerPanel_Shared(app);
            // This GUID identifies the pane. The same literal is used in DocumentClosing and
            // showHideSolriTiaPanel to look the pane up again, so all three must match.
            DockablePaneId id = new DockablePaneId(new Guid("{D67C470F-57A2-464F-9EE6-2317EE1DD814}"));
            app.RegisterDockablePane(id, "SolriTia Libraries", MainDockableWindow);
        }

        /// <summary>
        /// The feature's name serves both as the button's internal name and as its label, and its
        /// description as the tooltip.
        /// </summary>
        public static void CreateOnlineSearchButton(RibbonPanel panel, ContextualHelp help)
        {
            var wlmButton = ElreRia.ProdLibAppSettings.Get().features.WebLibInCad;
            var assemblyfile = AssemblyFile;

            PushButton button = panel.AddItem(new PushButtonData(wlmButton.name, wlmButton.name, assemblyfile, "BriteRia.WebLibCommandClass")) as PushButton;
            button.LargeImage = DaldeVo.UIHelpers.ImageSourceFromFile(Path.Combine(DaldeVo.UIHelpers.GenericPicturesDirectory, "solritia_online_search.png"));
            button.ToolTip = wlmButton.description;
            button.SetContextualHelp(help);
        }

        /// <summary>
        /// Adjusts another add-in's tab first, then creates the tab and its first panel; it is
        /// called only from OnStartup, since creating a tab that already exists would fail.
        /// </summary>
        private RibbonPanel CreateMainRibbonPanel(UIControlledApplication app)
        {
            ConfigureNBSRibbon();

            // main tab
            string tabName = "SolriTia";
            string ribbonPanelTitle = "SolriTia";
            app.CreateRibbonTab(tabName);
            return app.CreateRibbonPanel(tabName, ribbonPanelTitle);
        }

        /// <summary>
        /// Looks for the first ribbon tab whose Id starts with the given prefix and, in it, the
        /// first panel whose title contains the add-in name in any letter case. In that panel,
        /// buttons whose text starts with install are disabled and hidden, those starting with open
        /// are enabled and shown. The outer break stops after the first matching tab even when no
        /// panel matched. Any exception, such as a null title or text, is swallowed so the ribbon
        /// build goes on.
        /// </summary>
        private void ConfigureNBSRibbon()
        {
            try
            {
                foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
                {
                    if (tab.Id.StartsWith("NBS Nordic"))
                    {
                        foreach (Autodesk.Windows.RibbonPanel ribPanel in tab.Panels)
                        {
                            if (ribPanel.Source.Title.ToLower().Contains("solritia"))
                            {
                                foreach (Autodesk.Windows.RibbonItem ribitem in ribPanel.Source.Items)
                                {
                                    if (ribitem is Autodesk.Windows.RibbonButton nbsRibButton)
                                    {
                                        if (nbsRibButton.Text.ToLower().StartsWith("install"))
                                        {
                                            nbsRibButton.IsEnabled = false;
                                            nbsRibButton.IsVisible = false;
                                        }
                                        else if (nbsRibButton.Text.ToLower().StartsWith("open"))
                                        {
                                            nbsRibButton.IsEnabled = true;
                                            nbsRibButton.IsVisible = true;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds or updates the supplier buttons from the dataset files. The app != null checks
        /// let it run without a UIControlledApplication, in which case no new panels are created
        /// and only existing panels and buttons are updated. Returns false when the main datasets
        /// fail to load and when called as a settings update with settings already loaded;
        /// otherwise true.
        /// </summary>
        bool CreateSuppliersButtons(UIControlledApplication app, RibbonPanel preInstalledLibPanel, bool settingsXMLUpdate = false)
        {
            bool retVal = true;
            // Idling is detached while buttons are built and reattached at the end; the return
            // after a failed read below happens before the reattach.
            if (app != null)
                app.Idling -= application_Idling;

            string assemblyfile = AssemblyFile;

            // Snapshot of every button already on the Libraries and group panels. Each button
            // matched to an installed supplier below is removed from it, so what remains at the
            // end is hidden.
            List<RibbonItem> existingRibbonItems = new List<RibbonItem>();
            if (ribbonPanel_Companies != null)
            {
              existingRibbonItems.AddRange(ribbonPanel_Companies.GetItems());
            }

            foreach (var ribbonPanel in ribbonPanels_GroupMembers.Values.Distinct())
            {
                existingRibbonItems.AddRange(ribbonPanel.GetItems());
            }

            // Items already on My libraries; used only to skip adding a custom supplier whose name
            // is already present.
            IList<RibbonItem> existingRibbonItemsCustom = new List<RibbonItem>();
            if (ribbonPanel_CustomSuppliers != null)
            {
                existingRibbonItemsCustom = ribbonPanel_CustomSuppliers.GetItems();
            }

            SolriTiaDataset solriTiaDataset = new SolriTiaDataset();
            InstalledSuppliersDataset installedSuppliersDataset = new InstalledSuppliersDataset();
            // If either file is missing, both datasets stay empty and no installed supplier
            // buttons come from them; a read error returns false before any ribbon change.
            if (File.Exists(Helpers.GetInstalledSuppliersDatasetPath()) && File.Exists(Helpers.GetSolriTiaDatasetPath()))
            {
                try
                {
                    solriTiaDataset.SafeReadXml(Helpers.GetSolriTiaDatasetPath(), ReadXmlExtension.Mode.IgnoreSchemaAndData);
                    installedSuppliersDataset.SafeReadXml(Helpers.GetInstalledSuppliersDatasetPath(), ReadXmlExtension.Mode.IgnoreSchemaAndData);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    return false;
                }
            }

            // GUIDs of catalog suppliers whose CADPlatforms bitmask includes the Revit flag. With
            // a flag value of 4, for example, a row holding 5 gives 5 & 4 = 4 and is kept, while a
            // row holding 3 gives 0 and is dropped; rows with a null mask are dropped too.
            HashSet<string> revitEnabledSuppliers = new();
            solriTiaDataset.Suppliers.Where(x => !x.IsCADPlatformsNull() && (x.CADPlatforms & (int)CADSoftware.Revit) > 0).ToList().ForEach(x => revitEnabledSuppliers.Add(x.GUID));


            // Settings-update path: accepts pending changes on the settings already in memory and
            // returns false, without rebuilding group panels. Nulling fileWatcherSettings makes
            // Idling and OnDatasetSettingsChanged skip that watcher from then on.
            if (userSettings != null && fileWatcherSettings != null && settingsXMLUpdate)
            { 
                // Cleaning up filewatcher and userSettings
                retVal = false;
                fileWatcherSettings = null;
                userSettings.AcceptChanges();
            }
            else if (app != null)
            {
                // Startup path: loads the user settings and creates one panel per group that lists
                // at least one Revit-enabled supplier, titled with the group name. A read or panel
                // error is swallowed, leaving the groups not yet processed without panels.
                string path = Helpers.GetUserSettingsDatasetPath();
                userSettings = new UserSettings();
                if (File.Exists(path))
                {
                    try
                    {
                        userSettings.SafeReadXml(path, ReadXmlExtension.Mode.IgnoreSchemaAndData);

                        int ppId = 1;
                        for (int i = 0; i < userSettings.Groups.Count; i++)
                        {
                            List<UserSettings.SupplierGUIDRow> supplierIds = userSettings.Groups[i].GetSupplierGUIDRows().Where(x => revitEnabledSuppliers.Contains(x.SupplierGUID_Column.ToString())).ToList();
                            if (supplierIds != null && supplierIds.Count > 0)
                            {
                                RibbonPanel newPanel = app.CreateRibbonPanel(_tabName, userSettings.Groups[i].Name);

                                if (newPanel != null)
                                {
                                    ppId++;
                                    // Each listed Revit-enabled GUID is mapped to this group's
                                    // panel, so the button loop below places that supplier's
                                    // button here.
                                    supplierIds.ForEach(x => ribbonPanels_GroupMembers.Add(x.SupplierGUID_Column.ToString(), newPanel));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            // Without this panel the whole installed-supplier section further down is skipped, so
            // nothing is shown or hidden there.
            if (ribbonPanel_Companies == null && installedSuppliersDataset.InstalledSuppliers.Count > 0 && app != null)
            {
                ribbonPanel_Companies = app.CreateRibbonPanel(_tabName, "Libraries");
            }

            // Custom suppliers: the local My libraries datasets first, then, when client settings
            // turn on the centralized data path, the centralized copies; both feed the same My
            // libraries panel. Errors in this part are swallowed and do not change the return
            // value.
            try
            {
                string path = Helpers.GetCustomInstalledSuppliersDatasetPath(false);
                string filepath = Helpers.GetCustomSolriTiaDatasetPath(false);
                InstalledSuppliersDataset customInstalledSuppliers = new InstalledSuppliersDataset();
                SolriTiaDataset customSuppliers = new SolriTiaDataset();
                int ppId = 0;
                // Both files must exist for buttons to be added; installed rows are sorted with
                // InstalledSuppliersRowIndexComparer, so buttons are added in that order.
                if (File.Exists(path) && File.Exists(filepath))
                {
                    customSuppliers.SafeReadXml(filepath, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);
                    customInstalledSuppliers.SafeReadXml(path, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);
                    
                    if (ribbonPanel_CustomSuppliers == null && customInstalledSuppliers.InstalledSuppliers.Count > 0 && app != null)
                    {
                        ribbonPanel_CustomSuppliers = app.CreateRibbonPanel(_tabName, "My libraries");
                    }


                    var suppliers = customInstalledSuppliers.InstalledSuppliers.ToList();
                    suppliers.Sort(new InstalledSuppliersRowIndexComparer());
                    foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in suppliers)
                    {
                        // Finds catalog rows with the installed row's GUID; an installed row
                        // without a GUID matches nothing and is skipped.
                        EnumerableRowCollection<SolriTiaDataset.SuppliersRow> supliersrows = customSuppliers.Suppliers.Cast<SolriTiaDataset.SuppliersRow>()
                           .Where(suppliersrow => !row.IsSupplierGUIDNull() && suppliersrow.GUID == row.SupplierGUID);
                        if (supliersrows.Count() > 0)
                        {
                            SolriTiaDataset.SuppliersRow foundsuppliersrow = supliersrows.First();
                            // Adds a button only for a Revit-enabled supplier whose name is not
                            // yet among the My libraries items; AddNewButton returns without
                            // adding when the panel is still null.
                            if (!foundsuppliersrow.IsCADPlatformsNull() && (foundsuppliersrow.CADPlatforms & (int)CADSoftware.Revit) > 0 &&
                                existingRibbonItemsCustom.FirstOrDefault(x => x.Name == foundsuppliersrow.Name) == null)
                            {
                                ppId++;
                                AddNewButton(foundsuppliersrow, ribbonPanel_CustomSuppliers, assemblyfile, "https://www.bimlibrary.example", "BriteRia.CommandClass");
                            }
                        }
                    }
                }
                else
                {
                    customSuppliers.SafeReadXml(filepath, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);
                    customInstalledSuppliers.SafeReadXml(path, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);
                }
                
                // Only the first row of Singles is read; if the file has no such row, the index
                // throws and the catch skips the centralized libraries.
                ClientSettings clientSettings = new ClientSettings();
                string path1 = Helpers.GetClientSettingsDatasetPath();
                if (File.Exists(path1))
                {
                    try
                    {
                        clientSettings.SafeReadXml(path1, ReadXmlExtension.Mode.IgnoreSchemaAndData);

                        // Same matching, platform filter and name check as the local block.
                        // existingRibbonItemsCustom is not refreshed after the local block, so it
                        // only reflects items present before this call.
                        if (clientSettings.Singles[0].UseCentralizedDataPath)
                        {
                            string path2 = Helpers.GetCustomInstalledSuppliersDatasetPath(true);
                            string filepath2 = Helpers.GetCustomSolriTiaDatasetPath(true);
                            InstalledSuppliersDataset centCustomInstalledSuppliers = new InstalledSuppliersDataset();
                            SolriTiaDataset centCustomSuppliers = new SolriTiaDataset();
                            if (File.Exists(path2) && File.Exists(filepath2))
                            {
                               centCustomInstalledSuppliers.SafeReadXml(path2, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);
                               centCustomSuppliers.SafeReadXml(filepath2, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);

                                if (ribbonPanel_CustomSuppliers == null && centCustomInstalledSuppliers.InstalledSuppliers.Count > 0 && app != null)
                                {
                                    ribbonPanel_CustomSuppliers = app.CreateRibbonPanel(_tabName, "My libraries");
                                }


                                var suppliers = centCustomInstalledSuppliers.InstalledSuppliers.ToList();
                                suppliers.Sort(new InstalledSuppliersRowIndexComparer());

                                foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in suppliers)
                                {
                                    EnumerableRowCollection<SolriTiaDataset.SuppliersRow> supliersrows = centCustomSuppliers.Suppliers.Cast<SolriTiaDataset.SuppliersRow>()
                                        .Where(suppliersrow => !row.IsSupplierGUIDNull() && suppliersrow.GUID == row.SupplierGUID);
                                    if (supliersrows.Count() > 0)
                                    {
                                        SolriTiaDataset.SuppliersRow foundsuppliersrow = supliersrows.First();
                                        if (!foundsuppliersrow.IsCADPlatformsNull() && (foundsuppliersrow.CADPlatforms & (int)CADSoftware.Revit) > 0 &&
                                                          existingRibbonItemsCustom.FirstOrDefault(x => x.Name == foundsuppliersrow.Name) == null)
                                        {
                                            AddNewButton(foundsuppliersrow, ribbonPanel_CustomSuppliers, assemblyfile, "https://www.bimlibrary.example", "BriteRia.CommandClass", ppId);
                                        }
                                    }
                                }
                            }
                            else
                            {
                               centCustomInstalledSuppliers.SafeReadXml(path2, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);
                               centCustomSuppliers.SafeReadXml(filepath2, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            // Installed supplier buttons: join installed rows with catalog rows, sort by name,
            // place each Revit-enabled one on its panel, then hide leftovers.
            if (ribbonPanel_Companies != null)
            {
                List<SolriTiaDataset.SuppliersRow> librariesDataset_sortedRows = new List<SolriTiaDataset.SuppliersRow>();
                // Nested loop join on GUID; a GUID that appears twice in the catalog contributes
                // two rows.
                foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in installedSuppliersDataset.InstalledSuppliers)
                {
                    foreach (SolriTiaDataset.SuppliersRow suppliersrow in solriTiaDataset.Suppliers)
                    {
                        if (suppliersrow.GUID == row.SupplierGUID)
                        {
                            librariesDataset_sortedRows.Add(suppliersrow);
                        }
                    }

                    if (row.SupplierGUID == "Supplier_BuildUp")
                        isBuildUpInstalled = true;
                }

                // Forsurance that the list is sorted by name. For some reason the list loaded from file was sorted sometimes.
                librariesDataset_sortedRows.Sort(delegate (SolriTiaDataset.SuppliersRow emp1, SolriTiaDataset.SuppliersRow emp2)
                {
                    // string.CompareTo uses culture-aware comparison, so the order follows the
                    // current culture rather than raw character codes.
                    return emp1.Name.CompareTo(emp2.Name);
                });

                foreach (SolriTiaDataset.SuppliersRow suppliersrow in librariesDataset_sortedRows)
                {
                    // supplier installed
                    if (revitEnabledSuppliers.Contains(suppliersrow.GUID))
                    {
                        // Placement rule: pre-installed suppliers go on the panel passed in,
                        // others on the group panel mapped from user settings, and the rest on
                        // Libraries.
                        var preInstalled = !suppliersrow.IsPreInstalledNull() && suppliersrow.PreInstalled;

                        RibbonPanel panel = null;
                        if (preInstalled)
                        {
                            panel = preInstalledLibPanel;
                        }
                        // Put buttons in defined ribbon panel if exsits
                        else if (!ribbonPanels_GroupMembers.TryGetValue(suppliersrow.GUID, out panel))
                        //Else put those buttons in default ribbon panel
                        {
                            panel = ribbonPanel_Companies;
                        }
                        // All ribbon panel has the maximum amount of the buttons
                        else if (panel.GetItems().Count == maxVisible)
                        {
                            panel.AddSlideOut();
                        }


                        //Check if the button already has been added
                        RibbonItem existingButtonIndex = existingRibbonItems.FirstOrDefault(x => x.Name == suppliersrow.Name);
                        // A button that is already on the ribbon is made visible again and removed
                        // from the snapshot, so the hide pass at the end leaves it alone.
                        if (existingButtonIndex == null)
                        {
                            AddNewButton(suppliersrow, panel, assemblyfile, "https://www.bimlibrary.example/support", "BriteRia.CommandClass");
                        }
                        else
                        {
                            existingButtonIndex.Visible = true;
                            existingRibbonItems.Remove(existingButtonIndex);
                        }
                    }
                }


                // A panel is shown only when it holds at least one item.
                ribbonPanel_Companies.Visible = ribbonPanel_Companies.GetItems().Count > 0;
                foreach (var ribbonPanel in ribbonPanels_GroupMembers.Values)
                {
                    ribbonPanel.Visible = ribbonPanel.GetItems().Count > 0;
                }

                // Buttons still in the snapshot did not match any installed Revit-enabled supplier
                // in this run, so they are hidden rather than removed.
                foreach (RibbonItem ribbonItem in existingRibbonItems)
                {
                    ribbonItem.Visible = false;
                }
            }

            if (app != null)
                app.Idling += application_Idling;

            // True unless the settings-update path ran; read failures return false earlier.
            return retVal;
        }

        /// <summary>
        /// Adds buttons only for installed, Revit-enabled, pre-installed suppliers to the given
        /// panel, reading the same files as CreateSuppliersButtons, and then adds the BuildUp
        /// button when the installed list lacks it.
        /// </summary>
        bool CreatePredefinedSuppliersButtons(UIControlledApplication app, RibbonPanel preInstalledLibPanel, System.Resources.ResourceManager resMan, bool settingsXMLUpdate = false)
        {
            string assemblyfile = AssemblyFile;

            SolriTiaDataset solriTiaDataset = new SolriTiaDataset();
            InstalledSuppliersDataset installedSuppliersDataset = new InstalledSuppliersDataset();
            if (File.Exists(Helpers.GetInstalledSuppliersDatasetPath()) && File.Exists(Helpers.GetSolriTiaDatasetPath()))
            {
                try
                {
                    solriTiaDataset.SafeReadXml(Helpers.GetSolriTiaDatasetPath(), ReadXmlExtension.Mode.IgnoreSchemaAndData);
                    installedSuppliersDataset.SafeReadXml(Helpers.GetInstalledSuppliersDatasetPath(), ReadXmlExtension.Mode.IgnoreSchemaAndData);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    return false;
                }
            }

            // Same Revit platform filter and GUID join as in CreateSuppliersButtons.
            HashSet<string> revitEnabledSuppliers = new();
            solriTiaDataset.Suppliers.Where(x => !x.IsCADPlatformsNull() && (x.CADPlatforms & (int)CADSoftware.Revit) > 0).ToList().ForEach(x => revitEnabledSuppliers.Add(x.GUID));

            List<SolriTiaDataset.SuppliersRow> librariesDataset_sortedRows = new List<SolriTiaDataset.SuppliersRow>();
            foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in installedSuppliersDataset.InstalledSuppliers)
            {
                foreach (SolriTiaDataset.SuppliersRow suppliersrow in solriTiaDataset.Suppliers)
                {
                    if (suppliersrow.GUID == row.SupplierGUID)
                    {
                        librariesDataset_sortedRows.Add(suppliersrow);
                    }
                }

                if (row.SupplierGUID == "Supplier_BuildUp")
                    isBuildUpInstalled = true;
            }

            // Forsurance that the list is sorted by name. For some reason the list loaded from file was sorted sometimes.
            librariesDataset_sortedRows.Sort(delegate (SolriTiaDataset.SuppliersRow emp1, SolriTiaDataset.SuppliersRow emp2)
           {
               return emp1.Name.CompareTo(emp2.Name);
           });

            foreach (SolriTiaDataset.SuppliersRow suppliersrow in librariesDataset_sortedRows)
            {
                // supplier installed
                if (revitEnabledSuppliers.Contains(suppliersrow.GUID))
                {
                    // Only pre-installed suppliers get a button here; the others are left to
                    // CreateSuppliersButtons.
                    if(!suppliersrow.IsPreInstalledNull() && suppliersrow.PreInstalled)
                    {
                        AddNewButton(suppliersrow, preInstalledLibPanel, assemblyfile, "https://www.bimlibrary.example/support", "BriteRia.CommandClass");
                    }
                }
            }

            // --> Always show BuildUp button
            if (!isBuildUpInstalled)
            {
                // If the catalog has no BuildUp row, FirstOrDefault yields null and AddNewButton
                // returns without adding; when it does add it, isBuildUpInstalled is false, so the
                // generic BuildUp logo is used.
                var buildupButton = solriTiaDataset.Suppliers.Where(x => x.GUID == "Supplier_BuildUp").FirstOrDefault();
                AddNewButton(buildupButton, preInstalledLibPanel, assemblyfile, "https://www.bimlibrary.example/support", "BriteRia.CommandClass");
            }
            return true;
        }

        /// <summary>
        /// The button's internal name is the supplier GUID, and its label turns spaces into line
        /// breaks, so a name such as Steel Doors shows on two lines. Null row or panel returns at
        /// once; any other exception, such as Revit rejecting a name already used on the panel, is
        /// swallowed and the button is left unfinished.
        /// </summary>
        private void AddNewButton(SolriTiaDataset.SuppliersRow row, RibbonPanel panel, string assemblyfile, string helpUrl, string commandClassName, int index = 0)
        {
            if (row == null || panel == null)
                return;
            try
            {
                PushButton button = panel.AddItem(new PushButtonData(
                            row.GUID,
                            row.Name.Replace(" ", "\n"),
                            assemblyfile,
                            commandClassName)) as PushButton;

                ImageSource logo = DaldeVo.UIHelpers.ImageSourceFromFile(Helpers.GetSupplierSmallLogoPath(row.GUID));
                // The BuildUp button gets an availability class that decides when Revit enables
                // it, and the generic logo replaces the supplier logo while BuildUp is not
                // installed.
                if(row.GUID == "Supplier_BuildUp")
                {
                    button.AvailabilityClassName = typeof(BuildUpCommandClass_Available).FullName;
                    if (!isBuildUpInstalled)
                        logo = DaldeVo.UIHelpers.ImageSourceFromFile(Path.Combine(DaldeVo.UIHelpers.GenericPicturesDirectory, "buildup_logo.png"));
                }
                button.LargeImage = logo;
                button.ToolTip = row.Name + " BIM-object library";

                // SupplierHyperlink can hold several links separated by '|'; only the last is
                // used, so a|b|c gives c. A null or blank value keeps the helpUrl passed in.
                if (!row.IsSupplierHyperlinkNull() && row.SupplierHyperlink.Trim() != "")
                {
                    string[] hyperLinkList = row.SupplierHyperlink.Split('|');
                    helpUrl = hyperLinkList[hyperLinkList.Length - 1];
                }
                ContextualHelp help = new ContextualHelp(ContextualHelpType.Url, helpUrl);
                button.SetContextualHelp(help);

            }
            catch (Exception ex)
            {
                string xd = ex.Message;
            }
        }

        /// <summary>
        /// Reacts only to a change of the Title property; it walks the current selection and builds
        /// text with each element's name, type, and the instance and type parameters that have
        /// values.
        /// </summary>
        private void PanelEvent(object sender, PropertyChangedEventArgs e)
        {
            Document pdoc = _uiapp.ActiveUIDocument.Document;
            if (e.PropertyName == "Title")
            {
                ICollection<ElementId> ids = _uiapp.ActiveUIDocument.Selection.GetElementIds();
                string titlestr = "";
                foreach (ElementId id in ids)
                {
                    Element e1 = pdoc.GetElement(id);
                    titlestr += e1.Name;
                    titlestr += " ";
                    titlestr += e1?.GetType() + "\n";
                    FamilyInstance fi = e1 as FamilyInstance;

                    ParameterSet ps = fi.Parameters;
                    ParameterSet typeparams = fi.Symbol.Parameters;

                    foreach (Parameter p in ps)
                    {
                        if (p.HasValue)
                        {
                            titlestr += p.Definition.Name + " = " + paramValue(p) + "\n";
                        }
                    }

                    // Marker line separating instance parameters from type parameters in the text.
                    titlestr += "\nFISPS\n\n";
                    foreach (Parameter p in typeparams)
                    {
                        if (p.HasValue)
                        {
                            titlestr += p.Definition.Name + " = " + paramValue(p) + "\n";
                        }
                        if (p.Definition.Name == "SolriTiaID")
                        {
                            string vals = paramValue(p);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Later openings return at once, and an opening with a UI document already active also
        /// leaves the pane unregistered.
        /// </summary>
        void application_DocumentOpening(object sender, DocumentOpeningEventArgs e)
        {
            // The first time a project is opened on starup, the command is here executed to make
            // sure that the dockablepanel is created. It must be done here and not in the constructor
            // because the RevitapiUI isn't accessable there.
            if (_DockableManagerRegistered == true) return;
            // sender is the database-level Application; wrapping it in a UIApplication gives
            // access to ActiveUIDocument and dockable pane registration.
            Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
            if (app != null)
            {
                UIApplication revitApplication = new UIApplication(app);
                if (revitApplication.ActiveUIDocument == null)
                {
                    ApplicationClass.RegisterDockableManager(revitApplication);
                    _DockableManagerRegistered = true;
                }
            }
        }

        /// <summary>
        /// Stores whether the pane is currently shown so the next opened or created document can
        /// restore it; it does nothing before the pane is registered.
        /// </summary>
        void application_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (_DockableManagerRegistered == false) return;
            // Save information about the state of the solritia panel
            try
            {
                Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
                if (app != null)
                {
                    UIApplication revitApplication = new UIApplication(app);
                    if (revitApplication != null)
                    {
                        DockablePaneId paneId = new DockablePaneId(new Guid("{D67C470F-57A2-464F-9EE6-2317EE1DD814}"));
                        DockablePane p = revitApplication.GetDockablePane(paneId);
                        if (p != null)
                        {
                            // 1 for shown, 0 for hidden; if the pane is not found the previous
                            // value stays.
                            _wasSolriTiaPanelVisible = p.IsShown() == true ? 1 : 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // In a few cases the ElementUpdaterCatcher exception is thrown...which I have bypassed here.
            }
        }

        /// <summary>
        /// Opening and creating a document both restore the pane state recorded at the last
        /// closing.
        /// </summary>
        void application_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            showHideSolriTiaPanel(sender);
        }

        void application_DocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            showHideSolriTiaPanel(sender);
        }

        /// <summary>
        /// Reapplies the state from the last closing: a pane hidden before one project was closed
        /// is hidden again when the next opens. Before any closing the state is -1 and nothing
        /// changes; exceptions are swallowed.
        /// </summary>
        void showHideSolriTiaPanel(object sender)
        {
            if (_DockableManagerRegistered == false || _wasSolriTiaPanelVisible == -1) return;

            try
            {
                Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
                if (app != null)
                {
                    UIApplication revitApplication = new UIApplication(app);
                    DockablePaneId paneId = new DockablePaneId(new Guid("{D67C470F-57A2-464F-9EE6-2317EE1DD814}"));
                    DockablePane p = revitApplication.GetDockablePane(paneId);
                    if (p != null)
                    {
                        if (_wasSolriTiaPanelVisible == 1)
                            p.Show();
                        else
                            p.Hide();
                    }
                }
            }
            catch (Exception ex)
            {
                // In a few cases the ElementUpdaterCatcher exception is thrown...which I have bypassed here.
            }
        }

        /// <summary>
        /// Runs on every Revit idle event and does three things in order: completes an insert in
        /// progress, dispatches at most one queued action, and registers the pane if still needed.
        /// Because only one action is taken per call, a burst of five queued actions needs five
        /// idle events.
        /// </summary>
        void application_Idling(object sender, IdlingEventArgs e)
        {
            _uiapp = sender as UIApplication;

            // Clearing here limits the Create Similar selection to the span between that command
            // starting and the next idle.
            ApplicationClass._CreateSimilarSelection = null;
            // An insert counts as finished at the first idle after _insertInProgress is set. The
            // DocumentChanged handler is detached first so no more ids are gathered, then the
            // gathered ids go to AfterInsertRequested and the shared list is cleared.
            if (AbstractCommandClass._currentCommandClassInstance != null && AbstractCommandClass._currentCommandClassInstance._insertInProgress != null)
            {
                AbstractCommandClass._currentCommandClassInstance.UIApp.Application.DocumentChanged -= ApplicationClass.applicationOnDocumentChanged;
                AbstractCommandClass._currentCommandClassInstance.AfterInsertRequested(ApplicationClass._addedElementsIds, AbstractCommandClass._currentCommandClassInstance._insertInProgress);
                _addedElementsIds.Clear();
                // Read before _insertInProgress is nulled on the next line.
                bool reopenUI = AbstractCommandClass._currentCommandClassInstance._insertInProgress.ReOpenUIAfterInsert;
                AbstractCommandClass._currentCommandClassInstance._insertInProgress = null;

                // For the web library command, reopening shows the web library again, otherwise
                // its last instance is closed; for other commands, reopening enqueues
                // SwitchProject to the main window, otherwise its last instance is closed.
                if(AbstractCommandClass._currentCommandClassInstance is WebLibCommandClass)
                {
                    if (reopenUI)
                        ((WebLibCommandClass)AbstractCommandClass._currentCommandClassInstance).ShowWebLib();
                    else
                        IPCWrapper_WebLib.CloseLastInstance();
                }
                else
                {
                    if (reopenUI)
                        IPCWrapper_MainWindow.EnqueueAction(new ActionInformation(null, ActionInformation.Actions.SwitchProject, "", "", ""));
                    else
                        IPCWrapper_MainWindow.CloseLastInstance();
                }
            }


            

            // Same object as _uiapp above; the actions below use it to reach the active document
            // and post commands.
            UIApplication revitApplication = sender as UIApplication;
            if (ProcessActions.Count > 0)
            {
                ActionInformation action = ProcessActions.Dequeue();
                switch (action.Action)
                {
                    case ActionInformation.Actions.InvokeFamilyTypeDialog:
                        Document activeDoc = revitApplication.ActiveUIDocument.Document;
                        // Data carries the element id as decimal text.
                        int elementId = Int32.Parse(action.Data);
                        FamilyInstance element = (FamilyInstance)activeDoc.GetElement(new ElementId(elementId));
                        break;
                    // Reattaches the Changed handlers that the watcher callbacks detached and
                    // refreshes the pane content; the settings watcher is skipped once a settings
                    // update has nulled it.
                    case ActionInformation.Actions.ReRegisterFileWatchers:
                        if(fileWatcherSettings != null)
                         fileWatcherSettings.Changed += new FileSystemEventHandler(OnDatasetSettingsChanged);
                        fileWatcherSuppliers.Changed += new FileSystemEventHandler(OnDatasetChanged);
                        fileWatcherMyLibraries.Changed += new FileSystemEventHandler(OnDatasetChanged);
                        if (MainDockableWindow != null)
                        {
                            MainDockableWindow.RefreshContent(true);
                        }
                        break;
                    // Insert actions go to the current command instance and are dropped when there
                    // is none.
                    case ActionInformation.Actions.InsertPosition: case ActionInformation.Actions.RedrawInsertPreview:
                    case ActionInformation.Actions.InsertInBackground:
                        if (AbstractCommandClass._currentCommandClassInstance != null)
                        {
                            AbstractCommandClass._currentCommandClassInstance.OnInsertRequested(action.InsertRequestEventArgs);
                        }
                        break;
                    // Handled by WebLibCommandClass with the current UIApplication.
                    case ActionInformation.Actions.InsertObjectDWGWithoutLayerMapping:
                    case ActionInformation.Actions.CADextCall:
                        WebLibCommandClass.HandleRevitExtensionChange(action.InsertRequestEventArgs, revitApplication);
                        break;
                    // Forwarded only when the current command is the edit command; otherwise the
                    // action is dropped.
                    case ActionInformation.Actions.InsertEditStructuralObject:
                    case ActionInformation.Actions.WebLib_ShowEditWindow:
                        if (AbstractCommandClass._currentCommandClassInstance is EditCommandClass)
                        {
                            ((EditCommandClass)AbstractCommandClass._currentCommandClassInstance).window_OnEditRequested(null, action.InsertRequestEventArgs);
                        }
                        break;
                    case ActionInformation.Actions.RestartUI:
                    case ActionInformation.Actions.RestartAndOpenUi:
                        // Requires both supplier GUID and name. The arguments are stored in
                        // AfterRestartUI, then the command found by the GUID is posted; Revit runs
                        // a posted command after this handler returns. A GUID with no matching
                        // command gives a null id and nothing is posted; exceptions are swallowed.
                        try
                        {
                            string supplierName = action.RestartUIEventArgs?.SupplierName;
                            string supplierGuid = action.RestartUIEventArgs?.SupplierGUID;
                            if (supplierGuid != null && supplierName != null)
                            {
                                AfterRestartUI = action.RestartUIEventArgs;
                                RevitCommandId id = RevitCommandId.LookupCommandId(supplierGuid);
                                if (revitApplication != null && id != null)
                                {
                                    revitApplication.PostCommand(id);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        break;
                    case ActionInformation.Actions.ProcessCADExtensionRequest:
                    case ActionInformation.Actions.CADEXTENSIONREQUEST:
                        AbstractCommandClass._currentCommandClassInstance.OnCADEXtensionRequested(null, action.CADRequestEventArgs);
                        break;
                    case ActionInformation.Actions.TransferProdLibDataTypeInstance:
                    case ActionInformation.Actions.SetSchemaAfterPlacement:
                            
                        // DataDict keys are element ids as decimal text and values SchemaBase
                        // objects. All saves run in one transaction, so they commit together; if
                        // anything throws, such as a key that is not a number, the exception is
                        // swallowed and the uncommitted transaction is rolled back when it is
                        // disposed.
                        try
                        {
                            if (action.DataDict.Count > 0)
                            {
                                Document doc = revitApplication.ActiveUIDocument.Document;
                                using (Transaction tx = new Transaction(doc, "setting schema"))
                                {
                                    tx.Start();
                                    foreach (KeyValuePair<string,object> d in action.DataDict)
                                    {
                                        var schema = d.Value as SchemaBase;
                                        var id = long.Parse(d.Key);
                                        if (id != ElementId.InvalidElementId.Value && schema != null)
                                        {
                                            var elem = doc.GetElement(new ElementId(id));
                                            if (elem != null)
                                            {
                                                schema.Save(elem);
                                            }
                                        }
                                    }
                                    tx.Commit();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        break;
                    default:
                        break;
                }
            }

            // Fallback registration from an idle with no active document, for sessions where
            // DocumentOpening did not register the pane.
            if (_DockableManagerRegistered == false && revitApplication.ActiveUIDocument == null)
            {
                ApplicationClass.RegisterDockableManager(revitApplication);
                _DockableManagerRegistered = true;
            }
        }

        /// <summary>
        /// Returns a copy, so the caller's list stays intact when Idling or ClearAddedElementsIds
        /// empties the shared one.
        /// </summary>
        public static List<ElementId> GetAddedElementsIds()
        {
            var list = new List<ElementId>();
            if (_addedElementsIds != null)
            {
                foreach(ElementId id in _addedElementsIds)
                {
                    list.Add(id);
                }
            }
            return list;
        }

        public static void ClearAddedElementsIds()
        {
            if (_addedElementsIds != null)
            {
                _addedElementsIds.Clear();
            }
        }

        /// <summary>
        /// Unlike applicationOnDocumentChanged, this skips an id that is already in the list.
        /// </summary>
        public static void NewAddedElementId(ElementId id)
        {
            if (_addedElementsIds != null && !_addedElementsIds.Contains(id))
            {
                _addedElementsIds.Add(id);
            }
        }

        /// <summary>
        /// Appends every id added by each document change, duplicates included; application_Idling
        /// detaches this handler when an insert completes.
        /// </summary>
        public static void applicationOnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs)
        {
            ApplicationClass._addedElementsIds.AddRange(documentChangedEventArgs.GetAddedElementIds());
        }

        /// <summary>
        /// Fires for any ribbon item, not only this add-in's, and stores the part of the item's Id
        /// after the last '%'; for the supplier buttons that part is the button name, which
        /// AddNewButton sets to the GUID. An Id without '%' is stored whole, and each click
        /// overwrites the previous value.
        /// </summary>
        void componentManager_PreviewExecute(object sender, EventArgs e)
        {
            try
            {
                Autodesk.Windows.RibbonItem ribitem = sender as Autodesk.Windows.RibbonItem;
                if (ribitem != null)
                {
                    AbstractCommandClassForSupplier._currentSupplierGUID = ribitem.Id.Split('%').LastOrDefault();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Unregisters the updater, stops IPC server processes, ends the remote web library process
        /// if one exists, deletes browser cache folders, and reports success.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            UpdaterRegistry.UnregisterUpdater(new ElementUpdater(application.ActiveAddInId).GetUpdaterId());
            IPCManager.StopAllServerProcesses();
            WebLibCommandClass._remoteApp?.Kill();
            Helpers.DeleteChromiumCacheFolders("");

            return Result.Succeeded;
        }

        /// <summary>
        /// Unlike AssemblyFile, this unescapes the URI path and turns forward slashes into
        /// backslashes, so a folder named Add ins comes back with its space instead of %20. With
        /// onlyfolder set, only the containing folder is returned.
        /// </summary>
        public static string GetExecutingAssemblyFilepath(bool onlyfolder)
        {
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            path = path.Replace('/', '\\');
            if (onlyfolder)
            {
                return Path.GetDirectoryName(path);
            }
            return path;
        }

        /// <summary>
        /// Runs on the watcher's thread, so it only detaches itself from the suppliers watcher and
        /// enqueues ReRegisterFileWatchers for Idling; the detach keeps a burst of events from one
        /// save to about one queued refresh until Idling reattaches the handler.
        /// </summary>
        private void OnDatasetChanged(object source, FileSystemEventArgs e)
        {
            fileWatcherSuppliers.Changed -= OnDatasetChanged;
            ProcessActions.Enqueue(new ActionInformation("", ActionInformation.Actions.ReRegisterFileWatchers, "", "", ""));
        }

        /// <summary>
        /// Same pattern for the settings file: detach if the watcher still exists, then enqueue
        /// ReRegisterFileWatchers with settings as its third argument.
        /// </summary>
        private void OnDatasetSettingsChanged(object source, FileSystemEventArgs e)
        {
            if(fileWatcherSettings != null)
             fileWatcherSettings.Changed -= OnDatasetSettingsChanged;

            ProcessActions.Enqueue(new ActionInformation("", ActionInformation.Actions.ReRegisterFileWatchers, "settings", "", ""));
        }
    }

}
