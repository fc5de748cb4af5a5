using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Windows;
using CefSharp;
using CefSharp.Handler;
using log4net;
using ElreRia;
using ProdLib_Common;
using static ProdLib_Common.ConstsAndEnums;
using win = System.Windows.Controls;
using wpf = System.Windows;


namespace SolriTia.ClientUI
{


    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static bool ProcessStartedFromNetCore = false;
        public static string MainSupplierGUID = "";
        public static MainWindow lastInstance = null;
        public static bool windowRunning = false;
        public static bool IsUpdatingFamily = false;
        public static string _selectedlocalization = "";
        public static Dictionary<string, Dictionary<string, string>> _languagedictionary = null;
        public static bool IsDDESoftwareAvailable = false;
        public static bool UseCentralizedDataStorage = false;
        public static string cacheFolder = "";
        private static List<SupplierWindow> _suppliersWindows = new List<SupplierWindow>();
        private static MainWindow _mainWindow = null;

        #region Additional Factor In Standard Sorting

        private void pushUnsupportedAlternativeBack(Alternative a)
        {
            if (!a.IsAlternativeSupportedBy(this.CadSoftware, this.SoftwareVersion))
            {
                // This pushes an alternative the current CAD version does not support behind all
                // supported ones, as long as indexes stay below 100000. For example, index 3
                // becomes 100003 and sorts after a supported index 250.
                a.Index += 100000;
            }
        }

        #endregion

        #region Supplier windows and calls from the CAD program

        /// <summary>
        /// The supplier window open for this supplier, or null.
        /// </summary>
        public static SupplierWindow GetSupplierWindow(string supplierGUID)
        {
            return _suppliersWindows.Find(x => x.SupplierGUID == supplierGUID);
        }

        /// <summary>
        /// Opens a supplier's library in this window: its supplier dataset and the SolriTia dataset,
        /// read from the custom library when the supplier is one.
        /// </summary>
        public static SupplierWindow GetOrCreateSupplierWindow(string supplierGUID)
        {
            SupplierWindow sw = GetSupplierWindow(supplierGUID);
            if (sw != null) return sw;

            sw = new SupplierWindow(supplierGUID);
            sw._isCustomLibrary = checkMyLibraryPath(supplierGUID, false) != "";
            sw._supplierdataset.SafeReadXml(sw._isCustomLibrary ? Helpers.GetCustomSupplierDatasetPath(supplierGUID) : Helpers.GetSupplierDatasetPath(supplierGUID), ReadXmlExtension.Mode.UseCache);
            sw._prodlibdataset.SafeReadXml(sw._isCustomLibrary ? Helpers.GetCustomSolriTiaDatasetPath() : Helpers.GetSolriTiaDatasetPath(), ReadXmlExtension.Mode.UseCache);
            var supplierrow = sw._supplierdataset.Supplier.FindByGUID(supplierGUID);
            if (supplierrow != null && !supplierrow.IsNameNull()) sw._supplierName = supplierrow.Name;
            _suppliersWindows.Add(sw);
            return sw;
        }

        public static List<SupplierWindow> GetAllSuppliersWindows()
        {
            return new List<SupplierWindow>(_suppliersWindows);
        }

        public static MainWindow GetMainWindow()
        {
            return _mainWindow;
        }

        public static SupplierWindow MainSupplierWindow
        {
            get { return GetSupplierWindow(MainSupplierGUID); }
        }

        public static SupplierDataset MainSupplierDataset
        {
            get { return MainSupplierWindow?._supplierdataset; }
        }

        public IntPtr WindowHandle
        {
            get { return new System.Windows.Interop.WindowInteropHelper(this).Handle; }
        }

        /// <summary>
        /// The CAD program's structural type for the item being updated.
        /// </summary>
        public StructuralTypes RevitStructuralType
        {
            get { return StructuralType; }
            set { StructuralType = value; }
        }

        /// <summary>
        /// Queues an action from the CAD program; the action timer handles it.
        /// </summary>
        public static void EnqueueAction(ActionInformation actionInformation)
        {
            ThreadMessageHandler.MessageQueue.Enqueue(actionInformation);
        }

        /// <summary>
        /// Closes the window opened last, if it still runs. Always true.
        /// </summary>
        public static bool CloseLastInstance()
        {
            if (lastInstance != null && windowRunning)
            {
                windowRunning = false;
                lastInstance.Quit = true;
                lastInstance.Close();
            }
            return true;
        }

