/*
 * Supplier commands in this Revit add-in share this base class to open the product library window.
 * ExecuteImpl reads the ProdLibData XML stored on the first selected family instance, if there is
 * one. It gathers that instance's parameter values and the document's levels, loads the main
 * dataset and the dataset for the supplier named by the static _currentSupplierGUID, and shows an
 * IPCWrapper_MainWindow. The window's insert, CAD-extension and restart requests are queued on
 * ApplicationClass.ProcessActions rather than handled on the spot. OnCADEXtensionRequested runs
 * launchCADExtension and posts the returned string back to the window, and Revit lengths are
 * converted from feet to millimetres with the factor 304.8.
 */
using Autodesk.Revit.UI;
using SolriTia.IPCCommon;
using ProdLib_Common;
using static ProdLib_Common.ConstsAndEnums;
using ElreRia;
using BriteRia;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using Autodesk.Revit.DB;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using ProdLib_Common.ClientSettings;


namespace BriteRia
{
    /// <summary>
    /// ExecuteImpl uses _currentSupplierGUID to pick a dataset. An empty value means the main
    /// ProdLib library, a value starting with "Supplier_" names an installed supplier dataset file,
    /// and any other value is looked up in the Suppliers table.
    /// </summary>
    public abstract class AbstractCommandClassForSupplier: AbstractCommandClass {

        /// <summary>
        /// Static, so one value is shared by every command instance. ExecuteImpl clears it on
        /// success and on some failure paths, so it has to be set again before each run that needs
        /// a supplier.
        /// </summary>
        public static string _currentSupplierGUID = "";
        public IPCWrapper_MainWindow window;

        public SolriTiaDataset _prodlibdataset;
        public SupplierDataset _supplierDataset;
        /// <summary>
        /// Stays null unless a custom dataset file was found; the supplier lookup substitutes an
        /// empty dataset in that case.
        /// </summary>
        SolriTiaDataset _customProdlibdataset;

