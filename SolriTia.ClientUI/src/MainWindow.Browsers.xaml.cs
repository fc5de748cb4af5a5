/*
 * Sets up and manages the embedded Chromium browsers of the main window: a single documents
 * browser hosted in Border_DetailContent, and configurator browsers kept per page id in
 * Grid_ConfiguratorBrowsers. initializeDocumentsBrowser initializes Cef if needed, picks the start
 * page and creates the scripting objects that createDocumentsBrowser then registers in the page.
 * The reload and keyboard handlers of a documents browser queue a swap to a fresh browser on the
 * dispatcher, and handlers implementing IMainBrowserReplacementHandler are told about the new
 * instance. Configurator browsers are created on first activation and may load a handler type from
 * a certificate-checked dll; showing or hiding them calls that handler's OnActivated or
 * OnDeactivated. The localization helpers fall back from the preselected language to the library
 * setting, then the default language, then the native one.
 */
using CefSharp;
using CefSharp.WinForms;
using Microsoft.Win32;
using ProdLib.PDFTools;
using ProdLib.TemplateEngine;
using ElreRia;
using ProdLib_Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;

namespace SolriTia.ClientUI {
    public partial class MainWindow : Window {

        /// <summary>
        /// Returns false if Cef cannot be initialized, or if __newUI__.html is found neither in the
        /// supplier's html folder nor in the template library; in the second case the window is
        /// also closed. The scripting objects are built before createDocumentsBrowser because that
        /// method registers them.
        /// </summary>
        private bool initializeDocumentsBrowser(string defaultaddress) {
            CefSharpSettings.WcfEnabled = true;
            // These settings, including the cache path set below, take effect only if Cef is not
            // yet initialized in this process; if createConfiguratorBrowser initialized it first,
            // they are ignored.
            var settings = new CefSettings {
                // these lines as well as the CopyCefBrowserSubprocess.bat must stay to allow CefSharp to be bundled into a single exe file
                LogSeverity = LogSeverity.Disable,
                BrowserSubprocessPath = FileHelpers.PathCombine(AssemblyDirectory, "CefSharp.BrowserSubprocess.exe"),
                LocalesDirPath = FileHelpers.PathCombine(AssemblyDirectory, "locales"),
                ResourcesDirPath = AssemblyDirectory
            };

			// create a unique Cachefolder for cefSharp in the Temp folder
			cacheFolder = Helpers.GetSolriTiaTempFolder() + "\\Cachefolder_" + Helpers.CreateGUID();
			// The folder name contains a new GUID on every call, so this normally creates a fresh
			// cache folder for each run.
			if (!Directory.Exists(cacheFolder)) {
				Directory.CreateDirectory(cacheFolder);
			}
			// Generating timeStamp
			using (StreamWriter file = new StreamWriter(cacheFolder + @"\timeStamp.txt")) {
				// InvariantCulture keeps the timestamp format the same whatever the user's
				// regional settings are.
				file.WriteLine(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
			};
			settings.CachePath = cacheFolder;


			// the next two lines are required to allow local file injection
			settings.CefCommandLineArgs.Add("allow-universal-access-from-files", "1");
            settings.CefCommandLineArgs.Add("allow-file-access-from-files", "1");
      
            CefSharpSettings.WcfTimeout = TimeSpan.Zero;
            // initialize the CefSharp sample browser
            if (!Cef.IsInitialized.GetValueOrDefault() && !Cef.Initialize(settings)) {
                // Reached only when Cef was not initialized before and Initialize failed.
                MessageBox.Show("Failed to initialize the document browser component");
                return false;
            }
            // correct the default address to use the newly created localized html
            if (defaultaddress != "") {
                // Example: for C:\lib\start.html with _selectedlocalization "de" this builds
                // C:\lib\start_de.html, which replaces the address only if that file exists.
                var htmlFileNameWithoutExt = Path.GetFileNameWithoutExtension(defaultaddress);
                htmlFileNameWithoutExt += "_" + _selectedlocalization + Path.GetExtension(defaultaddress);
                string htmlFilePath = ProdLib_Common.FileHelpers.PathCombine(Path.GetDirectoryName(defaultaddress), htmlFileNameWithoutExt);
                if (File.Exists(htmlFilePath))
                    defaultaddress = htmlFilePath;
            }
			// the main browser can only use the main supplier

		
			string html_folder_guid = MainSupplierDataset.Files.FindByGUID(MainSupplierDataset.Supplier.FindByGUID(MainSupplierGUID).HTMLFileGUID).FolderGUID;

			// The html folder is resolved from the main supplier's HTMLFileGUID through the Files
			// table, and the UI page is expected directly in it.
			string html_folder_path = Helpers.GetFullFolderPathOnDisk(MainSupplierDataset, html_folder_guid);
            string documentshtmlpath = html_folder_path + @"\__newUI__.html";
            // Fallback: the template library path is used with an html subfolder, and an empty
            // library path means no usable UI page exists.
            if (!File.Exists(documentshtmlpath)) {
                string myLibpath = Helpers.getMyLibTemplateFiles();
                html_folder_path = myLibpath;
                if (myLibpath != "") {
                    documentshtmlpath = Path.Combine(html_folder_path, "html", "__newUI__.html");
                }
				else {
					MessageBox.Show("This library version is incompatible with your software version.\nPlease update this library from the ProdLib Library Manager.");
					this.Close();
					return false;
				}
				
			}

            // Both scripting objects get the same CAD, settings and user data, and are bound to
            // the main supplier only.
            _objectForScripting = new ObjectForScripting(CadData, _librarysettingsdataset, UserEditedPropertyValues, CadSoftware, SoftwareVersion, _usersettings);
            _objectForScripting.setSupplierGUID(MainSupplierGUID);

            _templatenetscripting = new TemplateNetScripting(CadData, _librarysettingsdataset, UserEditedPropertyValues, CadSoftware, SoftwareVersion, _usersettings);
            _templatenetscripting.setSupplierGUID(MainSupplierGUID);

            wb_documents = createDocumentsBrowser(documentshtmlpath);
            

            // The WinForms ChromiumWebBrowser needs a WindowsFormsHost to appear inside the WPF
            // Border.
            var host = new System.Windows.Forms.Integration.WindowsFormsHost();
			
            host.Child = wb_documents;
            // the next line is required to use the ctrl+ ctrl- zoom function of windows forms host
            host.CommandBindings.Clear();
            Border_DetailContent.Children.Add(host);

			return true;

        }

        /// <summary>
        /// Each documents browser gets its own RequestContext, which is disposed together with the
        /// browser. The reload handlers capture this browser instance, so
        /// queueDocumentsBrowserReload can tell later requests from a browser that has since been
        /// replaced. wb_FrameLoadEnd is attached here and removed again when the browser is swapped
        /// out.
        /// </summary>
        private ChromiumWebBrowser createDocumentsBrowser(string address2) {
            RequestContext requestContext = new RequestContext(new RequestContextSettings());
            var browser = new ChromiumWebBrowser(address2, requestContext);
            browser.Disposed += (sender, args) => { requestContext.Dispose(); };
            // Legacy binding makes the registered dotNetInterface and templateNet objects
            // reachable from page scripts without an explicit bind call in the page.
            browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            // register a JS/C# Binding Class in the browser. These classes are available in the browser javascript lines to facilitate cross functionality
            browser.JavascriptObjectRepository.Register("dotNetInterface", _objectForScripting, options: BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("templateNet", _templatenetscripting, options: BindingOptions.DefaultBinder);
            browser.BrowserSettings.Javascript = CefState.Enabled;
            browser.BrowserSettings.JavascriptCloseWindows = CefState.Enabled;
            browser.BrowserSettings.WebGl = CefState.Enabled;
            //  this line specifically allows downloads to the library
            browser.DownloadHandler = (new DownloadHandler());
            //  this line executes a function on completion of the html loading
            browser.FrameLoadEnd += wb_FrameLoadEnd;
            // handle the ProdLib browser URL
            var reloadHandler = new DocumentsReloadRequestHandler(url => {
                // Reloads are done by building a new browser at the requested url, not by
                // navigating this one.
                queueDocumentsBrowserReload(browser, url);
            });
            browser.RequestHandler = reloadHandler;
            browser.KeyboardHandler = new DocumentsReloadKeyboardHandler(() =>
            {
                queueDocumentsBrowserReload(browser, browser.Address);
            });
            // Only loads of the main frame are passed to the reload handler; subframe loads are
            // ignored here.
            browser.FrameLoadEnd += (sender, args) =>
            {
                if (args.Frame.IsMain)
                {
                    reloadHandler.MainDocumentLoaded();
                }
            };


            return browser;
        }

        /// <summary>
        /// The work is queued on the WPF dispatcher because CefSharp handler callbacks may run
        /// outside the UI thread, while the host and wb_documents belong to the UI thread.
        /// </summary>
        private void queueDocumentsBrowserReload(ChromiumWebBrowser source, string address) {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Requests from a browser that is no longer wb_documents, or is already disposed,
                // are dropped, so several queued reloads from one old browser produce only one
                // replacement.
                if (source != wb_documents || source.IsDisposed)
                {
                    return;
                }

                // The host is looked up by its child; if the browser is not hosted in
                // Border_DetailContent, nothing is replaced.
                var host = Border_DetailContent.Children.OfType<WindowsFormsHost>().FirstOrDefault(x => x.Child == source);
                if (host == null)
                {
                    return;
                }

                // The old size is copied and Dock is set to Fill so the new browser fills the host
                // at once, before the layout pass forced below.
                var replacementBrowser = createDocumentsBrowser(address);
                replacementBrowser.Size = source.Size;
                replacementBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
                // wb_documents is updated before the handlers are notified, so any of them reading
                // it already sees the new browser.
                wb_documents = replacementBrowser;

                host.Child = replacementBrowser;
                host.InvalidateMeasure();
                host.InvalidateArrange();
                host.UpdateLayout();

                // A failing handler is traced and skipped. The finally block makes sure the old
                // browser is unhooked and disposed even if the loop itself throws.
                try
                {
                    foreach (var handler in BrowserInstanceHandlers.Values.OfType<IMainBrowserReplacementHandler>())
                    {
                        try
                        {
                            handler.OnMainBrowserReplaced(replacementBrowser);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Browser reference update failed: " + ex);
                        }
                    }
                }
                finally
                {
                    // Detaching wb_FrameLoadEnd first stops the old browser from queuing further
                    // language messages.
                    source.FrameLoadEnd -= wb_FrameLoadEnd;
                    source.Dispose();
                }
            }));
        }

