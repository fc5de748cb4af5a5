/*
 * Runs the WPF main window of the SolriTia client. On load it reads client, library and user
 * settings from XML datasets and a per-supplier settings.json, creates the supplier windows, and
 * builds a word-to-translation dictionary from them. It then starts a Chromium documents browser
 * and passes the supplier, localization and preselected item to the scripting object. It also
 * builds product cards through an extension assembly named in the supplier dataset, after checking
 * that file's certificate, and exposes events for insert and CAD-extension requests. Much state is
 * shared through static members such as MainSupplierGUID, _suppliersWindows, _selectedlocalization
 * and SelectedUITab2.
 */
using CefSharp;
using ElreRia;
using ProdLib_Common;
using static ProdLib_Common.ConstsAndEnums;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp.WinForms;
using DaldeVo;

namespace SolriTia.ClientUI
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    #region Import DLLs
    /// <summary>
    /// Win32 imports from user32 for reparenting a window, bringing it to the foreground or giving
    /// it focus, and finding the process that owns the foreground window.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int SetParent(int child, int parent);
    [DllImport("user32.dll")]
    static extern IntPtr SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    static extern IntPtr SetFocus(IntPtr hWnd);
    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
    static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);
    #endregion

    #region Variables
    public bool Quit = false;

    /// <summary>
    /// State for a pending insert: the flag, the event data describing it, and whether the window
    /// was opened to update an existing item rather than insert a new one.
    /// </summary>
    public bool insertRequested;
    public InsertRequestEventArgs InsertInfo;
    public bool updateMode;
    public bool updateEnabled;

    ObjectForScripting _objectForScripting;
    TemplateNetScripting _templatenetscripting;

    bool DMDNotInitialized;
    DispatcherTimer _actionTimer;

    /// <summary>
    /// Items shown on the select-item page, kept as typed rows of the supplier dataset.
    /// </summary>
    List<ElreRia.SupplierDataset.ItemsRow> _itemsOnSelectItemPage;

    /// <summary>
    /// Serialized user configuration handed in by the caller; when set and not in update mode,
    /// Window_Loaded loads it and preselects the item it returns.
    /// </summary>
    public string UserConfigurationToLoad = null;

    LibrarySettings _librarysettingsdataset;
    public bool allowWindowOpacity = false;
    bool enableWindowOpacityOnMouseLeave = false;
    public Settings LibrarySettings;

    bool _cancelled = false;

    ChromiumWebBrowser wb_documents;

    public bool processWasActive;
    bool isResizing;
    System.Windows.Point startPosition;
    System.Windows.Size startSize;

    // ------------------------------------------------------------
    //  PRODUCT CARD HANDLING
    // ------------------------------------------------------------

    public string writeProductCard(
        string itemGuid,
        Dictionary<string, ElreRia.PropertyValueInfo> propvalues,
        string templateFilePath,
        SupplierDataset supplierdataset)
    {
      // Stays null unless a type implementing IProductCardExtension is found and instantiated
      // below; the null check after the search relies on this.
      ElreRia.IProductCardExtension productCardExtension = null;

      // The extension is located by the row named exactly "ProductCardExtension" in the
      // CADExtensions table; if there is no such row the file GUID is null and the search is
      // skipped.
      var productCardExtFileGuid = supplierdataset.CADExtensions.FirstOrDefault(x => x.Name == "ProductCardExtension")?.FileGUID;
      if (productCardExtFileGuid != null)
      {
        string extensionPath = ElreRia.Helpers.GetFullFilePathOnDisk(supplierdataset, productCardExtFileGuid);
        // A failed certificate check returns an empty card without a message, unlike the not-found
        // case below, which shows an error box.
        try
        {
          ElreRia.Helpers.VerifyFileCertificate(extensionPath, supplierdataset?.Supplier.FirstOrDefault()?.GUID, true);
        }
        catch
        {
          return "";
        }

        var assembly = ProdLib_Common.FileHelpers.LoadAssemblyOrUseLoaded(extensionPath);
        // Takes the first type whose interfaces include IProductCardExtension; CreateInstance by
        // full name needs a public parameterless constructor, and yields null otherwise, which
        // leads to the error box.
        foreach (var type in assembly.GetTypes())
        {
          foreach (var implemented in type.GetInterfaces())
          {
            if (implemented == typeof(ElreRia.IProductCardExtension))
            {
              productCardExtension = assembly.CreateInstance(type.FullName) as ElreRia.IProductCardExtension;
              break;
            }
          }
          // The inner break only leaves the interface loop, so this second check is what stops the
          // scan over the remaining types.
          if (productCardExtension != null) break;
        }
      }

      if (productCardExtension == null)
      {
        MessageBox.Show("Could not find 'ProductCardExtension'.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        return "";
      }

      // The context takes the GUID of the first Supplier row (an empty table throws here), the
      // requested item, and the static localization chosen in Window_Loaded.
      var context = new ElreRia.ClientContext();
      context._supplierGuid = supplierdataset.Supplier[0].GUID;
      context._itemGuid = itemGuid;
      context._localization = MainWindow._selectedlocalization;

      // The data provider wraps this window and the dataset, so the extension can read client data
      // while it builds the card HTML, which is returned unchanged.
      var dataProvider = new ClientDataProvider(this, supplierdataset);
      return productCardExtension.CreateProductCard(context, templateFilePath, dataProvider);
    }

    // ------------------------------------------------------------
    //  EVENT DEFINITIONS
    // ------------------------------------------------------------

    public delegate void OnInsertRequestedEventHandler(object sender, InsertRequestEventArgs e);
    public event OnInsertRequestedEventHandler OnInsertRequested;

    public delegate void OnCADExtensionRequestedEventHandler(object sender, CADRequestEventArgs e);
    public event OnCADExtensionRequestedEventHandler OnCADEXtensionRequested;

    // The handlers of the two events, under the names the code raises them by.
    OnInsertRequestedEventHandler _onInsertRequested { get { return OnInsertRequested; } }
    OnCADExtensionRequestedEventHandler _onCADExtensionRequested { get { return OnCADEXtensionRequested; } }

    public static void SameProcess_OnCADEXtensionRequested(CADRequestEventArgs e)
    {
      // Looks up the pending call by the request GUID, runs the CAD extension in this same
      // process, and stores the result before HasFinished is set to true, so the flag marks a call
      // whose result is already in place.
      ExtensionCallData callData = ThreadMessageHandler.ExtensionCallDatas[e.RequestGUID];
      callData.ResultValue = ExtensionsTools.LaunchCADExtension(callData);
      callData.HasFinished = true;
    }

    public event EventHandler<RestartUIEventArgs> OnRestartUI;
    public event EventHandler<bool> OnShow;

    public UITab OverrideOpenInUITab
    {
      get; set;
    }
    public UITab SelectedUITab1
    {
      get; set;
    }
    public static UITab SelectedUITab2
    {
      get; set;
    }
    public string PreselectedItemGUID = "";
    public string PreselectedLocalization = "";
    public string updateAttachmentName = "";
    UserSettings _usersettings = new UserSettings();
    public string PreviousHtmlFile = "";
    bool _reopenUI = true;
    public PropertyValues UserEditedPropertyValues = new PropertyValues();
    public string FrameWindowInstanceGUID = Helpers.CreateGUID();
    public string RevitTypeToAdd = "";
    public ConstsAndEnums.StructuralTypes StructuralType = ConstsAndEnums.StructuralTypes.Beam;
    string defaultwebpage = "";

    // DATA STORAGE

    string _librarysettingspath = "";

    bool enableWebBrowser = true;

    /// <summary>
    /// A decimal starting at int.MaxValue (2147483647) until a caller sets the real version.
    /// </summary>
    decimal _softwareVersion = int.MaxValue;

    ConstsAndEnums.CADSoftware _cadsoftware_ = ConstsAndEnums.CADSoftware.None;

    string _mainSupplierName = "";

    public decimal SoftwareVersion
    {
      get
      {
        return _softwareVersion;
      }

      set
      {
        _softwareVersion = value;
      }
    }

    public bool Cancelled
    {
      get
      {
        return _cancelled;
      }

      set
      {
        _cancelled = value;
      }
    }
    /// <summary>
    /// Browsers and their handlers, each keyed by a string, so one window can keep several
    /// configurator browsers at once.
    /// </summary>
    public Dictionary<string, ChromiumWebBrowser> ConfiguratorBrowsers = new Dictionary<string, ChromiumWebBrowser>();
    public Dictionary<string, IPlainBowserInstanceHandler> BrowserInstanceHandlers = new Dictionary<string, IPlainBowserInstanceHandler>();
    #endregion

    #region Constructor
    /// <summary>
    /// Records itself as the last instance and marks the window as running before the XAML is
    /// loaded, so static code can reach the window during construction.
    /// </summary>
    public MainWindow()
    {
      lastInstance = this;
      windowRunning = true;

      InitializeComponent();
      SetPictures();

      CommonHelpers.WriteLogLine("SolriTia.ClientUI.MainWindow: constructor start");

      SolriTia.UserManager.ClientLogInController cl = new SolriTia.UserManager.ClientLogInController();
      // When the user profile check fails, the library manager is opened and Cancelled is set, but
      // construction still completes; a caller has to read Cancelled to decide whether to show the
      // window.
      if (!(cl.checkUserProfile()))
      {
        cl.OpenLibraryManager();
        Cancelled = true;
      }
      OverrideOpenInUITab = UITab.None;
      windowRunning = true;

      CommonHelpers.WriteLogLine("SolriTia.ClientUI.MainWindow: constructor end");
    }

    private void SetPictures()
    {
      Icon = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "logo.ico"));
    }

    #endregion

    #region Categororized Content List (LEFT SIDE BUTTONS)
    public ConstsAndEnums.CADSoftware CadSoftware
    {
      get
      {
        return _cadsoftware_;
      }

      set
      {
        _cadsoftware_ = value;
      }
    }

    public ConstsAndEnums.CADSoftware RelatedCadSoftware
    {
      get { return GetRelatedCADSoftware(this.CadSoftware, this.SoftwareVersion); }
    }

    /// <summary>
    /// Combines flags: Archicad20 gets the Archicad20and22 bit added, so code that tests for that
    /// shared flag also matches Archicad 20; every other value is returned unchanged.
    /// </summary>
    public static ConstsAndEnums.CADSoftware GetRelatedCADSoftware(ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion)
    {
      ConstsAndEnums.CADSoftware cadSoftware_ = cadSoftware;
      if (cadSoftware == ConstsAndEnums.CADSoftware.Archicad20)
        cadSoftware_ |= ConstsAndEnums.CADSoftware.Archicad20and22;
      return cadSoftware_;
    }

    public static string AssemblyDirectory
    {
      get
      {
        string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
        return Path.GetDirectoryName(new Uri(codeBase).LocalPath);
      }
    }


    public CADData CadData { get; set; }

    #endregion

    #region Common Methods

    /// <summary>
    /// Raises OnShow(true) only after the window is shown, and Hide raises OnShow(false) before
    /// hiding, so listeners see the visible state change in that order.
    /// </summary>
    private void Show()
    {
      base.Show();
      OnShow?.Invoke(this, true);
    }

    private void Hide()
    {
      OnShow?.Invoke(this, false);
      base.Hide();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Limits the window to 50 pixels less than the primary screen height and moves it to the
      // top, so on a 1080-pixel screen the height becomes at most 1030.
      if (this.Height > SystemParameters.PrimaryScreenHeight - 50)
      {
        this.Height = SystemParameters.PrimaryScreenHeight - 50;
        this.Top = 0;
      }
      var file = Helpers.GetDataFolderPath(CommonHelpers.EDataFolder.Main);
      var testmodepath = FileHelpers.PathCombine(file, "testmode.txt");
      // Test mode is signalled only by the presence of testmode.txt in the main data folder; the
      // user is told how to leave it.
      if (File.Exists(testmodepath))
      {
        MessageBox.Show("You are running the software in test mode. " +
          "Remove the file '" + testmodepath + "' to exit test mode.", "Entering testmode",
          MessageBoxButton.OK, MessageBoxImage.Information);
      }
      Quit = false;

      if (UserEditedPropertyValues == null)
      {
        UserEditedPropertyValues = new PropertyValues();
      }

      if (CadSoftware == ConstsAndEnums.CADSoftware.Archicad23)
      {
        this.ShowInTaskbar = true;
      }


      // Writes the window handle to standard output as a key=value line.
      Console.WriteLine("external_outputvalue_supplierwindowhandle=" + this.WindowHandle.ToString());

      if (CadSoftware == ConstsAndEnums.CADSoftware.SolidWorks2010)
      {
        this.ShowInTaskbar = true;
      }


      _mainSupplierName = MainSupplierGUID;

      var clientSettingsPath = Helpers.GetClientSettingsDatasetPath();
      var liSettings = new ProdLib_Common.ClientSettings.ClientSettings();
      liSettings.SafeReadXml(clientSettingsPath, ReadXmlExtension.Mode.UseCache);
      // Adds a default row when the client settings are empty, so Singles[0] below always exists;
      // UseCentralizedDataStorage is only ever switched on here, never back off.
      if (liSettings.Singles.Count() == 0)
      {
        liSettings.Singles.AddSinglesRow(false, "");
      }
      if (!liSettings.Singles[0].IsUseCentralizedDataPathNull() && liSettings.Singles[0].UseCentralizedDataPath)
        UseCentralizedDataStorage = true;

      // The static main window is assigned before any supplier window is created.
      _mainWindow = this;

      var mainSuppWindow = GetOrCreateSupplierWindow(MainSupplierGUID);

      this.Title = "SolriTia " + mainSuppWindow._supplierName + " library";

      var mainSupplierInSolriTia = mainSuppWindow._prodlibdataset.Suppliers.FirstOrDefault(x => x.GUID == MainSupplierGUID);
      if (mainSupplierInSolriTia != null)
      {
        // Tags is a bit mask; when the Revit bit is set, the BuildUp supplier window is also
        // created, and so it also takes part in the GUID fix-up and translation building further
        // down.
        if (!mainSupplierInSolriTia.IsTagsNull() && (mainSupplierInSolriTia.Tags & (int)CADSoftware.Revit) > 0)
        {
          // If the library is a Revit library -> load BuildUp windows automatically
          GetOrCreateSupplierWindow(ElreRia.SystemExtension.BuildUpSupplierGUID);
        }
      }

      readUserSettings();
      fixGUIDsInTables();

      // First throws if the main supplier's GUID has no row in MainSupplierDataset, so that row is
      // a precondition for the rest of loading.
      var supplierRow = MainSupplierDataset.Supplier.Cast<SupplierDataset.SupplierRow>()
        .Where(row => row.GUID == MainSupplierGUID);
      var mainsupplierrow = supplierRow.First();

      // LIBRARY SETTINGS

      _librarysettingspath = Helpers.GetLibrarySettingsDatasetPath();

      _librarysettingsdataset = new LibrarySettings();
      if (File.Exists(_librarysettingspath))
      {
        // Read errors are swallowed, leaving the library settings with whatever rows were read,
        // possibly none; openDefaultTab handles a missing library row.
        try
        {
          _librarysettingsdataset.SafeReadXml(_librarysettingspath, ReadXmlExtension.Mode.UseCache | ReadXmlExtension.Mode.IgnoreSchema);
        }
        catch { }
      }

      _selectedlocalization = getSelectedLocalization();

      this.openDefaultTab(mainsupplierrow);

      if (this.enableWebBrowser)
      {
        // A non-empty PreviousHtmlFile wins; otherwise the supplier's HTML file is resolved on
        // disk, and with no matching file row the start page stays empty.
        if (PreviousHtmlFile == "")
        {
          var htmlfiles = MainSupplierDataset.Files.Cast<SupplierDataset.FilesRow>().Where(
            row => row.GUID == mainsupplierrow.HTMLFileGUID
          );
          if (htmlfiles.Count() > 0)
          {
            var htmlfilerow = htmlfiles.First();
            var path = Helpers.GetFullFilePathOnDisk(MainSupplierDataset, htmlfilerow.GUID);
            defaultwebpage = path;
          }
        }
        else if (PreviousHtmlFile != "")
        {
          defaultwebpage = PreviousHtmlFile;
        }
        
          try
          {
            // When the browser cannot be initialized, loading stops here and the scripting setup,
            // translations, timer and settings steps below are not run.
            if (!initializeDocumentsBrowser(defaultwebpage)) { return; }

        }
        catch (Exception ex)
          {
            MessageBox.Show(ex.Message);
            throw ex;
          }
      }


      _objectForScripting.setSupplierGUID(MainSupplierGUID);
      if (!string.IsNullOrEmpty(PreselectedLocalization))
      {
        _objectForScripting.setPreselectedLocalization(PreselectedLocalization);
      }

      // Update mode preselects the given item and ignores any user configuration; otherwise a
      // loaded configuration preselects the item GUID it returns, if any.
      if (updateMode)
      {
        _objectForScripting.setPreselectedItemGuid(PreselectedItemGUID);
      }
      else if (UserConfigurationToLoad != null && mainsupplierrow != null)
      {
        var ok = _objectForScripting.loadUserConfiguration(UserConfigurationToLoad);
        if (ok != null)
        {
          _objectForScripting.setPreselectedItemGuid(ok);
        }
      }

      // Counts only localizations marked released; with two or more released and none selected,
      // English is used, so 3 released and "" gives "en", while a single released localization
      // keeps "".
      int loca_count = 0;
      foreach (ElreRia.SupplierDataset.LocalizationsRow tmp in MainSupplierDataset.Localizations)
      {
        if (!tmp.IsIsReleasedNull() && tmp.IsReleased) loca_count++;
      }

      if (loca_count > 1 && _selectedlocalization == "")
      {
        _selectedlocalization = "en";
      }

      _languagedictionary = new Dictionary<string, Dictionary<string, string>>();
      // Builds word to localization to translation across all supplier windows in list order: the
      // first translation found for a pair wins, and a word whose translation is null still gets
      // an empty entry.
      foreach (SupplierWindow sw in _suppliersWindows)
      {
        foreach (SupplierDataset.TranslationsRow tmp in sw._supplierdataset.Translations)
        {
          if (!_languagedictionary.ContainsKey(tmp.Word))
          {
            _languagedictionary.Add(tmp.Word, new Dictionary<string, string>());
          }
          if (!tmp.IsTranslationNull() && !_languagedictionary[tmp.Word].ContainsKey(tmp.LocalizationName))
          {
            _languagedictionary[tmp.Word].Add(tmp.LocalizationName, tmp.Translation);
          }
        }
      }

      createGroupSelectionItems(mainsupplierrow);

      enableWindowOpacityOnMouseLeave = false;

      _actionTimer = new DispatcherTimer(DispatcherPriority.Normal);
      // TimeSpan(long) counts 100-nanosecond ticks, so 2000 ticks gives an interval of 0.2
      // milliseconds.
      _actionTimer.Interval = new TimeSpan(2000);
      _actionTimer.Tick += new EventHandler(_actionTimer_Tick);
      _actionTimer.Start();

      string settingspath = ElreRia.Helpers.GetUserSettingsDatasetPath();
      var settingsdataset = new UserSettings();
      // Reads the user settings again into a local dataset, separate from _usersettings, with the
      // same default row when the file is empty.
      settingsdataset.SafeReadXml(settingspath, ReadXmlExtension.Mode.UseCache);
      if (settingsdataset.Singles.Count() == 0)
      {
        settingsdataset.Singles.AddSinglesRow(true, true, false,
          "", "", "", true, true, true, true, false, ElreRia.Helpers.GetArchiCADSolriTiaFolderPath(), "");
      }
      if (settingsdataset.Singles[0].IsInformAboutSoftwareUpdatesAutomaticallyNull()) settingsdataset.Singles[0].InformAboutSoftwareUpdatesAutomatically = true;
      if (settingsdataset.Singles[0].InformAboutSoftwareUpdatesAutomatically)
      {
        setNewVersionIndicatorsAppearance(false);
       }
      // _reopenUI is true only when ReOpenUIAfterInsert is unset or true and the window is not in
      // update mode; in every other case it is false.
      if (settingsdataset.Singles[0].IsReOpenUIAfterInsertNull() || settingsdataset.Singles[0].ReOpenUIAfterInsert)
      {
        if (!this.updateMode)
        {
          this._reopenUI = true;
        }
        else _reopenUI = false;
      }
      else _reopenUI = false;
      // Read supplier settings
      var settingsfile = FileHelpers.PathCombine(Helpers.GetSupplierFilesPath(MainSupplierGUID), "settings.json");
      // LibrarySettings is replaced only when settings.json exists in the supplier's files folder;
      // otherwise it keeps its previous value.
      if (File.Exists(settingsfile))
      {
        using (StreamReader reader = new StreamReader(settingsfile))
        {
          string json = reader.ReadToEnd();
          LibrarySettings = JsonHelpers.Deserialize<SolriTia.ClientUI.Settings>(json);
        }
      }
    }

    /// <summary>
    /// Returns the custom library path for a supplier: the template subfolder, or the root when
    /// templatefiles is false, and only when that folder exists. The local installed-suppliers file
    /// is searched first. With centralized storage the shared file is searched next, also when the
    /// local file is missing or has no match. Otherwise the result is "".
    /// </summary>
    private static string checkMyLibraryPath(string SupplierGUID, bool templatefiles = true)
    {
      var installedsuppliersfile = Helpers.GetCustomInstalledSuppliersDatasetPath(true);
      var installedsuppliersdataset = new InstalledSuppliersDataset();
      if (File.Exists(installedsuppliersfile))
      {
        installedsuppliersdataset.SafeReadXml(installedsuppliersfile, ReadXmlExtension.Mode.Safe);

        foreach (InstalledSuppliersDataset.InstalledSuppliersRow insr in installedsuppliersdataset.InstalledSuppliers)
        {
          if (!insr.IsSupplierGUIDNull() && insr.SupplierGUID.Equals(SupplierGUID))
          {
            string pathtest = Path.Combine(insr.CustomLibraryPath, Helpers.MyLibFTemplateFolderName);
            if (templatefiles == false) pathtest = insr.CustomLibraryPath;
            if (Directory.Exists(pathtest)) return pathtest;
          }
        }
      }
      else if (!UseCentralizedDataStorage) return "";

      // If using centralized data storage, look into that folder
      if (UseCentralizedDataStorage)
      {
        installedsuppliersfile = Helpers.GetCustomInstalledSuppliersDatasetPath(false);
        installedsuppliersdataset.SafeReadXml(installedsuppliersfile, ReadXmlExtension.Mode.Safe);

        foreach (InstalledSuppliersDataset.InstalledSuppliersRow insr in installedsuppliersdataset.InstalledSuppliers)
        {
          if (!insr.IsSupplierGUIDNull() && insr.SupplierGUID.Equals(SupplierGUID))
          {
            string pathtest = Path.Combine(insr.CustomLibraryPath, Helpers.MyLibFTemplateFolderName);
            if (templatefiles == false) pathtest = insr.CustomLibraryPath;
            if (Directory.Exists(pathtest)) return pathtest;
          }
        }
      }

      return "";
    }

    private void readUserSettings()
    {
      string settingspath = ElreRia.Helpers.GetUserSettingsDatasetPath();
      // Missing flags for library updates, software updates and reopening after insert default to
      // true, so later reads of Singles[0] never see a null for these.
      _usersettings.SafeReadXml(settingspath, ReadXmlExtension.Mode.UseCache);
      if (_usersettings.Singles.Count() == 0)
      {
        _usersettings.Singles.AddSinglesRow(true, true, false,
          "", "", "", true, true, true, true, false, ElreRia.Helpers.GetArchiCADSolriTiaFolderPath(), "");
      }
      if (_usersettings.Singles[0].IsInformAboutLibraryUpdatesAutomaticallyNull()) _usersettings.Singles[0].InformAboutLibraryUpdatesAutomatically = true;
      if (_usersettings.Singles[0].IsInformAboutSoftwareUpdatesAutomaticallyNull()) _usersettings.Singles[0].InformAboutSoftwareUpdatesAutomatically = true;
      if (_usersettings.Singles[0].IsReOpenUIAfterInsertNull()) _usersettings.Singles[0].ReOpenUIAfterInsert = true;
    }

    /// <summary>
    /// Writes the in-memory _usersettings, including defaults filled in by readUserSettings, back
    /// to the user settings path.
    /// </summary>
    private void writeUserSettings()
    {
      string settingspath = ElreRia.Helpers.GetUserSettingsDatasetPath();
      _usersettings.WriteXml(settingspath);
    }

    private void openDefaultTab(SupplierDataset.SupplierRow mainsupplierrow)
    {
      LibrarySettings.LibrariesRow librow = _librarysettingsdataset.Libraries.FindBySupplierGUID(MainSupplierGUID);
      if (this.OverrideOpenInUITab == UITab.None)
        if (librow != null && !librow.IsSelectedTab1Null())
        {
        }

      // A missing library row or stored tab falls back to TabItemInfo, and a stored value below
      // (int)UITab.TabItemInfo is raised to it, so SelectedUITab2 is never below that tab.
      if (librow == null || librow.IsSelectedTab2Null())
      {
        SelectedUITab2 = UITab.TabItemInfo;
      }
      else
      {
        SelectedUITab2 = (UITab)Math.Max(librow.SelectedTab2, (int)UITab.TabItemInfo);
      }
    }

    /// <summary>
    /// Gives every Localizations, Words, Translations and OpenAttachmentBlacklist row without a
    /// GUID a new one, in each supplier dataset in memory.
    /// </summary>
    private void fixGUIDsInTables()
    {
      foreach (SupplierWindow sw in _suppliersWindows)
      {
        foreach (SupplierDataset.LocalizationsRow tmp in sw._supplierdataset.Localizations)
        {
          if (tmp.IsGUIDNull()) tmp.GUID = Helpers.CreateGUID();
        }

        foreach (SupplierDataset.WordsRow tmp in sw._supplierdataset.Words)
        {
          if (tmp.IsGUIDNull()) tmp.GUID = Helpers.CreateGUID();
        }

        foreach (SupplierDataset.TranslationsRow tmp in sw._supplierdataset.Translations)
        {
          if (tmp.IsGUIDNull()) tmp.GUID = Helpers.CreateGUID();
        }

        foreach (SupplierDataset.OpenAttachmentBlacklistRow tmp in sw._supplierdataset.OpenAttachmentBlacklist)
        {
          if (tmp.IsGUIDNull()) tmp.GUID = Helpers.CreateGUID();
        }
      }
    }

    #endregion

    #region Product Information Listing
    /// <summary>
    /// Calls UpdateManager.GetSoftwareVersionFromFile and then SolriTiaVersion.GetVersion, in that
    /// order.
    /// </summary>
    private void setNewVersionIndicatorsAppearance(bool informWithMsgBox)
    {
      UpdateManager.GetSoftwareVersionFromFile();
      ProdLib_Common.SolriTiaVersion.GetVersion();
    }
    #endregion
  }
}
