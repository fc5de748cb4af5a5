using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using CefSharp;
using CefSharp.Handler;
using log4net;
using ElreRia;
using ProdLib_Common.ConstsAndEnums;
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

        private void dz(Alternative a)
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