        // Launch external c# code attached to any page in a separate browser window of any size
        private string launchPlainBrowserHandler(string id, ChromiumWebBrowser browser, string dllfile) {
            // Verifies the dll's certificate for the main supplier, then takes the first exported
            // type implementing IPlainBowserInstanceHandler and calls its public OnInitialize.
            // Returns the text from OnInitialize; returns "" if no such type or method exists. Any
            // exception, including one from the certificate check or from a duplicate id on Add,
            // becomes a returned error text instead of being thrown.
            string result = "";
            try {
				Helpers.VerifyFileCertificate(dllfile,MainSupplierGUID, true);
				// get all the classes available in the dllfile where pageactivity hander is implemented
				Type[] assemblies = FileHelpers.LoadAssemblyOrUseLoaded(dllfile).GetExportedTypes();
                Type tClass = null;
                //load the dll from libraries
                foreach (Type t in assemblies) {
                    foreach (Type it in t.GetInterfaces()) {
                        if (it == typeof(IPlainBowserInstanceHandler)) {
                            tClass = t;
                            break;
                        }
                    }
                    if (tClass != null) {
                        break;
                    }
                }
                MethodInfo oMethodInfo = null;
                if (tClass != null) {
                    oMethodInfo = tClass.GetMethod("OnInitialize");
                }
                if (oMethodInfo != null) {
                    // OnInitialize receives the configurator browser first and the current
                    // documents browser second.
                    object[] methodparameters = { browser, wb_documents};
                    var instance = Activator.CreateInstance(tClass);
                    // The instance is stored under the page id before OnInitialize runs, so it
                    // stays registered even if OnInitialize throws.
                    BrowserInstanceHandlers.Add( id, instance as IPlainBowserInstanceHandler);
                    result = (string)oMethodInfo.Invoke(instance, methodparameters);
                }
            } catch (Exception ex) {
                string exceptionmessage = "";
                Exception tmpEx = ex;
                // Collects the whole InnerException chain, e.g. an outer "Load failed" over an
                // inner "Bad image" gives "Load failed\nBad image\n".
                do {
                    exceptionmessage += tmpEx.Message + "\n";
                    tmpEx = tmpEx.InnerException;
                } while (tmpEx != null);
                return "Error in OnInsertRequested()-method. File: " + dllfile + ", Message: \n" + exceptionmessage;
            }
            return result;
        }