        /// <summary>
        /// The order matters here. The previous window is closed first, the selection is read, the
        /// window is built, the datasets are loaded, and the window is shown last, after all its
        /// properties are set.
        /// </summary>
        public Autodesk.Revit.UI.Result ExecuteImpl(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements) {

            // If the previous window cannot be closed, the command fails before any state is
            // touched except the supplier GUID.
            if (!IPCWrapper_MainWindow.CloseLastInstance())
            {
                _currentSupplierGUID = "";
                return Autodesk.Revit.UI.Result.Failed;
            }

            // Stored before anything else so that OnInsertRequested can later check the concrete
            // type of the running command.
            _currentCommandClassInstance = this;

            SetCommandEntryPoint(commandData);

            FamilyInstanceData fid = new FamilyInstanceData();

            // Only the first selected element is considered. If it is not a FamilyInstance,
            // selectedFamilyId stays 0 and the window opens in insert mode instead of update mode.
            ICollection<ElementId>? ids = UIApp.ActiveUIDocument.Selection.GetElementIds();
            Autodesk.Revit.DB.Element? element = null;
            long selectedFamilyId = 0;
            if (ids.Count > 0) {
                Autodesk.Revit.DB.Element basetype = UIDoc.Document.GetElement(ids.First());
                if (basetype is Autodesk.Revit.DB.FamilyInstance) {
                    element = (Autodesk.Revit.DB.FamilyInstance)basetype;
                    selectedFamilyId = element.Id.Value;

                    string fampropval = "";
                    // The first parameter whose definition name is "ProdLibData" supplies the XML;
                    // other parameters are ignored here.
                    foreach (Autodesk.Revit.DB.Parameter param in element.Parameters) {
                        if (param.Definition.Name == "ProdLibData") {
                            fampropval = param.AsString();
                            break;
                        }
                    }
                    // An empty or missing value leaves fid with no rows, which later means no item
                    // GUID, no level openings and the default tab.
                    if (fampropval != "") {
                        try {
                            StringReader strReader = new StringReader(fampropval);
                            fid.ReadXml(strReader);
                        }
                        catch (Exception xmlError) {
                            // A parse error is reported and logged, but the command carries on
                            // with whatever fid holds instead of failing.
                            MessageBox.Show("Could not retrieve the existing parameter values", "Error parsing xml", MessageBoxButton.OK, MessageBoxImage.Error);
                            CommonHelpers.WriteLogLine(xmlError.Message, true);
                        }
                    }
                }
            }

            PropertyValues selectedPropertyValues = null;
            string selectedHtmlFile = "";

            window = new IPCWrapper_MainWindow();
            // A non-zero id means an existing instance is being edited, so its current values are
            // collected for the window.
            if (selectedFamilyId != 0) {
                IPCWrapper_MainWindow.IsUpdatingFamily = true;
                if (selectedPropertyValues == null) {
                    selectedPropertyValues = new PropertyValues();
                }
                getPropertyValues(selectedPropertyValues, selectedFamilyId, fid);
            }
            else {
                IPCWrapper_MainWindow.IsUpdatingFamily = false;
            }

            if (window.Cancelled)
                return Autodesk.Revit.UI.Result.Cancelled;

            // Levels carry front and rear door flags taken from fid, so fid must be filled in
            // before this call.
            CADData cadlevelData = new CADData();
            cadlevelData.Levels = GetLevels(UIDoc.Document, fid);
            window.CadData = cadlevelData;

            // SpecialFeatures is only the fallback. The tab stored in EditIn wins when
            // Enum.TryParse accepts it as a UITab name or number.
            UITab initialTab = UITab.SpecialFeatures;

            if (fid.Singles.Count > 0)
            {
                string s = fid.Singles[0].EditIn;
                if(Enum.TryParse<UITab>(s, out initialTab))
                {
                    window.OverrideOpenInUITab = initialTab;
                }
            }

            // These handlers only enqueue actions, so the real work runs wherever
            // ApplicationClass.ProcessActions is drained.
            window.OnInsertRequested += queue_window_OnInsertRequested;
            window.OnCADEXtensionRequested += queue_window_OnCADEXtensionRequested;
            window.OnRestartUI += window_OnRestartUI;
            window.CadSoftware = CADSoftware.Revit;
            // The invariant culture makes a dot the decimal separator in CADVersion, whatever the
            // user's locale.
            window.SoftwareVersion = Convert.ToDecimal(ApplicationClass.CADVersion, CultureInfo.InvariantCulture);


            // The main dataset is required; without it the command fails.
            string prodlibdatasetxmlPath = ElreRia.Helpers.GetSolriTiaDatasetPath();
            if (!File.Exists(prodlibdatasetxmlPath)) {
                _currentSupplierGUID = "";
                MessageBox.Show("Could not find ProdLib database");
                return Autodesk.Revit.UI.Result.Failed;
            }

            // The custom dataset path is tried with false first, then with true. An empty string
            // marks that neither file exists, which skips loading the custom dataset.
            string customProdlibDatasetxmlPath = ElreRia.Helpers.GetCustomSolriTiaDatasetPath(false);
            if (!File.Exists(customProdlibDatasetxmlPath))
            {
                customProdlibDatasetxmlPath = ElreRia.Helpers.GetCustomSolriTiaDatasetPath(true);
                if (!File.Exists(customProdlibDatasetxmlPath))
                {
                    customProdlibDatasetxmlPath = "";
                }
            }

            // A missing client settings file leaves the centralized fallback off. When the file
            // exists, the first Singles row decides.
            bool useCustomForSuppliersDataset = false;
            string clientSettingsPath = ElreRia.Helpers.GetClientSettingsDatasetPath();
            ClientSettings _clientSettings = new ClientSettings();
            if(File.Exists(clientSettingsPath))
            {
                _clientSettings.SafeReadXml(clientSettingsPath, ReadXmlExtension.Mode.Open);
                useCustomForSuppliersDataset = _clientSettings.Singles[0].UseCentralizedDataPath;
            }

            if (!string.IsNullOrEmpty(customProdlibDatasetxmlPath))
            {
                _customProdlibdataset = new SolriTiaDataset();
                _customProdlibdataset.SafeReadXml(customProdlibDatasetxmlPath, ReadXmlExtension.Mode.Empty);
            }

            _prodlibdataset = new SolriTiaDataset();
            _prodlibdataset.SafeReadXml(prodlibdatasetxmlPath, ReadXmlExtension.Mode.Empty);

            if(String.IsNullOrEmpty(_currentSupplierGUID))
            {
                IPCWrapper_MainWindow.MainSupplierGUID = "ProdLib";
            }
            else if(!_currentSupplierGUID.StartsWith("Supplier_"))
            {
                // Matches rows whose GUID equals the current supplier GUID exactly. With no custom
                // dataset loaded, the result is empty.
                IEnumerable<SolriTiaDataset.SuppliersRow> suppliersrows = (_customProdlibdataset ?? new SolriTiaDataset()).Suppliers.Cast<SolriTiaDataset.SuppliersRow>()
                    .Where(row => row.GUID == _currentSupplierGUID);

                // When nothing matches, the dataset at GetCustomSolriTiaDatasetPath(true) is
                // searched only if centralized data is enabled; otherwise the command fails at
                // once.
                if(suppliersrows.Count() == 0)
                {
                    if (useCustomForSuppliersDataset == true)
                    {
                        SolriTiaDataset prodlibdataset = new SolriTiaDataset();
                        prodlibdataset.SafeReadXml(Helpers.GetCustomSolriTiaDatasetPath(true), ReadXmlExtension.Mode.Open);

                        suppliersrows = prodlibdataset.Suppliers.Cast<SolriTiaDataset.SuppliersRow>()
                            .Where(row => row.GUID == _currentSupplierGUID);
                    }
                    else
                    {
                        MessageBox.Show("Could not find supplier index from ProdLib database");
                        return Autodesk.Revit.UI.Result.Failed;
                    }
                }

                // The command fails as well when the centralized dataset does not contain the GUID either.
                SolriTiaDataset.SuppliersRow suppliersrow = suppliersrows.FirstOrDefault();
                if (suppliersrow == null)
                {
                    MessageBox.Show("Could not find supplier index from ProdLib database");
                    return Autodesk.Revit.UI.Result.Failed;
                }

                // The GUID comes from the matched row, which equals _currentSupplierGUID because
                // the filter compared them for equality.
                IPCWrapper_MainWindow.MainSupplierGUID = suppliersrow.GUID;
                
                // The supplier dataset for a catalogued supplier is read from the custom supplier
                // location, not the installed one.
                string supplierxmlPath = ElreRia.Helpers.GetCustomSupplierDatasetPath(suppliersrow.GUID);

                _supplierDataset = new SupplierDataset();
                _supplierDataset.SafeReadXml(supplierxmlPath, ReadXmlExtension.Mode.Empty);
            }
            else
            {
                // GUIDs with the "Supplier_" prefix map straight to an installed dataset file,
                // which must exist.
                string supplierxmlPath = ElreRia.Helpers.GetSupplierDatasetPath(_currentSupplierGUID);
                if (!File.Exists(supplierxmlPath))
                {
                    MessageBox.Show($"Could not find supplier dataset path: {supplierxmlPath}. Please use ProdLib Manager to re-install the library.");
                    return Autodesk.Revit.UI.Result.Failed;
                }
                IPCWrapper_MainWindow.MainSupplierGUID = _currentSupplierGUID;

                _supplierDataset = new SupplierDataset();
                _supplierDataset.SafeReadXml(supplierxmlPath, ReadXmlExtension.Mode.Empty);
            }

            // This stays null in insert mode, and the filled dictionary is passed on in update
            // mode.
            window.UserEditedPropertyValues = selectedPropertyValues;
            window.PreviousHtmlFile = selectedHtmlFile;
         
            // A configuration saved for a UI restart is used once and then cleared, so later runs
            // do not reload it.
            if (ApplicationClass.AfterRestartUI != null)
            {
                window.UserConfigurationToLoad = ApplicationClass.AfterRestartUI.UserConfigurationToLoad;
                ApplicationClass.AfterRestartUI = null;
            }

            window.Show();

            // Cleared after showing, so a later run that does not set a GUID opens the main
            // ProdLib library.
            _currentSupplierGUID = "";

            return Autodesk.Revit.UI.Result.Succeeded;
        }