        /// <summary>
        /// Whether the BuildUp library takes over this item: localDefaultBuildUp when its own UI
        /// shows the item, hackHappened when the item's page gets the BuildUp script. Both are false
        /// for the BuildUp supplier itself, for suppliers not enabled for BuildUp and while the
        /// BuildUp library is not open.
        /// </summary>
        private void buildUpInPage(string supplierGUID, string itemGUID, out bool localDefaultBuildUp, out bool hackHappened)
        {
            localDefaultBuildUp = false;
            hackHappened = false;
            if (supplierGUID == SystemExtension.BuildUpSupplierGUID || !Helpers.IsBuildUpEnabledSupplier(supplierGUID)
                || GetSupplierWindow(SystemExtension.BuildUpSupplierGUID) == null)
            {
                return;
            }
            ISystemExtension buildup = SystemExtension.Get(SystemExtension.BuildUpSupplierGUID);
            if (buildup == null) return;
            ISystemExtension.RepresentorInfo repinfo = new ISystemExtension.RepresentorInfo();
            if (buildup.SetSupplierContext(supplierGUID).GetRepresentorGuid(itemGUID, repinfo) != null)
            {
                hackHappened = true;
                localDefaultBuildUp = repinfo._showBuildUpUI;
            }
        }

        /// <summary>
        /// Runs UpdateChecker.exe from this folder and waits for it (at most waitMilliseconds, 0
        /// for no limit): "libraries" updates the installed libraries, "software" fetches the
        /// latest version information, after which the latest setup is downloaded and installed.
        /// </summary>
        private void StartUpdaterAndDoUpdateAction(bool updateLibraries, bool downloadSoftware, int waitMilliseconds)
        {
            string updaterexe = FileHelpers.PathCombine(AssemblyDirectory, "UpdateChecker.exe");
            if (!File.Exists(updaterexe))
            {
                CommonHelpers.WriteLogLine("Updater not found: " + updaterexe);
                return;
            }
            if (updateLibraries) runUpdater(updaterexe, "libraries", waitMilliseconds);
            if (downloadSoftware)
            {
                runUpdater(updaterexe, "software", waitMilliseconds);
                Dispatcher.Invoke(() =>
                {
                    UpdateManager um = new UpdateManager();
                    um.DownloadAndInstallLatestSetup();
                });
            }
        }