        /// <summary>
        /// Unlike the documents browser, these settings set no cache, locale or resource paths and
        /// apply only if Cef is still uninitialized. A failed initialization is reported, but the
        /// browser is still created. The id must not already be in ConfiguratorBrowsers, because
        /// Add throws on duplicates.
        /// </summary>
        private ChromiumWebBrowser createConfiguratorBrowser(string id, string url) {
            var settings = new CefSettings {
                // these lines as well as the CopyCefBrowserSubprocess.bat must stay to allow CefSharp to be bundled into a single exe file
                LogSeverity = LogSeverity.Disable,
                BrowserSubprocessPath = FileHelpers.PathCombine( AssemblyDirectory, "CefSharp.BrowserSubprocess.exe")
            };
            // the next two lines are required to allow local file injection
            settings.CefCommandLineArgs.Add("allow-universal-access-from-files", "1");
            settings.CefCommandLineArgs.Add("allow-file-access-from-files", "1");
            // initialize the CefSharp configurator browser
            if (!Cef.IsInitialized.GetValueOrDefault() && !Cef.Initialize(settings)) {
                MessageBox.Show("Failed to initialize the document browser component");
            }
            var wb = new ChromiumWebBrowser(url);
            wb.DownloadHandler = new DownloadHandler_Configurator();
            // launch the plain browser extension dll if set
            var pagerow = MainSupplierDataset.Pages.FirstOrDefault(p => p.Name == id);
            // The handler dll is launched only for a page row whose PlainInstanceHandler is
            // neither null nor empty.
            if (pagerow != null && !pagerow.IsPlainInstanceHandlerNull() && pagerow.PlainInstanceHandler != "") {
                launchPlainBrowserHandler(id,wb, Helpers.GetFullFilePathOnDisk(MainSupplierDataset, pagerow.PlainInstanceHandler));
            }
            ConfiguratorBrowsers.Add(id, wb);
            return wb;
        }