        /// <summary>
        /// Insert handling is delegated to InsertEditTools. If no insert is in progress afterwards,
        /// a web library command reopens its web view; any other command queues a SelectUiTab
        /// action.
        /// </summary>
        public override void OnInsertRequested(InsertRequestEventArgs e)
        {
            InsertEditTools.OnInsertRequested(e, this);

            if (_insertInProgress == null)
            {
                if (_currentCommandClassInstance is WebLibCommandClass)
                {
                    ((WebLibCommandClass)_currentCommandClassInstance).ShowWebLib();
                        return;
                }
                IPCWrapper_MainWindow.EnqueueAction(new ActionInformation(null, ActionInformation.Actions.SelectUiTab));
            }
        }

        /// <summary>
        /// Passes the elements Revit just added, together with the pending insert, to
        /// InsertEditTools.
        /// </summary>
        public override void AfterInsertRequested(List<ElementId> addedElements, InsertRequestEventArgs e) 
        {
            InsertEditTools.AfterInsertRequested(addedElements, _insertInProgress, this);
        }

        /// <summary>
        /// Static entry from the window, which only queues the request. The instance method
        /// OnCADEXtensionRequested carries it out when the action is processed.
        /// </summary>
        public static void queue_window_OnCADEXtensionRequested(object? sender, CADRequestEventArgs e)
        {
            ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null, ActionInformation.Actions.ProcessCADExtensionRequest, e));
        }

        public override void OnCADEXtensionRequested(object? sender, CADRequestEventArgs e)
        {

            // Whatever string launchCADExtension returns, including an error text, is sent back to
            // the window under the request's GUID.
            ElreRia.ExtensionCallData callData = e.Data;

            string returnValue = launchCADExtension(this.CommandData, callData);

            IPCWrapper_MainWindow.UpdateExtensionCallData(e.RequestGUID, true, returnValue);

        }

        /// <summary>
        /// Returns the extension's own string, "" when no suitable type or Execute method is found,
        /// or an error text when the certificate check fails or Execute throws. It never throws for
        /// those cases.
        /// </summary>
        public static string launchCADExtension(ExternalCommandData commandData, ElreRia.ExtensionCallData calldata)
        {
            string returnVal = "";

            try
            {
                // The certificate is checked against the supplier GUID before the assembly is
                // loaded. A failure becomes the return value.
                Helpers.VerifyFileCertificate(calldata.DllFilePath, calldata.SupplierGuid, true);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            // Only exported (public) types are scanned. The first one that implements
            // ICADExtension is used, in the order GetExportedTypes returns them.
            IEnumerable<Type> publicTypes = FileHelpers.LoadAssemblyOrUseLoaded(calldata.DllFilePath).GetExportedTypes();

            Type? result = null;

            foreach (Type publicType in publicTypes)
            {
                foreach (Type interfaceType in publicType.GetInterfaces())
                {
                    if (interfaceType == typeof(ProdLib_Common.ICADExtension))
                    {
                        result = publicType;
                        break;
                    }
                }

                if (result != null)
                { 
                    break;
                }
            }

            System.Reflection.MethodInfo? method = null;
            if (result != null)
            {
                // GetMethod finds a public method by name. If no Execute exists, method stays null
                // and "" is returned.
                method = result.GetMethod("Execute");
            }
            if (method != null)
            {
                // Execute receives the Revit command data and the request's parameters, in that
                // order.
                object[] parametersArray = new object[] { commandData, calldata.Parameters };

                //invoke(objectcreatedfromClass, [list of parameters])
                try
                {
                    // The extension type needs a public parameterless constructor; otherwise the
                    // exception is caught below.
                    object? o = Activator.CreateInstance(result!);
                    returnVal = (string)method.Invoke(o!, parametersArray)!;
                }
                catch (Exception ex)
                {
                    string messages = "";
                    // Walks the whole inner-exception chain. For example, a
                    // TargetInvocationException that wraps an InvalidOperationException yields
                    // both messages, each on its own line.
                    Exception? exe = ex;
                    do
                    {
                        messages += exe.Message + "\n";
                        exe = exe.InnerException;
                    }
                    while (exe != null);

                    return "Error in Execute()-method. File: " + calldata.DllFilePath + ", Message: " + '\n' + messages;
                }
                
            }
            return returnVal;
        }

        /// <summary>
        /// Values are keyed by the item GUID from fid. Instance parameters go in first, then type
        /// (symbol) parameters with the same name overwrite them, and non-null custom property
        /// values from the XML overwrite both.
        /// </summary>
        protected void getPropertyValues(Dictionary<string, Dictionary<string, string>> propertyvalues, long family2editid, FamilyInstanceData fid)
        {
            // With no Singles row there is no item GUID, so nothing is added.
            if (fid.Singles.Count == 0)
                return;

            string itemGuid = fid.Singles[0].ItemGUID;
            Dictionary<string, string> values = null;

            if (!propertyvalues.ContainsKey(itemGuid))
            {
                values = new Dictionary<string, string>();
                propertyvalues.Add(itemGuid, values);
            }

            // The instance is looked up again by its id, so the id must belong to a FamilyInstance
            // in the active document.
            Autodesk.Revit.DB.FamilyInstance dinstance = (Autodesk.Revit.DB.FamilyInstance)UIDoc.Document.GetElement(new ElementId(family2editid));

            foreach (Parameter param in dinstance.Parameters) {
                if (values.ContainsKey(param.Definition.Name)) {
                    values[param.Definition.Name] = getParameterValue(param);
                }
                else {
                    values.Add(param.Definition.Name, getParameterValue(param));
                }
            }

            foreach (Parameter param in dinstance.Symbol.Parameters) {
                if (values.ContainsKey(param.Definition.Name)) {
                    values[param.Definition.Name] = getParameterValue(param);
                }
                else {
                    values.Add(param.Definition.Name, getParameterValue(param));
                }
            }

            foreach(FamilyInstanceData.CustomPropertyValuesRow? row in fid.CustomPropertyValues) {
                if (row.IsValueNull())
                    continue;

                if (values.ContainsKey(row.PropertyName)) {
                    values[row.PropertyName] = row.Value;
                }
                else {
                    values.Add(row.PropertyName, row.Value);
                }
            }
        }

        /// <summary>
        /// Double values are taken as feet and returned in millimetres with the invariant culture,
        /// so 1.5 becomes "457.2". Integers and strings are returned as stored, and every other
        /// storage type uses Revit's display string.
        /// </summary>
        string getParameterValue(Parameter parameter) {
            if (parameter.StorageType == StorageType.Double) {
                double f = parameter.AsDouble();
                double value = f * 304.8;
                return value.ToString(CultureInfo.InvariantCulture);
            }
            else if (parameter.StorageType == StorageType.Integer) {
                return parameter.AsInteger().ToString();
            }
            else if (parameter.StorageType == StorageType.String) {
                return parameter.AsString();
            }
            else {
                return parameter.AsValueString();
            }
        }

        /// <summary>
        /// Returns every Level in the document in ascending elevation. The query is deferred and
        /// only runs when the result is enumerated.
        /// </summary>
        public static IOrderedEnumerable<Level> FindAndSortLevels(Document doc) {

            var levels = new FilteredElementCollector(doc)
                .WherePasses(new ElementClassFilter(typeof(Level)))
                .Cast<Level>()
                .OrderBy(e => e.Elevation);

            return levels;
        }

        /// <summary>
        /// Each level becomes a CADLevel with its elevation in millimetres, for example 10 ft
        /// becomes 3048. A LevelOpenings row's Index is the position in this sorted list, so index
        /// 0 is the lowest level.
        /// </summary>
        public static List<ElreRia.CADLevel> GetLevels(Autodesk.Revit.DB.Document doc, FamilyInstanceData fid) 
        {
            IOrderedEnumerable<Level> levels = FindAndSortLevels(doc);
            List<ElreRia.CADLevel> returnCADLevels = new List<ElreRia.CADLevel>();

            double feet2mm = 304.8;

            if (levels != null) 
            {
                foreach (Level f in levels)
                {
                    returnCADLevels.Add(new ElreRia.CADLevel(f.Name, f.Elevation * feet2mm));
                }
            }
            foreach (FamilyInstanceData.LevelOpeningsRow l in fid.LevelOpenings)
            {
                // A row for a level that has since been deleted has no level to go to.
                if (l.Index >= returnCADLevels.Count)
                    continue;
                returnCADLevels[l.Index].FrontDoor = l.Front;
                returnCADLevels[l.Index].RearDoor = l.Rear;
            }

            return returnCADLevels;
        }

        /// <summary>
        /// Takes the first family whose name contains the given text, collects the names of all
        /// placed instances of each of its types, and stops after that family.
        /// </summary>
        List<string> getFamilyInstances(Document doc, string familyname) { 

            List<string> returnlist = new List<string>();

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            foreach (Family fam in collector.OfClass(typeof(Family)).ToElements()) {

                if (fam.Name.Contains(familyname)) {//like: prod_panel_electrical / prod_socket / prod_switch / prod_enclosure / prod_multiear
                    ISet<ElementId> familysymbols = fam.GetFamilySymbolIds();

                    if (familysymbols.Count <= 0)
                        break;

                    foreach (ElementId id in familysymbols) {
                        FamilySymbol symbol = fam.Document.GetElement(id) as FamilySymbol;

                        FamilyInstanceFilter fif = new FamilyInstanceFilter(UIDoc.Document, symbol.Id);//filter instances for this family type

                        FilteredElementCollector fec = new FilteredElementCollector(UIDoc.Document);
                        ICollection<Element> finst = fec.WherePasses(fif).ToElements();

                        if (finst.Count > 0) {
                            foreach (Element el in finst) {
                                returnlist.Add(el.Name);
                            }
                        }
                    }
                    break;//only one fam for prod_switch / prod_socket
                }

            }
            return returnlist;
        }

        /// <summary>
        /// Reads "x,y,z" in millimetres and returns feet, adding 200 to x for the padding. For
        /// example, "1000,0,0" gives x = 1200 × 0.0032808399 ≈ 3.937. A missing key or a count
        /// other than three gives (10,0,0), and a non-numeric part makes double.Parse throw.
        /// </summary>
        ProdLib_Common.Vector3D getIncrementVector(Dictionary<string, ElreRia.PropertyValueInfo> propvalues) {

            if (propvalues.ContainsKey("prodlib_itemarrayincrementvector")) {//itemarray "sockets" & "radiators"
                string itemarrincrementvalues = propvalues["prodlib_itemarrayincrementvector"].FinalValue;
                string[] strarray = itemarrincrementvalues.Split(',');
                if (strarray.Length == 3) {
                    double x = double.Parse(strarray[0].Trim(), CultureInfo.InvariantCulture);
                    double y = double.Parse(strarray[1].Trim(), CultureInfo.InvariantCulture);
                    double z = double.Parse(strarray[2].Trim(), CultureInfo.InvariantCulture);
                    //strarray is Containers (blocks) with an extra 100mm padding in both ends --> Container_Length + 100 + 100
                    ProdLib_Common.Vector3D unitvec = new ProdLib_Common.Vector3D((x + 200) * 0.0032808399, y * 0.0032808399, z * 0.0032808399);
                    return unitvec;
                }
                else {
                    return new ProdLib_Common.Vector3D(10, 0, 0);
                }
            }
            else {
                return new ProdLib_Common.Vector3D(10, 0, 0);
            }
        }

        /// <summary>
        /// Queues the restart request with its arguments instead of restarting the window inside
        /// the event.
        /// </summary>
        protected void window_OnRestartUI(object? sender, RestartUIEventArgs e)
        {
            ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null, ActionInformation.Actions.RestartUI, e));
        }

        /// <summary>
        /// Queues the insert request; OnInsertRequested handles it when
        /// ApplicationClass.ProcessActions is processed.
        /// </summary>
        protected void queue_window_OnInsertRequested(object? sender, InsertRequestEventArgs e)     
        {
                    ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null, ActionInformation.Actions.InsertPosition, e));
        }
    }
}