        private static void runUpdater(string updaterexe, string command, int waitMilliseconds)
        {
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(updaterexe, command))
            {
                if (waitMilliseconds > 0) process.WaitForExit(waitMilliseconds);
                else process.WaitForExit();
            }
        }

        /// <summary>
        /// The DXF text of the alternative's item or category, filled with the current property
        /// values. The alternative's own text when neither has one.
        /// </summary>
        public string ChangeTextInDxf(Alternative alternative)
        {
            SupplierWindow sw = GetSupplierWindow(alternative.SupplierGUID);
            if (sw == null) return alternative.TextInDXF;
            string parentGUID = alternative.ItemGUID;
            var attachmentrow = string.IsNullOrEmpty(alternative.AttachmentGUID) ? null : sw._supplierdataset.Attachments.FindByGUID(alternative.AttachmentGUID);
            if (attachmentrow != null) parentGUID = attachmentrow.ParentGUID;
            var item = sw._supplierdataset.Items.FindByGUID(parentGUID);
            var cat = item == null ? sw._supplierdataset.Categories.FindByGUID(parentGUID) : null;
            string textindxf = null;
            if (item != null && !item.IsTextInDXFNull()) textindxf = item.TextInDXF;
            else if (cat != null && !cat.IsTextInDXFNull()) textindxf = cat.TextInDXF;
            if (string.IsNullOrEmpty(textindxf)) return alternative.TextInDXF;
            foreach (var pv in GetModifiedPropertyValues(alternative.ItemGUID, alternative.SupplierGUID).Values)
            {
                textindxf = textindxf.Replace("<%" + pv.PropertyName + "%>", getLocalizedText(pv.FinalValue));
            }
            return textindxf;
        }

        /// <summary>
        /// The first icon found in the web UI's icons folder: "icon_(type)_(subtype).png" for each
        /// subtype, then "icon_(type).png", for each type in turn; "icon_file.png" when none is.
        /// </summary>
        private string getIcon(List<string> subtypes, params string[] types)
        {
            string iconfolder = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "webUI\\resources\\icons");
            foreach (string type in types)
            {
                foreach (string subtype in subtypes ?? new List<string>())
                {
                    string subtypeicon = FileHelpers.PathCombine(iconfolder, "icon_" + type + "_" + subtype + ".png");
                    if (File.Exists(subtypeicon)) return subtypeicon;
                }
                string typeicon = FileHelpers.PathCombine(iconfolder, "icon_" + type + ".png");
                if (File.Exists(typeicon)) return typeicon;
            }
            return FileHelpers.PathCombine(iconfolder, "icon_file.png");
        }

        /// <summary>
        /// Writes what the element shows, scaled by zoom, to a PNG file. False when it cannot.
        /// </summary>
        private bool SnapShotPNG(wpf.UIElement source, Uri destination, double zoom)
        {
            try
            {
                double width = source.RenderSize.Width;
                double height = source.RenderSize.Height;
                if (width <= 0 || height <= 0) return false;
                var renderTarget = new System.Windows.Media.Imaging.RenderTargetBitmap((int)Math.Ceiling(width * zoom), (int)Math.Ceiling(height * zoom), 96 * zoom, 96 * zoom, System.Windows.Media.PixelFormats.Pbgra32);
                renderTarget.Render(source);
                var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(renderTarget));
                using (FileStream stream = new FileStream(destination.LocalPath, FileMode.Create))
                {
                    encoder.Save(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The file a tile of the alternatives panel stands for: a DMD tile holds its path, the
        /// others a file GUID of their supplier.
        /// </summary>
        private string getAlternativeItemFilePath(AlternativeItem item)
        {
            return item.isDMD ? item.CADFileGUID : Helpers.GetFullFilePathOnDisk(item.SupplierDataset, item.CADFileGUID);
        }

        /// <summary>
        /// A CAD tile was clicked: it becomes the selected one and its file is inserted into the CAD
        /// program (a DWG or DXF through a copy in the temp folder, a shape script drawn to a DXF,
        /// any other file as it is).
        /// </summary>
        private void alternativeitem_OnAlternativeClicked(object sender, EventArgs e)
        {
            AlternativeItem item = sender as AlternativeItem;
            SupplierWindow sw = item == null ? null : GetSupplierWindow(item.SupplierGUID);
            if (sw == null) return;
            foreach (AlternativeItem other in StackPanel_Alternatives.Children.OfType<AlternativeItem>())
            {
                other.IsSelected = other == item;
            }
            string filepath = getAlternativeItemFilePath(item);
            if (!item.isDMD) Helpers.checkAndDownload(item.SupplierGUID, item.CADFileGUID, filepath);
            string extension = Path.GetExtension(filepath).ToLowerInvariant();
            Alternative alternative = new Alternative();
            alternative.SupplierGUID = item.SupplierGUID;
            alternative.ItemGUID = sw.SelectedItemGUID;
            alternative.FilePath = filepath;
            alternative.Filetype = extension.TrimStart('.');
            alternative.Text = item.Text;
            alternative.TextInDXF = item.TextInDXF;
            alternative.TextPositionInDXF = item.TextPositionInDXF;
            alternative.AlternativeFunctionality = Alternative.AlternativeFunctionalities.Insert;
            if (item.AlternativeType == AlternativeItem.AlternativeTypes.ShapeFile) alternative.AlternativeType = Alternative.AlternativeTypes.ShapeFile;
            else if (extension == ".dwg" || extension == ".dxf") alternative.AlternativeType = Alternative.AlternativeTypes.DWG;
            else alternative.AlternativeType = Alternative.AlternativeTypes.LocalFile;
            insertAlternative(alternative);
        }

        /// <summary>
        /// A tile of the other files was clicked: its file is opened in its default program.
        /// </summary>
        private void genericalternativeitem_OnAlternativeClicked(object sender, EventArgs e)
        {
            AlternativeItem item = sender as AlternativeItem;
            SupplierWindow sw = item == null ? null : GetSupplierWindow(item.SupplierGUID);
            if (sw == null) return;
            string filepath = getAlternativeItemFilePath(item);
            if (!item.isDMD) Helpers.checkAndDownload(item.SupplierGUID, item.CADFileGUID, filepath);
            openAttachment(filepath, sw.SelectedItemGUID);
        }

        /// <summary>
        /// The script of the generated page that sends an edited value of an input field to the
        /// window: a field of the item table sends it for its row's item, any other field for the
        /// selected item. Fields with their own onchange send their value themselves.
        /// </summary>
        private string getValueChangedScript(bool renderIntoItemTable)
        {
            string send = renderIntoItemTable
                ? "      dotNetInterface.setItemPropertyValue($('tr.prodlib_selectitemtable_itemrow').index($(this).closest('tr.prodlib_selectitemtable_itemrow')), propertyname, value);\n"
                : "      dotNetInterface.setPropertyValue(propertyname, value);\n";
            return "$(document).on('change', '.prodlib_inputfield', function () {\n" +
                "   if (this.hasAttribute('onchange')) return;\n" +
                "   var propertyname = $(this).data('propertyname');\n" +
                "   var value = this.type == 'checkbox' ? (this.checked ? '1' : '0') : String($(this).val());\n" +
                send +
                "});\n";
        }

        /// <summary>
        /// The script of the generated page for value lists that filter the attachments: the value
        /// is sent, then the alternatives are shown again with the field's file name pattern,
        /// "&lt;%value%&gt;" replaced by the value.
        /// </summary>
        private string getValueChangedFilterScript()
        {
            return "$(document).on('change', '.prodlib_inputfilterfield', function () {\n" +
                "   var propertyname = $(this).data('propertyname');\n" +
                "   var value = String($(this).val());\n" +
                "   dotNetInterface.setPropertyValue(propertyname, value);\n" +
                "   var pattern = $(this).data('filenamepattern');\n" +
                "   if (pattern) dotNetInterface.reopen(String(pattern).split('<%value%>').join(value));\n" +
                "});\n";
        }

        /// <summary>
        /// A select of a multi-property drop-down. Its original value lists the options as
        /// "names;label|names;label"; an option's value is its comma list of names, and the one
        /// chosen (the first option when nothing is chosen) is selected.
        /// </summary>
        private string getMultiPropertySelectWithValueList(PropertyValueInfo pinfo, string parameterName, string inputfieldclass, bool withImages, string htmlfilepath)
        {
            string chosen = pinfo.FinalValue ?? "";
            if (chosen.Contains(";")) chosen = chosen.Split('|')[0].Split(';')[0];
            string name = HttpUtility.HtmlEncode(parameterName);
            string selecthtml = "<select id='prodlib-propertyinput-" + name + "' class='inputfield " + inputfieldclass + "' data-propertyname='" + name + "'>";
            foreach (string option in (pinfo.OriginalValue ?? "").Split('|'))
            {
                string[] parts = option.Split(';');
                if (parts.Length < 2) continue;
                string selected = parts[0] == chosen ? " selected" : "";
                selecthtml += "<option value='" + HttpUtility.HtmlEncode(parts[0]) + "'" + selected + ">" + HttpUtility.HtmlEncode(getLocalizedText(parts[1])) + "</option>";
            }
            return selecthtml + "</select>";
        }

        /// <summary>
        /// A select of the property's value list, in the list's order, with the property's value
        /// selected. A value "ABC|Readable text" gives the option value "ABC" and the text "Readable
        /// text". With useChanges the select calls its generated change function (depending
        /// drop-downs); withImages gives the options their images and descriptions.
        /// </summary>
        private string getSelectWithValueList(string supplierGUID, PropertyValueInfo pinfo, string propertyname, string inputfieldclass, bool withImages, string htmlfilepath, bool useChanges)
        {
            SupplierDataset supplierDataset = GetSupplierWindow(supplierGUID)._supplierdataset;
            string parametername = Helpers.ModifyParameterName(propertyname);
            string name = HttpUtility.HtmlEncode(parametername);
            string pattern = pinfo.PropertyValueRow.AttachmentFilenamePattern;
            string patternattribute = string.IsNullOrEmpty(pattern) ? "" : " data-filenamepattern='" + HttpUtility.HtmlEncode(pattern) + "'";
            string onchange = useChanges ? " onchange='prodlib_valuelistdropdown_" + name + "_change();'" : "";
            string selecthtml = "<div id='prodlib-valuelistdropdown-" + name + "_div'>";
            selecthtml += "<select id='prodlib-valuelistdropdown-" + name + "' class='inputfield " + inputfieldclass + "' data-propertyname='" + name + "'" + patternattribute + onchange + ">";
            List<SupplierDataset.ValueListValuesRow> values = supplierDataset.ValueListValues.Cast<SupplierDataset.ValueListValuesRow>().Where(valuesrow => valuesrow.ValueListGUID == pinfo.ValueListGUID).ToList();
            values.Sort(new ValueListValuesRowComparer());
            foreach (SupplierDataset.ValueListValuesRow row in values)
            {
                if (row.IsValueNull()) continue;
                string[] valueparts = row.Value.Split('|');
                string visibletext = valueparts.Length > 1 ? valueparts[1] : valueparts[0];
                string attributes = valueparts[0] == pinfo.FinalValue || row.Value == pinfo.FinalValue ? " selected" : "";
                if (!row.IsSubValueListGUIDNull() && row.SubValueListGUID != "" && row.SubValueListGUID != "<none>")
                {
                    attributes += " data-subvaluelistguid='list_" + HttpUtility.HtmlEncode(row.SubValueListGUID) + "'";
                }
                if (withImages && !row.IsImageFileGUIDNull() && row.ImageFileGUID != "")
                {
                    attributes += " data-image='" + HttpUtility.HtmlEncode(Helpers.GetFullFilePathOnDisk(supplierDataset, row.ImageFileGUID).Replace("\\", "/")) + "'";
                    if (!row.IsDataNull()) attributes += " data-description='" + HttpUtility.HtmlEncode(row.Data) + "'";
                }
                selecthtml += "<option value='" + HttpUtility.HtmlEncode(valueparts[0]) + "'" + attributes + ">" + HttpUtility.HtmlEncode(getLocalizedText(visibletext)) + "</option>";
            }
            return selecthtml + "</select></div>";
        }

        #endregion

        public string writeArchicadXml(Alternative alternative, Dictionary<string, PropertyValueInfo> propvalues, SupplierDataset supplierdataset)
        {
            // A file that is already XML is returned as it is. Anything else is converted by the
            // BuildUp system extension.
            if (Path.GetExtension(alternative.FilePath) == ".xml")
            {
                return alternative.FilePath;
            }
            return ((ISystemExtension)SystemExtension.Get(SystemExtension.BuildUpSupplierGUID)).WriteArchicadXml(alternative.FilePath, alternative);
        }

        private class ClientDataProvider : IClientDataProvider
        {
            private MainWindow _mainWindow;
            private SupplierDataset _supplierDataset;

            /// <summary>
            /// The client data provider constructor. The data provider is attached to a main window and to the one
            /// particular supplier dataset that is being edited in the window.
            /// </summary>
            public ClientDataProvider(MainWindow mainWindow, SupplierDataset supplierDataset)
            {
                _mainWindow = mainWindow;
                _supplierDataset = supplierDataset;
            }

            public List<string> GetVisibleAttachments(ClientContext ctx)
            {
                var ret = new List<string>();
                // One entry is added per alternative on the page, so shared attachments show up
                // more than once.
                _mainWindow._objectForScripting.alternatives.ForEach(x => ret.Add(x.AttachmentGUID));
                return ret;
            }

            public List<List<PropertyValueInfo>> GetPropertyValuesWithInfo(ClientContext ctx)
            {
                return MainWindow.GetSupplierWindow(ctx._supplierGuid)._propertyValuesWithInfos;
            }

            public string GetAttachmentPath(ClientContext ctx, string attachmentGuid)
            {
                // Alternatives shown in the window are checked first. Only when none matches is
                // the attachment looked up in this provider's own dataset.
                Alternative att = _mainWindow._objectForScripting.alternatives.FirstOrDefault(x => x.AttachmentGUID == attachmentGuid);
                if (att != null)
                {
                    // The path is resolved against the dataset of the supplier window named in the
                    // context, not against this provider's dataset.
                    var supdataset = MainWindow.GetSupplierWindow(ctx._supplierGuid)._supplierdataset;
                    return _mainWindow.getFilePathFromAlternative(supdataset, att, true);
                }

                SupplierDataset.AttachmentsRow row = this._supplierDataset.Attachments.FirstOrDefault(x => x.GUID == attachmentGuid);
                // An attachment row without a file gives an empty string, the same as an unknown
                // GUID.
                if (row != null && !row.IsFileGUIDNull())
                {
                    return Helpers.GetFullFilePathOnDisk(_supplierDataset, row.FileGUID);
                }

                return "";
            }

            public string GetLocalizedText(ClientContext ctx, string text)
            {
                return MainWindow.getLocalizedText(text);
            }

            public Dictionary<string, string> GetLocalizedTranslations(ClientContext ctx)
            {
                return MainWindow.getLocalizedTranslations();
            }
        }

        #region Archicad add-on interface

        private class ValueListValuesRowEqualityComparer : IEqualityComparer<SupplierDataset.ValueListValuesRow>
        {
            public bool Equals(SupplierDataset.ValueListValuesRow x, SupplierDataset.ValueListValuesRow y)
            {
                return x.Value == y.Value;
            }

            public int GetHashCode(SupplierDataset.ValueListValuesRow obj)
            {
                // Every row gets the same hash, so hashed collections decide equality by Equals
                // alone, that is by Value only.
                return 0;
            }
        }

        private class AlternativeInfo
        {
            public StructuralTypes StructuralType = StructuralTypes.None;

            public List<SupplierDataset.AttachmentsRow> ParameterAttachments;

            public AlternativeInfo(StructuralTypes structuraltype, List<SupplierDataset.AttachmentsRow> parameterattachments)
            {
                this.StructuralType = structuraltype;
                this.ParameterAttachments = parameterattachments;
            }
        }

        private class ValueListValuesRowComparer : IComparer<SupplierDataset.ValueListValuesRow>
        {
            public int Compare(SupplierDataset.ValueListValuesRow x, SupplierDataset.ValueListValuesRow y)
            {
                // A null Index is written back into the row as 0, so sorting changes the dataset
                // rows. Rows without an index sort as index 0.
                if (x.IsIndexNull())
                {
                    x.Index = 0;
                }
                if (y.IsIndexNull())
                {
                    y.Index = 0;
                }
                return x.Index.CompareTo(y.Index);
            }
        }

        private class AttachmentRowSoftwareVersionComparer : IComparer<SupplierDataset.AttachmentsRow>
        {
            public int Compare(SupplierDataset.AttachmentsRow x, SupplierDataset.AttachmentsRow y)
            {
                // A null SoftwareVersion is stored as 0 in the row itself. Such rows end up after
                // every row with a positive version.
                if (y.IsSoftwareVersionNull())
                {
                    y.SoftwareVersion = decimal.Zero;
                }
                if (x.IsSoftwareVersionNull())
                {
                    x.SoftwareVersion = decimal.Zero;
                }
                // y is compared with x, so the order is descending and the newest software version
                // comes first.
                return y.SoftwareVersion.CompareTo(x.SoftwareVersion);
            }
        }
        private class AttachmentRowIndexComparer : IComparer<SupplierDataset.AttachmentsRow>
        {
            public int Compare(SupplierDataset.AttachmentsRow x, SupplierDataset.AttachmentsRow y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }

        #endregion
    }

    internal sealed class DocumentsReloadRequestHandler : RequestHandler
    {
        private readonly Action<string> reload;

        /// <summary>
        /// Volatile because the flag is set from the UI side and read on CEF's navigation thread.
        /// </summary>
        private volatile bool mainDocumentLoaded;

        internal void MainDocumentLoaded() => mainDocumentLoaded = true;

        internal DocumentsReloadRequestHandler(Action<string> reload) => this.reload = reload;

        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, bool userGesture, bool isRedirect)
        {
            // Navigation in subframes is never intercepted; only the main frame is reloaded this
            // way.
            if (!frame.IsMain)
                return false;

            // Only the core transition bits are compared, so a reload still counts as one when
            // qualifier flags are added to the transition type.
            var isReload = (request.TransitionType & TransitionType.CoreTransitionMask) == TransitionType.Reload;
            // Navigation to the URL the main frame already shows is only treated as a reload once
            // MainDocumentLoaded has been called, so the first load of the page is not caught
            // here.
            var isRedirectToMainAddress =
                mainDocumentLoaded && string.Equals(request.Url, frame.Url, StringComparison.OrdinalIgnoreCase);

            if (!isReload && !isRedirectToMainAddress)
                return false;

            // Returning true cancels the browser's own navigation, so the page is reloaded only
            // through the reload callback.
            reload(request.Url);
            return true;
        }
    }

    internal sealed class DocumentsReloadKeyboardHandler : KeyboardHandler
    {
        private readonly Action reload;

        internal DocumentsReloadKeyboardHandler(Action reload) => this.reload = reload;

        protected override bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type,
            int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Only the raw key-down event is handled, so one key press triggers a single reload.
            if (type != KeyType.RawKeyDown)
                return false;

            // 0x52 is the R key and 0x74 is F5. Handled keys return true so the browser does not
            // reload on its own as well.
            var isCtrlR = windowsKeyCode == 0x52 && modifiers.HasFlag(CefEventFlags.ControlDown);
            var isF5 = windowsKeyCode == 0x74;
            if (!isF5 && !isCtrlR)
                return false;

            reload();
            return true;
        }
    }
}