        /// <summary>
        /// Creates the host only on the first call for an id; later calls reuse it and ignore url.
        /// Every call shows the host tagged with id and hides all the others, and the handlers are
        /// notified even when the visibility does not change.
        /// </summary>
        private void activateConfiguratorBrowser(string id, string url) {
            if (!ConfiguratorBrowsers.ContainsKey(id)) {
                var browser = createConfiguratorBrowser(id, url);
                var host = new WindowsFormsHost();
                host.Child = browser;
                host.Tag = id;
                // Fallback bounds, used when LibrarySettings is null or has no entry for this page
                // id.
                page configuratorbounds = new page(85, 138, 189, 48);
                if (LibrarySettings != null && LibrarySettings.pages.ContainsKey(id)) {
                    configuratorbounds = LibrarySettings.pages[id];
                }
                host.Margin = new Thickness(configuratorbounds.marginLeft, configuratorbounds.marginTop, configuratorbounds.marginRight, configuratorbounds.marginBottom);
                Grid_ConfiguratorBrowsers.Children.Add(host);
            }
            foreach (System.Windows.FrameworkElement child in Grid_ConfiguratorBrowsers.Children) {
                // Hosts are matched through the page id stored in Tag when they were created.
                if (child.Tag as string == id) {
                    child.Visibility = Visibility.Visible;
                    // the handler instance is informed on activation
                    if (BrowserInstanceHandlers.ContainsKey(id))
                        BrowserInstanceHandlers[id].OnActivated();
                } else {
                    child.Visibility = Visibility.Hidden;
                    // the handler instance is informed on deactivation
                    if (BrowserInstanceHandlers.ContainsKey((child.Tag as string)))
                        BrowserInstanceHandlers[(child.Tag as string)].OnDeactivated();
                }
            }
        }
        /// <summary>
        /// Hides every configurator host, whatever currentpageid is, and tells each registered
        /// handler it was deactivated.
        /// </summary>
        private void hideConfiguratorBrowsers(string currentpageid) {
            foreach (System.Windows.FrameworkElement child in Grid_ConfiguratorBrowsers.Children) {
                child.Visibility = Visibility.Hidden;
                if (BrowserInstanceHandlers.ContainsKey((child.Tag as string))) {
                    // the handler instance is informed on deactivation
                    BrowserInstanceHandlers[(child.Tag as string)].OnDeactivated();
                }
            }
        }

        private void createGroupSelectionItems(SupplierDataset.SupplierRow supplierrow) {
            // An empty or null label is replaced with "All areas" in the supplier row itself
            // before it is looked up.
            if (supplierrow.IsFilteringOFFTextNull() || supplierrow.FilteringOFFText == "") {
                supplierrow.FilteringOFFText = "All areas";
            }

            getLocalizedText(supplierrow.FilteringOFFText);
        }

        private void translateGroupSelectionItems() {
            // With no supplier row there is nothing to translate, so the method stops.
            if (MainSupplierDataset.Supplier.Count == 0) {
                // the web page is corrupt so stop the function
                return;
            }
            SupplierDataset.SupplierRow supplier = MainSupplierDataset.Supplier[0];
            if (supplier.IsFilteringOFFTextNull() || supplier.FilteringOFFText == "") {
                supplier.FilteringOFFText = "All areas";
            }

            getLocalizedText(supplier.FilteringOFFText);
        }

        /// <summary>
        /// Fires for every frame that finishes loading, including subframes, so a page with iframes
        /// enqueues several GlobalObjectLanguage actions.
        /// </summary>
        private void wb_FrameLoadEnd(object sender, FrameLoadEndEventArgs e) {
            // used to inform the threadmessagehandler that a message has arrived, in this case after a webpage loads
            var info = new ActionInformation(FrameWindowInstanceGUID, ActionInformation.Actions.GlobalObjectLanguage, "", "", "");
            ThreadMessageHandler.MessageQueue.Enqueue(info);
        }
        
        private void wb_FrameLoadEnd2(object sender, FrameLoadEndEventArgs e) {
        }

        private double getScreenDPI() {
			return 0;
        }

        /// <summary>
        /// Order: a preselected localization if the supplier lists it as released. Next, the
        /// localization set on the first library row of the main supplier, if that one is released,
        /// or else the default. If that row has an empty localization, or no row matches, the
        /// default is used.
        /// </summary>
        private string getSelectedLocalization() {
			SupplierWindow swindow = GetSupplierWindow(MainSupplierGUID);

			if (!String.IsNullOrEmpty(this.PreselectedLocalization)) {
				foreach (var availablelocalizations in swindow._supplierdataset.Localizations) {
                    if ((availablelocalizations.Name == this.PreselectedLocalization) && (!availablelocalizations.IsIsReleasedNull()) && availablelocalizations.IsReleased) {
						return PreselectedLocalization;
					}
				}
			}

            foreach (LibrarySettings.LibrariesRow libRow in _librarysettingsdataset.Libraries) {
                if (libRow.SupplierGUID == MainSupplierGUID) {
                    if (!libRow.IsLocalizationNull() && libRow.Localization != "") {
                        bool isLibLocalizationValid = false;
                        foreach (SupplierDataset.LocalizationsRow localization in swindow._supplierdataset.Localizations) {
                            if (localization.Name == libRow.Localization) {
                                if (localization.IsIsReleasedNull() == false) {
                                    if (localization.IsReleased) {
                                        isLibLocalizationValid = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (isLibLocalizationValid) {
                            return libRow.Localization;
                        } else {
                            return getDefaultLocalization();
                        }

                    }
                    // Stops at the first library row for the main supplier, even if that row has
                    // no localization.
                    break;
                }
            }

            return getDefaultLocalization();
		}

        /// <summary>
        /// Returns the first row marked native, or "" when none is.
        /// </summary>
        private string getNativeLocalization() {
            foreach (SupplierDataset.LocalizationsRow locrow in MainSupplierDataset.Localizations) {
                if (locrow.IsNative) {
                    return locrow.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the first row with DefaultLanguage set, or else falls back to the native
        /// localization, which may be "".
        /// </summary>
        private string getDefaultLocalization() {
            foreach (SupplierDataset.LocalizationsRow locrow in MainSupplierDataset.Localizations) {
                if (!locrow.IsDefaultLanguageNull() && locrow.DefaultLanguage) {
                    return locrow.Name;
                }
            }
            return getNativeLocalization();
        }

        
    }
}
