/*
 * Places supplier catalogue items into the active Revit document and then post-processes what was
 * placed. OnInsertRequested is the entry point. It records the request on the command object, then
 * dispatches by file extension and StructuralType to one of these: loading a family, building a
 * compound wall, floor or roof type, importing schedules, assigning a shared parameter file,
 * exporting IFC, or running a reflection-loaded item extension assembly. For families and system
 * family types, placement is posted to Revit with PostRequestForElementTypePlacement.
 * AfterInsertRequested is the second phase: it reads the element ids gathered in ApplicationClass,
 * stamps each element with an extensible storage entity and calls extension hooks. The static
 * _instance carries state between the two phases, notably _insertRequestPosted and the set of
 * parameter names already written on the type, while supplier and SolriTia datasets are read from
 * XML once and kept in static caches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using ElementId = Autodesk.Revit.DB.ElementId;
using Parameter = Autodesk.Revit.DB.Parameter;
using Element = Autodesk.Revit.DB.Element;

using ProdLib_Common;
using ProdLibExtensibleStorage;
using static ProdLib_Common.ConstsAndEnums;

using ElreRia;
using RevitUtils;
using RevitUtilsUI;

using System.Windows;

using static RevitUtils.ParamTypeWrapper;

using Microsoft.Win32;

namespace BriteRia
{
    /// <summary>
    /// Holds the document, command data and datasets for one insert request. Instances are built by
    /// OnInsertRequested, or by AfterInsertRequested when none exists, and are kept in the static
    /// _instance between the two phases.
    /// </summary>
    public class InsertEditTools
    {
        /// <summary>
        /// Process-wide cache filled by GetSolriTiaDataset. It stays null until the dataset file
        /// exists on disk and has been read.
        /// </summary>
        private static SolriTiaDataset _solriTiaDataset = null;

        /// <summary>
        /// Per-supplier cache keyed by the supplier GUID string. It uses the default ordinal,
        /// case-sensitive comparer, so the same GUID written in another letter case is read and
        /// stored as a separate entry.
        /// </summary>
        private static IDictionary<string, SupplierDataset> _suppliersDatasets = new Dictionary<string, SupplierDataset>();

        /// <summary>
        /// The instance created by the latest OnInsertRequested call. AfterInsertRequested reuses
        /// it, so _insertRequestPosted and _setRevitPropertyNames from the first phase are still
        /// there when the second phase runs.
        /// </summary>
        private static InsertEditTools _instance = null;

        /// <summary>
        /// UI document used for rebar picking and for posting placement requests; _doc below is its
        /// Document, captured once in the constructor.
        /// </summary>
        private UIDocument _uiDoc;

        private Document _doc;
        /// <summary>
        /// _commandData supplies the Revit Application for category sets, parameter creation,
        /// extension calls and warning handling. The two datasets are those of the command object
        /// and are null when the command is not a supplier command.
        /// </summary>
        private ExternalCommandData _commandData;
        private SupplierDataset _supplierDataset;
        private SolriTiaDataset _solritiaDataset;
        /// <summary>
        /// Set by insertFamilyObject and true only after a placement request has been posted.
        /// insertFamilyObject and AfterInsertRequested both read it, so that only one of them runs
        /// afterInsertedFamilyObject for a given request.
        /// </summary>
        public bool _insertRequestPosted = false;

        /// <summary>
        /// Stores the handles without checks; uiDoc must not be null because its Document is read
        /// immediately.
        /// </summary>
        public InsertEditTools(UIDocument uiDoc, ExternalCommandData commandData, SupplierDataset supplierDataset, SolriTiaDataset solritiaDataset)
        {
            this._uiDoc = uiDoc;
            this._doc = uiDoc.Document;
            this._commandData = commandData;
            this._supplierDataset = supplierDataset;
            this._solritiaDataset = solritiaDataset;
        }
        
        /// <summary>
        /// Lazily reads the SolriTia dataset from the path Helpers supplies, ignoring the XML
        /// schema. When the file does not exist nothing is cached and null is returned, so the next
        /// call checks the disk again. Once a read has happened, the same object is returned for
        /// the rest of the process.
        /// </summary>
        public static SolriTiaDataset GetSolriTiaDataset()
        {
            if (_solriTiaDataset == null)
            {
                string solritiadatasetpath = Helpers.GetSolriTiaDatasetPath();
                if (File.Exists(solritiadatasetpath))
                {
                    _solriTiaDataset = new SolriTiaDataset();
                    _solriTiaDataset.SafeReadXml(solritiadatasetpath, ReadXmlExtension.Mode.IgnoreSchema);
                }
            }
            return _solriTiaDataset;
        }

        /// <summary>
        /// Returns the cached dataset for a supplier, reading it only on the first request for that
        /// GUID. Whatever SafeReadXml leaves in the new dataset is cached, and later calls never
        /// reload it even if the file changes.
        /// </summary>
        public static SupplierDataset GetSupplierDataset( string supplierGuid)
        {

            if (!_suppliersDatasets.ContainsKey(supplierGuid))
            {

                SupplierDataset supplierdataset = new SupplierDataset();
                string datasetpath = Helpers.GetSupplierDatasetPath(supplierGuid);
                // The read is attempted without first checking that the file exists, unlike
                // GetSolriTiaDataset.
                supplierdataset.SafeReadXml(datasetpath, ReadXmlExtension.Mode.IgnoreSchema);
                _suppliersDatasets.Add(supplierGuid, supplierdataset);

            }

            return _suppliersDatasets[supplierGuid];
        }

        /// <summary>
        /// Reports whether any parameter of the type has exactly this definition name, compared
        /// case-sensitively. The overloads for the other host types repeat the same scan. The
        /// system family insert methods use the result to decide whether a project parameter must
        /// be created first.
        /// </summary>
        private bool hasTypeParameter(FloorType type, string parametername)
        {
            foreach (Parameter parameter in type.Parameters)
            {
                if (parameter.Definition.Name == parametername)
                {
                    return true;
                }
            }
            return false;
        }

        private bool hasTypeParameter(CeilingType type, string parametername)
        {
            foreach (Parameter parameter in type.Parameters)
            {
                if (parameter.Definition.Name == parametername)
                {
                    return true;
                }
            }
            return false;
        }

        private bool hasTypeParameter(RoofType type, string parametername)
        {
            foreach (Parameter parameter in type.Parameters)
            {
                if (parameter.Definition.Name == parametername)
                {
                    return true;
                }
            }
            return false;
        }

        private bool hasTypeParameter(WallType walltype, string parametername)
        {
            foreach (Parameter p in walltype.Parameters)
            {
                if (p.Definition.Name == parametername)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites both ref arguments with ParamType.Text and GroupTypeId.Data whatever their
        /// incoming values. The callers pre-set the same values, so after the call every created
        /// parameter is a text parameter in the Data group.
        /// </summary>
        private void getRevitParameterTypeAndGroup(ref ParamType parametertype, ref ForgeTypeId parametergroup)
        {
            parametertype = ParamType.Text;
            parametergroup = GroupTypeId.Data;
        }

        /// <summary>
        /// Forwards to RawCreateProjectParameter as a visible, type-bound parameter (the last
        /// argument is false). forgetypeID is passed on as the parameter group. The caller must
        /// already have a transaction open on the active document, because the binding is inserted
        /// there.
        /// </summary>
        private void createProjectParameter(string propertyname, ParamType parametertype, ForgeTypeId forgetypeID)
        {

            // New project parameters are bound to the Walls, Floors and Roofs categories.
            Category cat = _doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
            CategorySet categories = _commandData.Application.Application.Create.NewCategorySet();
            categories.Insert(cat);
            categories.Insert(_doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors));
            categories.Insert(_doc.Settings.Categories.get_Item(BuiltInCategory.OST_Roofs));

            RawCreateProjectParameter(_commandData.Application.Application, propertyname, parametertype,
                                   true, categories, forgetypeID, false);
        }

        /// <summary>
        /// Creates a shared parameter definition without leaving it in the user's shared parameter
        /// file, then binds it in the active document. It points the application at an empty
        /// temporary .txt file and creates a group named TemporaryDefinitionGroup holding the
        /// definition. It then restores the original file name and deletes the temporary file
        /// before binding.
        /// </summary>
        public static void RawCreateProjectParameter(Autodesk.Revit.ApplicationServices.Application app, string name, ParamType type, bool visible, CategorySet cats, ForgeTypeId forgetypeID, bool inst)
        {
            string file = app.SharedParametersFilename;
            // Appending .txt yields a fresh path. The using block creates it empty and closes the
            // handle at once, so Revit can open it as a shared parameter file.
            string tempFile = Path.GetTempFileName() + ".txt";
            using (File.Create(tempFile)) { }
            app.SharedParametersFilename = tempFile;

            // ConvertToAPI, from the static import of ParamTypeWrapper, turns the local ParamType
            // into the spec id that ExternalDefinitionCreationOptions takes as its second
            // argument.
            object obj = ConvertToAPI(type);

            ExternalDefinitionCreationOptions edco =
                  new ExternalDefinitionCreationOptions(name, (ForgeTypeId)obj);

            edco.Visible = visible;

            // The group and definition are created inside the temporary file, so the user's own
            // file never gains the TemporaryDefinitionGroup entry.
            ExternalDefinition ed = (app.OpenSharedParameterFile().Groups.
                      Create("TemporaryDefinitionGroup")).Definitions.Create(edco)
                      as ExternalDefinition;

            // The original shared parameter file name is restored before binding, so the user's
            // setting is unchanged once the method returns normally.
            app.SharedParametersFilename = file;
            File.Delete(tempFile);

            // A type binding is the default; inst switches to an instance binding over the same
            // categories.
            Autodesk.Revit.DB.Binding binding = app.Create.NewTypeBinding(cats);
            if (inst)
            {
                binding = app.Create.NewInstanceBinding(cats);
            }
            UIApplication uiApp = new UIApplication(app);
            // Inserts into the ActiveUIDocument's document rather than a document passed in, and
            // needs an open transaction there. The third argument, forgetypeID, is the group under
            // which the parameter appears.
            uiApp.ActiveUIDocument.Document.ParameterBindings.Insert(ed, binding, forgetypeID);
        }

        /// <summary>
        /// Writes request property values onto the type parameters of a family symbol. For each
        /// parameter it looks for the first PropertyValueInfo whose non-empty RevitPropertyName
        /// equals the parameter name, sets the value through CommonUtils.SetParameterValue and
        /// records the name in propertynames. The caller must hold an open transaction. The filled
        /// set later goes to the instance pass in afterInsertedFamilyObject.
        /// </summary>
        public static void SetFamilySymbolParams(Autodesk.Revit.DB.Document document, 
            SolriTiaDataset solritiadataset, 
            FamilySymbol symbol, 
            InsertRequestEventArgs insert,
            ref HashSet<string> propertynames
            )
        {
            foreach (Parameter parameter in symbol.Parameters)
            {
                foreach (PropertyValueInfo pvi in insert.PropertyValueInfos.Values)
                {
                    if (pvi.RevitPropertyName != "")
                    {
                        if (parameter.Definition.Name == pvi.RevitPropertyName)
                        {
                            CommonUtils.SetParameterValue(parameter, pvi, document, solritiadataset);
                            // The break ends the scan of property infos after the first match in
                            // both branches; the membership test only avoids adding a name twice.
                            if (propertynames.Contains(pvi.RevitPropertyName))
                            {
                                break;
                            }
                            propertynames.Add(pvi.RevitPropertyName);

                            break;
                        }
                    }
                }

                // When the family defines SolriTiaID and SolriTiaLink, they always receive the
                // request's ProdLibID and ProdLibLink. This runs after the property mapping above,
                // so these two values overwrite any mapped value of the same name.
                if (parameter.Definition.Name == "SolriTiaID")
                {
                    parameter.Set(insert.ProdLibID);

                }
                if (parameter.Definition.Name == "SolriTiaLink")
                {
                    parameter.Set(insert.ProdLibLink);
                }
            }
        }



        /// <summary>
        /// Returns the first element of the given class whose Name equals targetName under an
        /// ordinal, case-sensitive comparison, or null when none matches. insertFamilyObject uses
        /// it to reuse an already loaded family instead of loading the file again.
        /// </summary>
        public static Element FindElementByName(Document doc, Type targetType, string targetName)
        {
            return new FilteredElementCollector(doc)
                .OfClass(targetType)
                .FirstOrDefault(e => e.Name.Equals(targetName));
        }

        /// <summary>
        /// Builds and stores a drafting fill pattern for a cross-section hatch type. The caller
        /// must hold an open transaction, because FillPatternElement.Create adds an element. Enum
        /// values without a case below fall through with an empty grid list.
        /// </summary>
        public FillPatternElement CreateCutFillPattern(Document doc, MaterialCrossSectionTypes hatchtype, double hatchfactor, double componentsize)
        {

            // hatchfactor scales a 10 mm base spacing; e.g. a factor of 1.5 gives distA 15.
            double distA = 10 * hatchfactor; // distance between diagonals in mm


            // The pattern name joins the enum name and the spacing, so Ems_90 with distA 15 is
            // named 'Ems_90 15 mm'. The pattern is oriented to the view.
            FillPattern hatchPattern = new FillPattern(hatchtype.ToString() + " " + distA.ToString() + " mm", FillPatternTarget.Drafting, FillPatternHostOrientation.ToView);

            List<FillGrid> fillGridList = new List<FillGrid>();

            switch (hatchtype)
            {
                case MaterialCrossSectionTypes.Ems_90:
                    FillGrid fillGridExt0_1 = new FillGrid();
                    fillGridExt0_1.Angle = Math.PI / 4;
                    // Converts the spacing from millimetres to Revit's internal feet: 0.001 gives
                    // metres and 3.2808399 feet per metre. So distA 15 yields an offset of about
                    // 0.0492 ft between the 45 degree lines.
                    fillGridExt0_1.Offset = 0.0010 * 3.2808399 * distA;
                    fillGridExt0_1.Shift = 0;

                    fillGridList.Add(fillGridExt0_1);
                    break;
                case MaterialCrossSectionTypes.Tryk_19:
                    // Tryk_19 creates nothing and returns null, so callers must expect a null
                    // pattern element.
                    return null;
                // Ems_x_90 overlays two grids at plus and minus 45 degrees with the same spacing,
                // which produces a crossed hatch.
                case MaterialCrossSectionTypes.Ems_x_90:
                    FillGrid fillGridExt0_2 = new FillGrid();
                    fillGridExt0_2.Angle = Math.PI/4;
                    fillGridExt0_2.Offset = 0.0010 * 3.2808399 * distA;
                    fillGridExt0_2.Shift = 0;

                    fillGridList.Add(fillGridExt0_2);

                    FillGrid fillGridExt1_2 = new FillGrid();
                    fillGridExt1_2.Angle = -Math.PI / 4;
                    fillGridExt1_2.Offset = 0.0010 * 3.2808399 * distA;
                    fillGridExt1_2.Shift = 0;

                    fillGridList.Add(fillGridExt1_2);

                    break;
               
            }

            hatchPattern.SetFillGrids(fillGridList);
            // The element is added to doc; the returned element's Id is what a material references
            // as its pattern.
            FillPatternElement patternElement = FillPatternElement.Create(doc, hatchPattern);

            return patternElement;
        }

        /// <summary>
        /// Creates a model fill pattern named 'API-created' from two grids and makes it the surface
        /// foreground pattern of foundmaterial. Distances are in internal feet, and the caller must
        /// hold an open transaction.
        /// </summary>
        public void CreateComplexFillPattern(Document doc, Material foundmaterial, double verticaldist, double horizontaldist)
        {
            FillPattern hatchPattern = new FillPattern("API-created", FillPatternTarget.Model, FillPatternHostOrientation.ToView);
            List<FillGrid> fillGridList = new List<FillGrid>();
            // Lines at angle 0 spaced verticaldist apart, then lines at 90 degrees spaced
            // horizontaldist apart. Both use the segment list [1, 0].
            fillGridList.Add(CreateGrid(new UV(0, 0), verticaldist, 0, 0, 1, 0));
            fillGridList.Add(CreateGrid(new UV(0, 0), horizontaldist, Math.PI / 2, 0, 1, 0));

            hatchPattern.SetFillGrids(fillGridList);
            FillPatternElement patternElement = FillPatternElement.Create(doc, hatchPattern);

            foundmaterial.SurfaceForegroundPatternId = patternElement.Id;
        }

        /// <summary>
        /// Fills a FillGrid from its parts. The params segments array is copied into a list because
        /// SetSegments takes a list of alternating dash and space lengths.
        /// </summary>
        private FillGrid CreateGrid(UV origin, double offset, double angle, double shift, params double[] segments)
        {
            FillGrid result = new FillGrid();
            result.Origin = origin;
            result.Offset = offset;
            result.Angle = angle;
            result.Shift = shift;
            List<double> segmentsList = new List<double>();
            foreach (double i in segments)
            {
                segmentsList.Add(i);
            }
            result.SetSegments(segmentsList);
            return result;
        }

        /// <summary>
        /// Classifies a model element into the StructuralTypes used by insert requests. Walls,
        /// floors, ceilings and roofs map by class. Family instances are compared by category id
        /// with two built-in structural categories, and any other family instance gives
        /// FAMILYINSTANCE. Any other element yields null.
        /// </summary>
        public static StructuralTypes? GetStructuralType(Element elem)
        {
            StructuralTypes? result = null;

            if (elem is Wall)
            {
                result = StructuralTypes.WALL;
            }
            else if (elem is Floor)
            {
                result = StructuralTypes.FLOOR;
            }
            else if (elem is Ceiling)
            {
                result = StructuralTypes.CEILING;
            }
            else if (elem is RoofBase)
            {
                result = StructuralTypes.ROOF;
            }
            else if (elem is FamilyInstance)
            {
                // Category ids come from the element's own document, so the comparison also holds
                // for elements of a document other than the active one.
                Categories categories = elem.Document.Settings.Categories;
                FamilyInstance familyInstance = (FamilyInstance)elem;

                if (familyInstance.Category.Id == categories.get_Item(BuiltInCategory.OST_StructuralColumns).Id)
                {
                    result = StructuralTypes.WINDOW;
                }
                else if (familyInstance.Category.Id == categories.get_Item(BuiltInCategory.OST_StructuralFraming).Id)
                {
                    result = StructuralTypes.DOOR;
                }
                else
                {
                    result = StructuralTypes.FAMILYINSTANCE;
                }
            }

            return result;
        }

        /// <summary>
        /// Entry point of an insert request. It clears the ids gathered for the previous insert,
        /// resets the command entry point, and stops without a document or in a sheet view. It then
        /// replaces the shared _instance, subscribes the ApplicationClass document-changed handler
        /// and stores the request on acc before dispatching. Any exception is shown in an error box
        /// and then rethrown to the caller.
        /// </summary>
        public static void OnInsertRequested(InsertRequestEventArgs e, AbstractCommandClass acc)
        {
            try
            {
                // Cleared first so that ids left over from an earlier request are not processed
                // again by AfterInsertRequested.
                ApplicationClass.ClearAddedElementsIds();

                acc.SetCommandEntryPoint(null);

                // acc.UIDoc is read before any work, so a command without an open document stops
                // with a message and nothing is changed.
                UIDocument uiDoc = acc.UIDoc;


                if (uiDoc == null)
                {
                    MessageBox.Show("No active document.");
                    return;
                }

                Document doc = uiDoc.Document;

                // Only supplier commands carry datasets; for any other command both stay null and
                // are passed into the new instance as null.
                var supplierdataset = (acc as AbstractCommandClassForSupplier) == null ? null : (acc as AbstractCommandClassForSupplier)._supplierDataset;
                var solritiadataset = (acc as AbstractCommandClassForSupplier) == null ? null : (acc as AbstractCommandClassForSupplier)._prodlibdataset;

                // Placement is not attempted in a sheet view: the user is told and the method
                // returns before _instance or the event subscription change.
                if (uiDoc.ActiveGraphicalView is ViewSheet)
                {
                    MessageBox.Show("Can't place objects in a sheet view");
                    return;
                }

                // A new instance per request also resets _insertRequestPosted and the type-level
                // property name set for this request.
                _instance = new InsertEditTools(acc.UIDoc, acc.CommandData, supplierdataset, solritiadataset);

                // Subscribed before dispatch, so the handler also sees document changes made by
                // the insert methods below.
                doc.Application.DocumentChanged += ApplicationClass.applicationOnDocumentChanged;

                acc._insertInProgress = e;

                // Dispatch order matters: a .dll file always counts as an item extension
                // regardless of StructuralType, and only other files are routed by type. The
                // extension test ignores letter case, so 'Item.DLL' also counts.
                if (Path.GetExtension(e.FullFilename).ToLower() == ".dll")
                {
                    // First phase of an extension: with no id list, launchItemExtension calls the
                    // extension's OnInsertRequested. Only a non-empty returned string is shown.
                    string s = _instance.launchItemExtension(e);
                    if (s != "")
                    {
                        MessageBox.Show(s);
                    }
                }
                else if (e.StructuralType == StructuralTypes.WINDOW ||
                    e.StructuralType == StructuralTypes.DOOR ||
                    e.StructuralType == StructuralTypes.FAMILYINSTANCE)
                {
                    // Windows, doors and generic family instances are loaded and then posted for
                    // interactive placement, unless a selected instance is to be retyped.
                    _instance.insertFamilyObject(e);

                }
                else if (e.StructuralType == StructuralTypes.INSULATION ||
                    e.StructuralType == StructuralTypes.PAINTING)
                {
                    // Insulation and painting items only load the family and its type into the
                    // project; no placement request is posted.
                    _instance.insertFamilyObject(e, true);

                }
                else if (e.StructuralType == StructuralTypes.WALL)
                {
                    // Walls, floors and roofs build or reuse a layered system family type from the
                    // item's sub-items.
                    _instance.insertSystemFamilyWall(e);

                }
                else if (e.StructuralType == StructuralTypes.FLOOR)
                {
                    _instance.insertSystemFamilyFloor(e);

                }
                else if (e.StructuralType == StructuralTypes.ROOF)
                {
                    _instance.insertSystemFamilyRoof(e);

                }
                else if (e.StructuralType == StructuralTypes.SCHEDULE)
                {
                    _instance.insertSchedule(e);
                }
                else if (e.StructuralType == StructuralTypes.ALTERNATIVE)
                {
                    // Alternative requests carry their own subtype. Any other AlternativeType, and
                    // any StructuralType not listed in this chain such as CEILING, does nothing.
                    if (e.AlternativeType == Alternative.AlternativeTypes.ParameterFile)
                    {
                        // The request's file becomes Revit's shared parameter file, after
                        // confirmation when another file is already set.
                        _instance.importParameterFile(e);
                    }
                    else if (e.AlternativeType == Alternative.AlternativeTypes.IFCExport)
                    {
                        // The request's file is passed to the IFC export routes; in the built-in
                        // route it is used as the user-defined property set file.
                        _instance.ExportIFC(e);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Second phase of an insert. It reads the ids gathered in ApplicationClass and does
        /// nothing when there are none. Otherwise it runs the deferred instance-parameter pass for
        /// posted family inserts, stamps every added host element or type with the supplier item
        /// schema entity in one transaction, and then passes the ids to the item extension or, for
        /// non-dll files, to the optional BuildUp extension.
        /// </summary>
        public static void AfterInsertRequested(List<ElementId> addedElements, InsertRequestEventArgs e, AbstractCommandClass acc)
        {
            try
            {
                UIDocument uiDoc = acc.UIDoc;

                if (uiDoc == null)
                {
                    return;
                }

                Document doc = uiDoc.Document;

                var supplierdataset = (acc as AbstractCommandClassForSupplier) == null ? null : (acc as AbstractCommandClassForSupplier)._supplierDataset;
                var solritiadataset = (acc as AbstractCommandClassForSupplier) == null ? null : (acc as AbstractCommandClassForSupplier)._prodlibdataset;

                // A new instance is only built when OnInsertRequested has not run in this session.
                // It then starts with _insertRequestPosted false and an empty property name set,
                // so the deferred family pass below is skipped.
                if (_instance == null)
                {
                    _instance = new InsertEditTools(acc.UIDoc, acc.CommandData, supplierdataset, solritiadataset);
                }

                // The ids come from ApplicationClass, the same list that OnInsertRequested and
                // insertFamilyObject clear and that insertFamilyObject fills when retyping a
                // selection.
                List<ElementId> addedelementsids = ApplicationClass.GetAddedElementsIds();
                if (addedelementsids.Count > 0)
                {
                    // Only a posted placement defers the instance pass to here. When no request
                    // was posted, insertFamilyObject has already called afterInsertedFamilyObject
                    // itself.
                    if (_instance._insertRequestPosted == true)
                    {
                        if (e.StructuralType == StructuralTypes.WINDOW ||
                        e.StructuralType == StructuralTypes.DOOR ||
                        e.StructuralType == StructuralTypes.FAMILYINSTANCE)
                        {
                            _instance.afterInsertedFamilyObject(e);
                        }
                    }

                    //create extensible storage schema object
                    SchemaDbObject sdo = SchemaDbObject.CreateSupplierItemSchema(e);

                    using (Transaction setSchema = new Transaction(doc, "set schema"))
                    {
                        setSchema.Start();

                        foreach (ElementId addedid in addedelementsids)
                        {
                            // Ids of elements deleted since they were recorded resolve to null and
                            // are skipped. So are element kinds other than family instances,
                            // walls, floors, ceilings, roofs and element types.
                            Element addedelement = doc.GetElement(addedid);

                            if (addedelement != null)
                            {
                                if (addedelement is FamilyInstance || addedelement is Wall || addedelement is Floor || addedelement is Ceiling || addedelement is RoofBase || addedelement is ElementType)
                                {
                                    sdo.Save(addedelement);

                                }
                            }
                        }

                        setSchema.Commit();

                    }

                    // Extension items receive the added ids in their after-insert hook; a
                    // non-empty returned message is shown.
                    if (Path.GetExtension(e.FullFilename).ToLower() == ".dll")
                    {
                        string s = _instance.launchItemExtension(e, addedelementsids);
                        if (s != "")
                        {
                            MessageBox.Show(s);
                        }
                    }
                    else
                    {
                        // find '.dll'-file to use for post insert (BuildUp)

                        try
                        {
                            // Ordinary items look up a BuildUp extension for the running CAD
                            // version. When a path exists, that extension is run with the BuildUp
                            // supplier GUID for its certificate check, and its returned message is
                            // discarded. Any exception from the lookup or launch is swallowed, so
                            // the insert still completes.
                            string RevitExtensionPath = Helpers.GetBuildUpRevitExtensionPath(ApplicationClass.CADVersion);

                            if (!string.IsNullOrEmpty(RevitExtensionPath))
                            {

                                _instance.launchItemExtension(e, addedelementsids, RevitExtensionPath, SystemExtension.BuildUpSupplierGUID);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }



                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads an item extension assembly and invokes its hooks by reflection. Without
        /// afterInsertAddedElementsIds it calls OnInsertRequested(commandData, e). With ids it
        /// calls AfterInsertRequestedLong with an IList&lt;long&gt;, or, when that method is
        /// missing, AfterInsertRequested with an IList&lt;int&gt;. It returns the string the hook
        /// returned, an empty string when no hook was found, or an error text.
        /// </summary>
        public string launchItemExtension( InsertRequestEventArgs e, List<ElementId> afterInsertAddedElementsIds = null, string filePath = null, string supplierGuid = null)
        {
            string s = "";

            try
            {
                // filePath and supplierGuid default to the request's file and supplier; the
                // BuildUp call in AfterInsertRequested overrides both.
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = e.FullFilename;
                    
                }
                if (string.IsNullOrEmpty(supplierGuid))
                {
                    supplierGuid = e.SupplierGUID;
                }

                // Verification runs before the assembly is loaded, so a file that fails it ends in
                // the catch below with its message returned instead of being executed.
                Helpers.VerifyFileCertificate(filePath, supplierGuid, true);

                // LoadAssemblyOrUseLoaded lets a second call for the same path work with an
                // already loaded assembly. Only exported, public types are scanned.
                Type[] types = FileHelpers.LoadAssemblyOrUseLoaded(filePath).GetExportedTypes();
                Type itemCommandsType = null; //type for command class

                // The first exported type implementing either extension interface wins. Within
                // that type, IItemRevitExtensionV2 stops the interface scan at once, while
                // IItemRevitExtension is recorded and the scan continues. Either way the outer
                // loop ends at that type, so a V2 class later in the assembly is not chosen over
                // an earlier V1 class.
                foreach (Type type in types)
                {
                    Type[] interfaces = type.GetInterfaces();
                    foreach (Type ifc in interfaces)
                    {
                        if (ifc == typeof(IItemRevitExtensionV2))
                        {
                            itemCommandsType = type;
                            break;
                        }
                        else if (ifc == typeof(IItemRevitExtension))
                        {
                            itemCommandsType = type;
                        }
                    }

                    if (itemCommandsType != null)
                    {
                        break;
                    }
                }

                // A null id list marks the first phase; any list, even an empty one, selects the
                // after-insert hooks.
                if (afterInsertAddedElementsIds == null)
                {
                    MethodInfo m = null;
                    if (itemCommandsType != null)
                    {
                        m = itemCommandsType.GetMethod("OnInsertRequested");
                    }

                    if (m != null)
                    {
                        object[] parameters = new object[2];
                        parameters[0] = this._commandData;
                        parameters[1] = e;

                        // A fresh instance is created for every call, so the extension class needs
                        // a public parameterless constructor and cannot keep instance state
                        // between the two phases.
                        object instance = Activator.CreateInstance(itemCommandsType);

                        s = (string)m.Invoke(instance, parameters);
                    }
                }
                else
                {
                    // longvarianttriggered becomes true when AfterInsertRequestedLong is absent
                    // and the older AfterInsertRequested is used instead. That method receives the
                    // ids as int, the long method receives them as long.
                    bool longvarianttriggered = false;
                    MethodInfo m = null;
                    if (itemCommandsType != null)
                    {
                        m = itemCommandsType.GetMethod("AfterInsertRequestedLong");
                        if( m == null)
                        {
                            longvarianttriggered = true;
                            m = itemCommandsType.GetMethod("AfterInsertRequested");
                        }
                    }

                    if (m != null)
                    {
                        object[] parameters = new object[3];
                        parameters[0] = this._commandData;
                        parameters[1] = e;
                        if(longvarianttriggered)
                        {
                            IList<int> ints = new List<int>();
                            foreach (ElementId ii in afterInsertAddedElementsIds)
                            {
                                // ElementId.Value is a long; the int-based hook receives each
                                // value through an explicit cast.
                                ints.Add((int)ii.Value);
                            }
                            parameters[2] = ints;

                        }
                        else
                        {
                            IList<long> longs = new List<long>();
                            foreach (ElementId ii in afterInsertAddedElementsIds)
                            {
                                longs.Add(ii.Value);
                            }
                            parameters[2] = longs;

                        }
                        object instance = Activator.CreateInstance(itemCommandsType);
                        s = (string)m.Invoke(instance, parameters);
                    }
                }
            }
            catch (Exception ex)
            {
                // Builds one line per exception in the InnerException chain, so a
                // TargetInvocationException from Invoke also shows the message thrown inside the
                // extension. E.g. two levels give 'outer\ninner\n'. The error is returned, not
                // thrown.
                string errormessage = "";
                Exception iex = ex;
                do
                {
                    errormessage = errormessage + iex.Message + "\n";
                    iex = iex.InnerException;
                }
                while (iex != null);

                return "Error in OnInsertRequested()-method. File: " + e.FullFilename + ", Message: " + "\n" + errormessage;
            }

            return s;
        }

        /// <summary>
        /// Names of Revit parameters already written at type level by SetFamilySymbolParams.
        /// insertFamilyObject replaces the set for each request, and afterInsertedFamilyObject
        /// passes it to CommonUtils.SetParametersValues for the instance pass.
        /// </summary>
        private HashSet<string> _setRevitPropertyNames = new HashSet<string>();

        /// <summary>
        /// Loads or reuses a family, then finds or creates the requested type and optionally writes
        /// type parameters. It then does one of four things: retypes a selected instance, creates a
        /// rebar coupler, stops after import, or posts interactive placement. The first transaction
        /// object is started and committed twice, once for loading and type creation and once for
        /// type parameters. Returns false when the family cannot be loaded or a placement step
        /// throws a non-cancel exception.
        /// </summary>
        public bool insertFamilyObject(InsertRequestEventArgs e, bool importToProjectOnly = false)
        {
            FamilyInstance selectedFamilyInstance = null;

            // A non-zero SelectedObjectIdLong means the request replaces the type of an existing
            // instance instead of placing a new one. The element is cast directly to
            // FamilyInstance.
            if( e.SelectedObjectIdLong != 0)
            {

                selectedFamilyInstance = (FamilyInstance)_doc.GetElement(new ElementId(e.SelectedObjectIdLong));
            }

            // Reset before anything else, so an early return leaves the flag false for
            // AfterInsertRequested.
            this._insertRequestPosted = false;

            using (Transaction insertItemInFamily = new Transaction(_doc, "inserting family"))
            {
                //1. insertera familyn i projektet i egen transaction/?

                insertItemInFamily.Start();
                FamilySymbol s = null;

                // A loaded family whose name equals the file name without extension is reused;
                // e.g. 'C:\\lib\\Door 900.rfa' matches the family 'Door 900'. The file is loaded
                // only when no such family exists.
                Element existingfamily = FindElementByName(_doc, typeof(Family), Path.GetFileNameWithoutExtension(e.FullFilename));
                Family family1 = null;
                if (existingfamily == null)
                {
                    //Load the family
                    _doc.LoadFamily(e.FullFilename, out family1);
                    if (family1 == null)
                    {
                        MessageBox.Show("Could not load family from file" + e.FullFilename);
                        // Returning inside the using block disposes the started transaction
                        // without a commit, which rolls back anything done in it.
                        return false;
                    }
                }
                else
                {
                    family1 = (Family)existingfamily;
                }

                // The requested type name starts from e.TypeName; the empty-name check only shows
                // a message and the method carries on with the empty name.
                string baseName = e.TypeName;
                if (baseName == "")
                {
                    MessageBox.Show("Revit type name is empty string... cannot continue");
                }
                // With GenerateUniqueTypeName each insert makes its own type: a new GUID is
                // appended after an underscore, so the name lookup below normally finds nothing
                // and a duplicate is made.
                if (e.GenerateUniqueTypeName)
                {
                    baseName = baseName + "_" + Helpers.CreateGUID();
                }

                //suffix
                if (e.PropertyValueInfos.ContainsKey("solritia_typenamepostfix"))
                {
                    // The postfix template replaces every '<%PropertyName%>' token with that
                    // property's FinalValue and is then appended. E.g. the template '
                    // <%Width%>x<%Height%>' with Width 600 and Height 1200 turns 'Door' into 'Door
                    // 600x1200'. Tokens with no matching property stay as written.
                    string typenametemplate = e.PropertyValueInfos["solritia_typenamepostfix"].FinalValue;
                    foreach (PropertyValueInfo pvi in e.PropertyValueInfos.Values)
                    {
                        typenametemplate = typenametemplate.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                    }

                    baseName += typenametemplate;
                }
                //suffix

                string typename = baseName;

                // Characters Revit does not accept in type names are replaced in typename. This
                // runs after the postfix, so substituted values are covered too.
                CommonUtilsUI.ReplaceProhibitedCharactersInTypeName_ShowMessage(ref typename);

                ISet<ElementId> symbolids = family1.GetFamilySymbolIds();

                foreach (ElementId si in symbolids)
                {
                    FamilySymbol symboll = _doc.GetElement(si) as FamilySymbol;
                    // Existing types are matched case-insensitively, and only the requested name
                    // is trimmed; e.g. 'door 900 ' finds the type 'Door 900'.
                    if (symboll.Name.ToLower() == typename.ToLower().Trim())
                    {
                        s = symboll ;
                        break;
                    }
                }

                if (s == null)
                {
                    FamilySymbol firstsymbol = null;
                    foreach (ElementId si in symbolids)
                    {
                        firstsymbol = _doc.GetElement(si) as FamilySymbol;
                        break;
                    }

                    // Without a match, the first type in the family's id set is duplicated under
                    // the new name. Which type that is depends on the set's enumeration order, and
                    // its parameter values are the starting point for the new type.
                    s = (FamilySymbol)firstsymbol.Duplicate(typename);
                }

                // The first commit makes the family and the type exist in the document before any
                // parameter is written.
                insertItemInFamily.Commit();

                // Reset per request, so names from an earlier insert do not reach this request's
                // instance pass.
                _setRevitPropertyNames = new HashSet<string>();

                if (e.SetProperties == true)
                {
                    // Type parameters are written in a second run of the same transaction object,
                    // and only when the request sets SetProperties.
                    insertItemInFamily.Start();
                    //2. sätt parametervärden i projektet
                    SetFamilySymbolParams(_doc, this._solritiaDataset, s, e, ref _setRevitPropertyNames);
                    insertItemInFamily.Commit();
                }
                //3. posta request och direkt instancevärden efter detta

                if (selectedFamilyInstance == null)
                {
                    // For new placements only, default values of instance parameters are written
                    // by editing the family through FamilySymbolEditor inside a warnings handler.
                    // Only properties with a Revit name are written. A failure is logged and the
                    // insert continues.
                    using (var _ = new WarningsHandler(_commandData.Application.Application)) // handle warnings
                    {
                        using (FamilyUtils.FamilySymbolEditor fse = new FamilyUtils.FamilySymbolEditor(_doc, ref s))
                        {
                            try
                            {
                                if( fse.StartEditing())
                                {
                                    foreach (PropertyValueInfo pvi in e.PropertyValueInfos.Values)
                                    {
                                        if(pvi.RevitPropertyName != "")
                                        {
                                            fse.TrySetInstanceParameterValue(pvi, this._solritiaDataset);
                                        }
                                    }
                                    // EndEditing is reached only when StartEditing succeeded; an
                                    // exception before it skips it and goes to the log line.
                                    fse.EndEditing();
                                }
                            }
                            catch(Exception ex)
                            {
                                CommonHelpers.WriteLogLine(ex.Message, true);
                            }

                        }
                    }


                    try
                    {
                        // Cleared again after the family load and parameter edits, right before
                        // the coupler, import or placement step.
                        ApplicationClass.ClearAddedElementsIds();

                        // Coupler families are not placed by hand. Instead, two rebar ends are
                        // picked and a coupler of this type is created between them.
                        if (s.Category.Id.Value == (long)BuiltInCategory.OST_Coupler)
                        {
                            List<Autodesk.Revit.DB.Structure.RebarReinforcementData> rebarinfos = 
                                new List<Autodesk.Revit.DB.Structure.RebarReinforcementData>();

                            // Picking repeats until at least two rebar ends are collected. Each
                            // picked rebar contributes the centreline end nearer the pick point.
                            // If one pick returns three rebars, all three are collected and only
                            // the first two are used.
                            do
                            {
                                // Only elements in the Rebar category can be picked. Pressing Esc
                                // raises OperationCanceledException, which the catch below ends
                                // quietly.
                                var references = _uiDoc.Selection.PickObjects(ObjectType.Element, 
                                    new ElementSelectionFilterByCategory(BuiltInCategory.OST_Rebar), 
                                    "Select 2 rebars to connect.");

                                if (references.Count != 0)
                                {
                                    foreach( var reference in references)
                                    {
                                        Autodesk.Revit.DB.Structure.Rebar selectedrebar = _doc.GetElement(reference) as Autodesk.Revit.DB.Structure.Rebar;
                                        if( selectedrebar != null)
                                        {
                                            IList<Curve> curves = selectedrebar.GetCenterlineCurves(false, false, 
                                                false, Autodesk.Revit.DB.Structure.MultiplanarOption.IncludeAllMultiplanarCurves, 0);
                                            if (curves.Count > 0)
                                            {
                                                XYZ firstpoint = curves.First().GetEndPoint(0);
                                                XYZ lastpoint = curves.Last().GetEndPoint(1);

                                                // End 0 is the start of the first centreline curve
                                                // and end 1 the end of the last. E.g. a pick 0.2 ft
                                                // from the start and 3 ft from the end gives 0.
                                                int end = firstpoint.DistanceTo(reference.GlobalPoint) < lastpoint.DistanceTo(reference.GlobalPoint) ? 0 : 1;
                                                Autodesk.Revit.DB.Structure.RebarReinforcementData rebarConnectionData
                                                    = Autodesk.Revit.DB.Structure.RebarReinforcementData.Create(selectedrebar.Id, end);
                                                {
                                                    rebarinfos.Add(rebarConnectionData);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            while (rebarinfos.Count < 2);

                            // The coupler is created in its own transaction, after all picking has
                            // finished.
                            using (Transaction t = new Transaction(_doc, "creating coupler"))
                            {
                                Autodesk.Revit.DB.Structure.RebarCouplerError re = new Autodesk.Revit.DB.Structure.RebarCouplerError();
                                t.Start();

                                var couplerresult= Autodesk.Revit.DB.Structure.RebarCoupler.Create(_doc, s.Id, rebarinfos[0], rebarinfos[1], ref re);
                                

                                t.Commit();
                            }
                        }
                        else if (importToProjectOnly)
                        {
                            // Import-only requests stop here with a notice. The flag stays false,
                            // so afterInsertedFamilyObject runs at the end of this method.
                            MessageBox.Show("Family was imported to project.","Family loaded",MessageBoxButton.OK,MessageBoxImage.Information);
                            this._insertRequestPosted = false;
                        }
                        else
                        {
                            // PostRequestForElementTypePlacement only queues the placement, which
                            // Revit starts after the current command returns. The flag hands the
                            // instance pass over to AfterInsertRequested.
                            _uiDoc.PostRequestForElementTypePlacement(s);
                            this._insertRequestPosted = true;
                        }
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        //cancel
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    //posta request och sätt de värden som inte sattes i projektparametrarna i afterInsertedFamilyObject
                }
                else
                {
                    // Retyping a selected instance: the new type and the supplier schema entity
                    // are set in one transaction.
                    using (Transaction t = new Transaction(_doc, "set symbol and schema"))
                    {
                        t.Start();
                        selectedFamilyInstance.Symbol = s;

                        SchemaDbObject sdo = SchemaDbObject.CreateSupplierItemSchema(e);
                        sdo.Save(selectedFamilyInstance);
                        t.Commit();
                    }

                    ApplicationClass.ClearAddedElementsIds();
                    // The retyped instance is registered as the only added id, so the
                    // afterInsertedFamilyObject call at the end writes its instance parameters.
                    ApplicationClass.NewAddedElementId(selectedFamilyInstance.Id);
                }
            }

            if (this._insertRequestPosted == false)
            {
                // Runs for import-only, coupler and retype paths and after a cancelled pick; the
                // ids it finds are whatever ApplicationClass holds at this point.
                this.afterInsertedFamilyObject(e);
            }


            return true;
        }

        /// <summary>
        /// Writes request values into the instance parameters of every added family instance. Each
        /// instance gets its own start and commit of the same transaction object, so an exception
        /// on one leaves earlier instances committed. Ids of deleted elements or of non-family
        /// elements are skipped.
        /// </summary>
        public void afterInsertedFamilyObject(InsertRequestEventArgs e)
        {
            List<ElementId> addedelementsids = ApplicationClass.GetAddedElementsIds();
            if (addedelementsids.Count > 0)
            {
                using (Transaction t = new Transaction(_doc, "modifying parameters"))
                {
                    foreach (ElementId addedelementid in addedelementsids)
                    {
                        var element = _doc.GetElement(addedelementid);
                        if (element is FamilyInstance )
                        {
                            FamilyInstance familyinstance = (FamilyInstance)element;

                            t.Start();

                            // The type-level name set is passed along with the dataset, together
                            // with the request values.
                            CommonUtils.SetParametersValues(this._doc, this._solritiaDataset, familyinstance, e, this._setRevitPropertyNames);

                            t.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds or reuses a floor type whose layers come from the item's sub-items, then either
        /// assigns it to a selected floor in update mode or posts placement. Inside one transaction
        /// it resolves the type name and looks for an existing floor type with that exact name.
        /// Only when none exists does it duplicate the first floor type and rebuild its compound
        /// structure, materials, project parameters and type parameters; an existing type of that
        /// name is reused as it is.
        /// </summary>
        public bool insertSystemFamilyFloor(InsertRequestEventArgs e)
        {
            bool success = false;
            // The item's sub-items become the layers. Their quantities and optional material
            // overrides come from GetSubItemsFinalValues, keyed by sub-item GUID.
            List<SupplierDataset.SubItemsRow> subitems = Helpers.GetAllSubItems(this._supplierDataset, e.ItemGUID);

            {
                var subitemsquantities = Helpers.GetSubItemsFinalValues(this._supplierDataset,
                                    this._solritiaDataset,
                                    subitems, e.ItemGUID);

                using (Transaction t = new Transaction(_doc, "inserting family"))
                {

                    t.Start();

                    List<FloorType> floortypes = new FilteredElementCollector(this._doc)
                                .OfClass(typeof(FloorType)).Cast<FloorType>().ToList();

                    FloorType floortypetomodify = null;

                    // The floor type name is built with the same '<%PropertyName%>' postfix rule
                    // as family type names, but without the unique-GUID option.
                    string typename = e.TypeName;
                    //suffix
                    if (e.PropertyValueInfos.ContainsKey("solritia_typenamepostfix"))
                    {
                        string typenametemplate = e.PropertyValueInfos["solritia_typenamepostfix"].FinalValue;
                        foreach (PropertyValueInfo pvi in e.PropertyValueInfos.Values)
                        {
                            typenametemplate = typenametemplate.Replace("<%"+pvi.PropertyName + "%>", pvi.FinalValue);
                        }

                        typename += typenametemplate;
                    }
                    //suffix

                    CommonUtilsUI.ReplaceProhibitedCharactersInTypeName_ShowMessage(ref typename);

                    // The name match is exact and case-sensitive, and the loop does not stop, so
                    // with several equal names the last one wins.
                    foreach (FloorType ft in floortypes)
                    {
                        if (ft.Name == typename )
                        {
                            floortypetomodify = ft;
                        }
                    }

                    if (floortypetomodify == null)
                    {
                        // The first floor type in the collector is the template. Its layers are
                        // cleared below, but its other settings carry over into the new type.
                        floortypetomodify = floortypes.First().Duplicate(typename) as FloorType;

                        CompoundStructure structure = floortypetomodify.GetCompoundStructure();
                        if (structure == null)
                        {
                            MessageBox.Show("Error: compoundstructure is null");
                        }
                        IList<CompoundStructureLayer> layers = structure.GetLayers();
                        // Layers are rebuilt from scratch in sub-item order, so the first sub-item
                        // becomes the first layer of the structure.
                        layers.Clear();
                        for (int i = 0; i < subitems.Count; i++)
                        {
                            CompoundStructureLayer l = new CompoundStructureLayer();
                            SupplierDataset.SubItemsRow si = subitems[i];

                            string primaryitemguid = si.ItemGUID;
                            Dictionary<string, SupplierDataset.PropertyValuesRow> propertyvalues = 
                                        Helpers.GetPropertyValuesByName(this._supplierDataset, primaryitemguid);

                            // Quantities may use a comma decimal separator: replacing it with a
                            // dot and parsing invariantly turns '0,2' into 0.2. An unparsable
                            // quantity throws and ends the whole insert.
                            double subItemQuantity = double.Parse(subitemsquantities[si.GUID].Quantity.Replace(',', '.'),
                                    System.Globalization.CultureInfo.InvariantCulture);

                            SupplierDataset.ItemsRow primaryitem = this._supplierDataset.Items.FindByGUID(primaryitemguid);
                            double unitfactor = 1;
                            if (!primaryitem.IsUnitGUIDNull())
                            {
                                string unitguid = primaryitem.UnitGUID;
                                // The unit factor is parsed the same way from the SolriTia unit
                                // row; an item without a unit keeps the factor 1.
                                unitfactor = double.Parse(this._solritiaDataset.Units.FindByGUID(unitguid).Factor.Replace(',', '.'),
                                    System.Globalization.CultureInfo.InvariantCulture);
                            }

                            // The width is in internal feet: quantity over the unit factor,
                            // treated as metres, times 3.2808399 feet per metre. E.g. quantity 200
                            // with factor 1000 gives 0.2, or about 0.656 ft.
                            l.Width = 3.2808399 * subItemQuantity / unitfactor;

                            // Widths below 0.00262467192 ft are raised to that value; e.g.
                            // quantity 0.0005 with factor 1 gives about 0.00164 ft and is raised.
                            if (l.Width < 0.00262467192)
                            {
                                l.Width = 0.00262467192;
                            }

                            // Property values for the primary item are flattened into a
                            // name-to-value map in which the first occurrence of a name wins. Only
                            // RevitMaterialFunction is read from it.
                            List<List<PropertyValueInfo>> propertyinfosList = Helpers.GetPropertyValuesWithInfo(_supplierDataset, _solritiaDataset, 
                                primaryitem.GUID);

                            Dictionary<string, string> propvalues = new Dictionary<string, string>();
                            foreach (var pt in propertyinfosList)
                            {
                                foreach (PropertyValueInfo pvinfo in pt)
                                {
                                    if (!propvalues.ContainsKey(pvinfo.PropertyName))
                                    {
                                        propvalues.Add(pvinfo.PropertyName, pvinfo.FinalValue);
                                    }
                                }
                            }

                            // The layer function defaults to Structure. A RevitMaterialFunction
                            // value that does not parse sets the function to the enum's zero value
                            // rather than keeping Structure, because TryParse overwrites its out
                            // argument.
                            MaterialFunctionAssignment mfa = MaterialFunctionAssignment.Structure;
                            if (propvalues.ContainsKey("RevitMaterialFunction"))
                            {
                                Enum.TryParse<MaterialFunctionAssignment>(propvalues["RevitMaterialFunction"], out mfa);
                            }
                            l.Function = mfa;

                            // Membrane layers are forced to zero width after the minimum-width
                            // clamp, since Revit membrane layers have no thickness.
                            if (l.Function == MaterialFunctionAssignment.Membrane)
                            {
                                l.Width = 0;
                            }

                            // A material is assigned only when the item or the sub-item quantity
                            // names one, and the sub-item's MaterialGUID overrides the item's.
                            if ((primaryitem.IsMaterialGUIDNull() == false && primaryitem.MaterialGUID != "") ||
                                (subitemsquantities[si.GUID].MaterialGUID != ""))
                            {
                                if (primaryitem.IsMaterialGUIDNull())
                                {
                                    // A null MaterialGUID on the item row is replaced by an empty
                                    // string in the in-memory dataset, so the property can be read
                                    // below.
                                    primaryitem.MaterialGUID = "";
                                }
                                string materialguid = primaryitem.MaterialGUID;
                                if (subitemsquantities[si.GUID].MaterialGUID != "")
                                {
                                    materialguid = subitemsquantities[si.GUID].MaterialGUID;
                                }
                                SupplierDataset.MaterialsRow mr = this._supplierDataset.Materials.FindByGUID(materialguid);

                                // The material name is the primary item name. It is followed by '
                                // <colour>' from the property that the item's ColorPropertyName
                                // points at, then by ' h=<value><unit>' and ' w=<value><unit>'
                                // from the two hatch properties; e.g. 'Brick red h=100mm w=50mm'.
                                string materialname = primaryitem.Name;   
                                
                                List<Material> allmaterials = new FilteredElementCollector(this._doc)
                                    .OfClass(typeof(Material)).Cast<Material>().ToList();

                                // The material row's Color is the starting colour string. It is
                                // replaced later when the colour property resolves to a value-list
                                // entry or carries a literal value.
                                string materialcolor = "";
                                if (!mr.IsColorNull())
                                {
                                    materialcolor = mr.Color;
                                }

                                PropertyValueInfo colorproperty = null;
                                // ColorPropertyName on the item holds the name of a request
                                // property; that property's FinalValue is the chosen colour.
                                if (propertyvalues.ContainsKey("ColorPropertyName"))
                                {
                                    SupplierDataset.PropertyValuesRow pr = propertyvalues["ColorPropertyName"];
                                    if (!pr.IsValueNull())
                                    {
                                        string colorpropertyname = pr.Value;
                                        if (e.PropertyValueInfos.ContainsKey(colorpropertyname))
                                        {
                                            colorproperty = e.PropertyValueInfos[colorpropertyname];
                                        }
                                    }
                                }

                                string newmaterialname = materialname;
                                if (colorproperty != null)
                                {
                                    newmaterialname = newmaterialname + " " + colorproperty.FinalValue;
                                }

                                PropertyValueInfo crosssectionHorizontal = null;
                                if (e.PropertyValueInfos.ContainsKey("RevitHatchDistribution"))
                                {
                                     crosssectionHorizontal = e.PropertyValueInfos["RevitHatchDistribution"];
                                     newmaterialname = newmaterialname + " h=" + crosssectionHorizontal.FinalValue + crosssectionHorizontal.UnitName;
                                }

                                PropertyValueInfo crosssectionVertical = null;
                                if (e.PropertyValueInfos.ContainsKey("RevitHatchDistributionHorizontal"))
                                {
                                    crosssectionVertical = e.PropertyValueInfos["RevitHatchDistributionHorizontal"];
                                    newmaterialname = newmaterialname + " w=" + crosssectionVertical.FinalValue + crosssectionVertical.UnitName;
                                }


                                Material materialtocreateorsettings = null;
                                foreach (Material material_ in allmaterials)
                                {
                                    // A material with the composed name in any letter case is
                                    // reused untouched, so colour and hatch are only set on the
                                    // first creation.
                                    if (material_.Name.ToLower() == newmaterialname.ToLower())
                                    {
                                        materialtocreateorsettings = material_;
                                        break;
                                    }
                                }

                                if (materialtocreateorsettings == null)
                                {
                                    // A new material starts as a copy of the first material in the
                                    // document, so the copied material's other settings carry
                                    // over.
                                    materialtocreateorsettings = allmaterials.First().Duplicate(newmaterialname);
                                    byte r = 100, g = 100, b = 100;

                                    if (colorproperty != null)
                                    {
                                        // For a value-list colour, the first ValueListValues row
                                        // whose Value equals the chosen value, or starts with it
                                        // followed by '|', supplies its Data as the colour; e.g.
                                        // FinalValue 'Red' matches 'Red|Rot'. Rows without Data
                                        // are passed over. A colour property without a value list
                                        // is used directly.
                                        if (colorproperty.ValueListGUID != "")
                                        {
                                            foreach (SupplierDataset.ValueListValuesRow vlvr in this._supplierDataset.ValueListValues)
                                            {
                                                if (!vlvr.IsValueNull())
                                                {
                                                    if (vlvr.Value == colorproperty.FinalValue
                                                        ||
                                                        vlvr.Value.StartsWith(colorproperty.FinalValue + "|"))
                                                    {
                                                        if (!vlvr.IsDataNull())
                                                        {
                                                            materialcolor = vlvr.Data;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            materialcolor = colorproperty.FinalValue;
                                        }
                                    }
                                    // The colour must be 'r,g,b'. Any other shape keeps grey
                                    // 100,100,100, and a part that is not a byte becomes 0 because
                                    // TryParse zeroes its out value, so '200,30,x' gives 200,30,0.
                                    string[] rgbs = materialcolor.Split(',');
                                    if (rgbs.Length == 3)
                                    {
                                        byte.TryParse(rgbs[0], out r);
                                        byte.TryParse(rgbs[1], out g);
                                        byte.TryParse(rgbs[2], out b);
                                    }
                                    materialtocreateorsettings.Color = new Color(r, g, b);

                                    // A hatch is built only when RevitHatchDistribution is
                                    // present. Its value gives lines at 0 degrees, and the
                                    // RevitHatchDistributionHorizontal value gives lines at 90
                                    // degrees.
                                    if (crosssectionHorizontal != null)
                                    {

                                        double unitFactor = 0;
                                        double.TryParse(crosssectionHorizontal.FinalValue.Replace(',', '.') ,
                                            NumberStyles.Any ,
                                            System.Globalization.CultureInfo.InvariantCulture, 
                                            out unitFactor);

                                        double crosssectionHorizontalValue = 0;
                                        if(crosssectionVertical != null )
                                        {
                                            double.TryParse(crosssectionVertical.FinalValue.Replace(',', '.'),
                                                NumberStyles.Any,
                                                System.Globalization.CultureInfo.InvariantCulture,
                                                out crosssectionHorizontalValue);

                                        }


                                        // The pattern is a model pattern named 'HorPanel ' plus
                                        // the material name, and it becomes the new material's
                                        // surface foreground pattern.
                                        FillPattern newpattern = new FillPattern("HorPanel " + newmaterialname, FillPatternTarget.Model, FillPatternHostOrientation.ToView);
                                        List<FillGrid> fillGridList = new List<FillGrid>();

                                        // A spacing that is missing or fails to parse stays 0 and
                                        // adds no grid.
                                        if (unitFactor != 0)
                                        {
                                            FillGrid fillGridExt0_1 = new FillGrid();
                                            fillGridExt0_1.Angle = 0;
                                            // Each spacing is 3.2808399 times the value over that
                                            // property's UnitFactor; e.g. 100 with UnitFactor 1000
                                            // gives about 0.328 ft between lines.
                                            fillGridExt0_1.Offset = 3.2808399 * unitFactor / crosssectionHorizontal.UnitFactor;
                                            fillGridExt0_1.Shift = 0;

                                            fillGridList.Add(fillGridExt0_1);
                                        }
                                        if (crosssectionHorizontalValue != 0)
                                        {
                                            FillGrid fillGridExt0_2 = new FillGrid();
                                            fillGridExt0_2.Angle = Math.PI / 2;
                                            fillGridExt0_2.Offset = 3.2808399 * crosssectionHorizontalValue / crosssectionVertical.UnitFactor;

                                            fillGridExt0_2.Shift = 0;

                                            fillGridList.Add(fillGridExt0_2);
                                        }

                                        newpattern.SetFillGrids(fillGridList);
                                        FillPatternElement patternElement = FillPatternElement.Create(this._doc, newpattern);

                                        materialtocreateorsettings.SurfaceForegroundPatternId = patternElement.Id;
                                    }

                                }

                                l.MaterialId = materialtocreateorsettings.Id;
                            }

                            layers.Add(l);
                        }

                        // The edited structure must be written back with SetCompoundStructure;
                        // GetCompoundStructure returns a copy, so editing it alone does not change
                        // the type.
                        structure.SetLayers(layers);
                        floortypetomodify.SetCompoundStructure(structure);

                        // Project parameters are created inside the open transaction, before the
                        // type values are set below.
                        foreach (KeyValuePair<string, PropertyValueInfo> pvi in e.PropertyValueInfos)
                        {
                            // Project properties that the type lacks become text parameters in the
                            // Data group. createProjectParameter binds them to the Walls, Floors
                            // and Roofs categories.
                            if (pvi.Value.PropertyValueRow.IsProjectProperty && !hasTypeParameter(floortypetomodify, pvi.Value.PropertyName))
                            {
                            
                                // The local defaults match what getRevitParameterTypeAndGroup
                                // assigns.
                                ParamType parametertype = ParamType.Text;
                                ForgeTypeId parametergroup = GroupTypeId.Data;
                                getRevitParameterTypeAndGroup(ref parametertype, ref parametergroup);

                                createProjectParameter(pvi.Value.PropertyName, parametertype, parametergroup);
                            }
                        }

                        // Type parameter values are written only for a floor type created in this
                        // call; a reused type keeps its values.
                        setSystemFamilyTypeParametersValues(floortypetomodify, e.PropertyValueInfos);
                    }

                    // A commit failing with InternalException is reported and logged instead of
                    // ending the method, and the type is still assigned or posted afterwards.
                    try
                    {
                        t.Commit();
                    }
                    catch (Autodesk.Revit.Exceptions.InternalException ie)
                    {
                        MessageBox.Show("Revit internal exception has occurred. Make sure you have installed the latest Revit Update Releases (Update Release 4 or later required)", 
                            "Revit internal error", MessageBoxButton.OK, MessageBoxImage.Error);
                        CommonHelpers.WriteLogLine(ie.Message, true);
                    }

                    // Update mode with a selected floor assigns the type and saves the supplier
                    // schema entity on that floor. A selected element that is not a floor is left
                    // alone, and no placement is posted in that case.
                    if (e.UpdateMode && e.SelectedObjectIdLong != 0)
                    {
                        SchemaDbObject sdo = SchemaDbObject.CreateSupplierItemSchema(e);
                        Floor floortoupdate = _doc.GetElement(new ElementId(e.SelectedObjectIdLong)) as Floor;

                        if (floortoupdate != null)
                        {
                            using (Transaction updateTransaction = new Transaction(_doc, "set floor type and entity"))
                            {
                                updateTransaction.Start();

                                floortoupdate.FloorType = floortypetomodify;

                                sdo.Save(floortoupdate);

                                updateTransaction.Commit();
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the floor type is posted for interactive placement in the
                        // active UI document.
                        _commandData.Application.ActiveUIDocument.PostRequestForElementTypePlacement(floortypetomodify);
                    }
                }

            }
            return success;
        }

        /// <summary>
        /// Copies request properties onto a system family type in two passes. The first pass sets
        /// every type parameter whose name is a key of the dictionary. The second maps keys not
        /// used in the first pass to built-in parameters by four lower-cased names; e.g.
        /// 'Manufacturer' maps to ALL_MODEL_MANUFACTURER. Any exception ends both passes silently,
        /// so later parameters stay unset. The caller must hold an open transaction.
        /// </summary>
        private void setSystemFamilyTypeParametersValues(HostObjAttributes type, Dictionary<string,PropertyValueInfo> pvi)
        {
            try
            {
                //set parameters that has the same name in family as names in solritia properties 

                HashSet<string> propertiesset = new HashSet<string>();

                foreach (Parameter p in type.Parameters)
                {
                    if (pvi.ContainsKey(p.Definition.Name))
                    {
                        PropertyValueInfo pvalue
                            = pvi[p.Definition.Name];

                        CommonUtils.SetParameterValue(p, pvalue, this._doc, this._solritiaDataset);

                        // Names set in the first pass are recorded so the fallback pass does not
                        // write a built-in parameter a second time for the same property.
                        propertiesset.Add(p.Definition.Name);
                    }
                }

                //set parameters that didn't have the same name as properties but similiar
                foreach (KeyValuePair<string,PropertyValueInfo> pv1 in pvi)
                {
                    if (!propertiesset.Contains(pv1.Key) )
                    {
                        Parameter parameter_ = null;
                        // The switch compares the lower-cased key, so 'URL', 'Url' and 'url' all
                        // map to ALL_MODEL_URL.
                        switch (pv1.Key.ToLower())
                        {
                            case "model":
                                parameter_ = type.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
                                break;
                            case "manufacturer":
                                parameter_ = type.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);
                                break;
                            case "url":
                                parameter_ = type.get_Parameter(BuiltInParameter.ALL_MODEL_URL);
                                break;
                            case "firerating":
                                parameter_ = type.get_Parameter(BuiltInParameter.DOOR_FIRE_RATING);
                                break;
                        }
                        if (parameter_ != null)
                        {
                            CommonUtils.SetParameterValue(parameter_, pv1.Value, this._doc, this._solritiaDataset);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Imports schedules from another project file into the current document and merges
        /// duplicated shared parameters. The file is opened as a separate document, its schedules
        /// are copied over and the source is closed. For each schedule field whose parameter
        /// duplicates a shared parameter that already existed, the old parameter's categories are
        /// added to the new binding and the values are moved across. The old parameter is then
        /// deleted when every transfer succeeded. Returns false when the file is missing or an
        /// error escapes the outer block.
        /// </summary>
        public bool insertSchedule(InsertRequestEventArgs e)
        {
            string filename = e.FullFilename;

            if( !File.Exists(filename))
            {
                return false;
            }

            try
            {
                // Captured before the copy, so the list holds only parameters the document already
                // had; these are the candidates for removal.
                List<ElementId> allprojectparameters = GetAllProjectParameters(this._doc);

                // The file is opened as its own document next to the active one and is used only
                // as the copy source.
                Document document = this._commandData.Application.Application.OpenDocumentFile(filename);
                
                FilteredElementCollector collector = new FilteredElementCollector(document);
                ElementMulticlassFilter filter = new ElementMulticlassFilter(new List<Type>() 
                    {
                        typeof(ViewSchedule), 
                        typeof(ViewDrafting)
                    });

                // The multiclass filter admits drafting views, but OfType<ViewSchedule> below
                // keeps schedules only.
                collector.WherePasses(filter);
                collector.WhereElementIsViewIndependent();
                // Convert collection of view schedule to a list of element id
                List<ElementId> viewScheduleIds = collector.OfType<ViewSchedule>().AsEnumerable<ViewSchedule>()
                    .ToList<ViewSchedule>().ConvertAll<ElementId>(new Converter<ViewSchedule, ElementId>(ViewConvertToElementId));

                // With findMatchingElements set, the map pairs each source schedule id with the
                // copied schedule of the same name.
                Dictionary<ElementId, ElementId> iddic = DuplicateElementsAcrossDocuments(document, viewScheduleIds, this._doc, true);

                // The source document is closed as soon as the copy is done; only the returned id
                // map is used afterwards.
                document.Close();
                try
                {
                    foreach (KeyValuePair < ElementId, ElementId> kv in iddic)
                    {
                        ElementId newId = kv.Value;

                        ViewSchedule vs = this._doc.GetElement(newId) as ViewSchedule;

                        if (vs != null)
                        {
                            // Fields are walked in display order. Fields without a parameter, such
                            // as formula or count fields, have an invalid id and are skipped.
                            ScheduleDefinition scheduleDefinition = vs.Definition;
                            IList<ScheduleFieldId> scheduleFieldIds = scheduleDefinition.GetFieldOrder();
                            foreach (ScheduleFieldId scheduleFieldId in scheduleFieldIds)
                            {
                                ScheduleField field = scheduleDefinition.GetField(scheduleFieldId);
                                ElementId parameterId = field.ParameterId;

                                if (parameterId != null && parameterId != ElementId.InvalidElementId)
                                {

                                    foreach (ElementId e2 in allprojectparameters)
                                    {
                                        // Each duplicated pair is merged in its own transaction.
                                        // Once the old parameter is deleted its id no longer
                                        // resolves, so AreDuplicatedProjectParameters returns
                                        // false for it on later fields and it is not merged twice.
                                        if (AreDuplicatedProjectParameters(this._doc, parameterId, e2))
                                        {
                                            using (Transaction parameterTransaction = new Transaction(this._doc, "remove project parameter"))
                                            {

                                                parameterTransaction.Start();

                                                SharedParameterElement sharedparametertoremove = this._doc.GetElement(e2) as SharedParameterElement;

                                                InternalDefinition iDefinitionOld = sharedparametertoremove.GetDefinition() as InternalDefinition;
                                                InternalDefinition iDefinitionNew = (this._doc.GetElement(parameterId) as SharedParameterElement).GetDefinition() as InternalDefinition;

                                                // Both definitions must be bound for a merge;
                                                // otherwise the transaction commits without changes.
                                                if (this._doc.ParameterBindings.Contains(iDefinitionOld) && this._doc.ParameterBindings.Contains(iDefinitionNew))
                                                {
                                                    ElementBinding biOld = this._doc.ParameterBindings[iDefinitionOld] as ElementBinding;
                                                    ElementBinding biNew = this._doc.ParameterBindings[iDefinitionNew] as ElementBinding;

                                                    if (biOld != null && biNew != null)
                                                    {
                                                        bool hasChanged = false;
                                                        // Categories bound to the old parameter are added to
                                                        // the new binding. The binding is re-inserted only
                                                        // if a category was added, so every element that
                                                        // carried the old value can carry the new one.
                                                        foreach (Category cat in biOld.Categories)
                                                        {
                                                            if (!biNew.Categories.Contains(cat))
                                                            {
                                                                biNew.Categories.Insert(cat);
                                                                hasChanged = true;
                                                            }
                                                        }
                                                        if (hasChanged)
                                                        {
                                                            this._doc.ParameterBindings.ReInsert(iDefinitionNew, biNew);
                                                        }

                                                        //transfer value from one parameter to another

                                                        bool transferValueOk = true;

                                                        // Values move as display strings, from AsValueString
                                                        // on the old parameter to SetValueString on the new
                                                        // one, for every element in each old category.
                                                        // Elements without an old value are skipped.
                                                        foreach (Category cat in biOld.Categories)
                                                        {
                                                            IList<Element> instances = new FilteredElementCollector(this._doc)
                                                                .OfCategoryId(cat.Id).ToElements();
                                                            foreach (Element instance in instances)
                                                            {
                                                                Parameter parameterold = instance.get_Parameter(iDefinitionOld);

                                                                if (parameterold != null)
                                                                {
                                                                    if (parameterold.HasValue)
                                                                    {
                                                                        string value = parameterold.AsValueString();

                                                                        Parameter parameternew = instance.get_Parameter(iDefinitionNew);

                                                                        if (parameternew != null)
                                                                        {
                                                                            // A rejected string or a missing new parameter on
                                                                            // any element keeps the old parameter in place,
                                                                            // though values already copied remain.
                                                                            if (!parameternew.SetValueString(value))
                                                                            {
                                                                                transferValueOk = false;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            transferValueOk = false;
                                                                        }

                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // remove old
                                                        if (transferValueOk)
                                                        {
                                                            this._doc.Delete(sharedparametertoremove.Id);
                                                        }
                                                    }



                                                }

                                                parameterTransaction.Commit();
                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }
                }

                catch (Exception e2)
                {
                    // Errors while merging parameters are caught and discarded, so the method
                    // still returns true once the copy itself succeeded.
                    string s = e2.Message;
                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists every SharedParameterElement in the document, bound or not.
        /// </summary>
        private static List<ElementId> GetAllProjectParameters(Document doc)
        {

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            List<ElementId> result = collector.OfClass(typeof(SharedParameterElement)).ToElementIds().ToList();
            return result;

        }

        /// <summary>
        /// Two shared parameter elements count as duplicates only when all of these hold: both
        /// exist, their ids differ, their names are equal, their definitions share group and data
        /// type, and both are bound with the same binding kind, instance or type. Any unbound or
        /// unresolvable parameter gives false, and shared parameter GUIDs are not compared.
        /// </summary>
        private static bool AreDuplicatedProjectParameters(Document doc,
         ElementId id0, ElementId id1)
        {


            SharedParameterElement spe0 = doc.GetElement(id0) as SharedParameterElement;
            SharedParameterElement spe1 = doc.GetElement(id1) as SharedParameterElement;

            if (spe0 == null || spe1 == null)
            {
                return false;
            }

            if (spe0.Id == spe1.Id)
            {
                return false;
            }
            if (spe0.Name != spe1.Name)
            {
                return false;
            }

            InternalDefinition iDefinition0 = spe0.GetDefinition() as InternalDefinition;
            InternalDefinition iDefinition1 = spe1.GetDefinition() as InternalDefinition;

            // Group and data type must both match; e.g. a length and a text parameter with the
            // same name are kept apart.
            if(iDefinition0.GetGroupTypeId() != iDefinition1.GetGroupTypeId())
            {
                return false;
            }
            if(iDefinition0.GetDataType() != iDefinition1.GetDataType())
            {
                return false;
            }


            if (doc.ParameterBindings.Contains(iDefinition0) && doc.ParameterBindings.Contains(iDefinition1))
            {
                ElementBinding eb0 = doc.ParameterBindings[iDefinition0] as ElementBinding;
                ElementBinding eb1 = doc.ParameterBindings[iDefinition1] as ElementBinding;
                if (eb0 != null && eb1 != null)
                {
                    if ((eb0 is InstanceBinding) && (eb1 is InstanceBinding) ||
                          (eb0 is TypeBinding) && (eb1 is TypeBinding))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }

            return false;


        }

        // A method to convert 'View' to 'ElementId' class, a type required in Converter generic
        private static ElementId ViewConvertToElementId(View view)
        {
            return view.Id;
        }

        /// <summary>
        /// Copies elements from one document into another in a single transaction. A duplicate type
        /// names handler and a failure preprocessor suppress the duplicate-type prompts and
        /// warnings, so the commit goes through. The returned map is empty unless
        /// findMatchingElements is set.
        /// </summary>
        private static Dictionary<ElementId,ElementId> DuplicateElementsAcrossDocuments(Document fromDocument, ICollection<ElementId> elementIds, Document toDocument,
            bool findMatchingElements)
        {
            Dictionary<ElementId, ElementId> result = new Dictionary<ElementId, ElementId>();

            //Duplicate elements.
            ICollection<ElementId> duplicatedElementIds;
            using (Transaction transaction = new Transaction(toDocument, "Duplicate elements"))
            {
                transaction.Start();

                //Configure the options to handle duplicate types.
                CopyPasteOptions options = new CopyPasteOptions();
                // The handler makes copied elements adopt existing types of the same name in the
                // target instead of asking the user.
                options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());

                //Duplicate the source elements and let them adopt and make use of any existing duplicate types.
                duplicatedElementIds = ElementTransformUtils.CopyElements(fromDocument, elementIds, toDocument, Transform.Identity, options);



                // Ignore warnings that allow the transaction to be committed.
                FailureHandlingOptions failureOptions = transaction.GetFailureHandlingOptions();
                failureOptions.SetFailuresPreprocessor(new HidePasteDuplicateTypesPreprocessor());

                transaction.Commit(failureOptions);
            }

            //Find elements with matching name.
            if (findMatchingElements)
            {
                // Source and copied elements are paired by name. Elements with empty names are
                // left out, and because Dictionary.Add is used, two elements with the same name in
                // either list throw.
                Dictionary<string, ElementId> fromDocumentNames = new Dictionary<string, ElementId>();
                foreach (ElementId elementId in elementIds)
                {
                    string name = fromDocument.GetElement(elementId).Name;
                    if (!string.IsNullOrEmpty(name))
                    {
                        fromDocumentNames.Add(name, elementId);
                    }
                }

                Dictionary<string, ElementId> toDocumentNames = new Dictionary<string, ElementId>();
                foreach (ElementId duplicatedElementId in duplicatedElementIds)
                {
                    string name = toDocument.GetElement(duplicatedElementId).Name;
                    if (!string.IsNullOrEmpty(name))
                    {
                        toDocumentNames.Add(name, duplicatedElementId);
                    }
                }

                foreach (string key in fromDocumentNames.Keys)
                {
                    ElementId matchingElementId;
                    // A source name with no copied element of that name has no entry in the
                    // result.
                    if (toDocumentNames.TryGetValue(key, out matchingElementId))
                    {
                        result.Add(fromDocumentNames[key], matchingElementId);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Points Revit's shared parameter file setting at the requested file. Paths are compared
        /// ignoring case, so 'C:\\P.txt' equals 'c:\\p.txt', and only a notice is shown. When
        /// another file is set the user must confirm the switch; when the setting is blank it
        /// changes at once. Always returns true, including when the user declines.
        /// </summary>
        public bool importParameterFile(InsertRequestEventArgs e)
        {
            string oldFile = this._doc.Application.SharedParametersFilename;
            string newfile = e.FullFilename;
            if (oldFile.ToLower() == newfile.ToLower())
            {
                MessageBox.Show("Revit already uses the parameter file you are trying to assign to Revit: " + oldFile ,"Parameter file already in use", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                if (this._doc.Application.SharedParametersFilename.Trim() != "")
                {
                    if (MessageBox.Show("Revit now uses the parameter file:" + "\n" + oldFile + "\n\n" + "Do you want to assign Revit to instead use the file:" + "\n" + newfile, "Assign parameter file", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        this._doc.Application.SharedParametersFilename = e.FullFilename;
                    }
                }
                else
                {
                    this._doc.Application.SharedParametersFilename = e.FullFilename;
                }
            }
            return true;
        }

        /// <summary>
        /// Exports the document to IFC by the first available route. It tries the override UI
        /// wrapper, then the standard UI wrapper, each skipped when it raises
        /// FileNotFoundException. The last route is the built-in exporter, after the user picks a
        /// target in a save dialog.
        /// </summary>
        private bool ExportIFC(InsertRequestEventArgs e)
        {
            bool success = true;
            try
            {
                success = IFCExportUIOverrideWrapper.DoIFCExport(_uiDoc.Application, e.FullFilename);
            }
            catch (FileNotFoundException)
            {
                try
                {
                    success = IFCExportUIWrapper.DoIFCExport(_uiDoc.Application, e.FullFilename);
                }
                catch (FileNotFoundException)
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.AddExtension = true;
                    dlg.DefaultExt = "ifc";
                    dlg.Filter = "IFC(*.ifc)|*.ifc";
                    // The dialog starts from the document's PathName, which is empty for a model
                    // never saved.
                    dlg.InitialDirectory = this._doc.PathName;
                    if (dlg.ShowDialog() == true)
                    {
                        try
                        {
                            IFCExportOptions ifcOptions = new IFCExportOptions();
                            // An existing request file is passed as the user-defined property set
                            // file; otherwise the export uses default options.
                            if (File.Exists(e.FullFilename))
                            {
                                ifcOptions.AddOption("ExportUserDefinedPsets", "true");

                                ifcOptions.AddOption("ExportUserDefinedPsetsFileName", e.FullFilename);
                            }


                            string directory = Path.GetDirectoryName(dlg.FileName);
                            string fileName = Path.GetFileName(dlg.FileName);
                            // Document.Export runs inside a transaction here and its result is
                            // returned. A cancelled dialog or an export exception leads to false.
                            using (Transaction t = new Transaction(this._doc, "IFC export"))
                            {
                                t.Start();
                                success = this._doc.Export(directory, fileName, ifcOptions);
                                t.Commit();
                            }

                            return success;
                        }
                        catch (Exception)
                        {
                        }
                    }


                }
            }
            return false;
        }

        /// <summary>
        /// Roof counterpart of insertSystemFamilyFloor, with the same naming, layer, material,
        /// hatch and parameter steps and a roof-type assignment in update mode. A new type is
        /// duplicated from the last roof type whose family name contains 'basic' in any letter
        /// case.
        /// </summary>
        public bool insertSystemFamilyRoof(InsertRequestEventArgs e)
        {
            bool success = false;
            List<SupplierDataset.SubItemsRow> subitems = Helpers.GetAllSubItems(this._supplierDataset, e.ItemGUID);

            {
                var subitemsquantities = Helpers.GetSubItemsFinalValues(this._supplierDataset,
                                    this._solritiaDataset,
                                    subitems, e.ItemGUID);

                using (Transaction t = new Transaction(_doc, "inserting family"))
                {

                    t.Start();

                    List<RoofType> roofTypes = new FilteredElementCollector(this._doc)
                                .OfClass(typeof(RoofType)).Cast<RoofType>().ToList();

                    RoofType roofTypeToModify = null;

                    string typename = e.TypeName;
                    //suffix
                    if (e.PropertyValueInfos.ContainsKey("solritia_typenamepostfix"))
                    {
                        string typenametemplate = e.PropertyValueInfos["solritia_typenamepostfix"].FinalValue;
                        foreach (PropertyValueInfo pvi in e.PropertyValueInfos.Values)
                        {
                            typenametemplate = typenametemplate.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                        }

                        typename += typenametemplate;
                    }
                    //suffix

                    CommonUtilsUI.ReplaceProhibitedCharactersInTypeName_ShowMessage(ref typename);

                    // Exact, case-sensitive match; the last equal name wins, as for floors.
                    foreach(RoofType rt in roofTypes)
                    {
                        if(rt.Name == typename )
                        {
                            roofTypeToModify = rt;
                        }
                    }

                    if(roofTypeToModify == null)
                    {
                        RoofType defaultRoofTypeToDuplicate = null;
                        foreach (RoofType rt in roofTypes)
                        {
                            // The loop has no break, so among several basic roof types the last in
                            // collector order becomes the template.
                            if (rt.FamilyName.ToLower().Contains("basic"))
                            {
                                defaultRoofTypeToDuplicate = rt;
                            }
                        }
                        roofTypeToModify = defaultRoofTypeToDuplicate.Duplicate(typename) as RoofType;

                        CompoundStructure structure = roofTypeToModify.GetCompoundStructure();
                        if (structure == null)
                        {
                            MessageBox.Show("Error: compoundstructure is null");
                        }
                        IList<CompoundStructureLayer> layers = structure.GetLayers();
                        // The template's layers are discarded; the new structure holds one layer
                        // per sub-item in sub-item order.
                        layers.Clear();
                        for (int i = 0; i < subitems.Count; i++)
                        {
                            CompoundStructureLayer l = new CompoundStructureLayer();
                            SupplierDataset.SubItemsRow si = subitems[i];

                            string primaryitemguid = si.ItemGUID;
                            Dictionary<string, SupplierDataset.PropertyValuesRow> propertyvalues =
                                        Helpers.GetPropertyValuesByName(this._supplierDataset, primaryitemguid);

                            // Same parsing as for floors: comma decimals are accepted, e.g. '0,15'
                            // becomes 0.15.
                            double subItemQuantity = double.Parse(subitemsquantities[si.GUID].Quantity.Replace(',', '.'),
                                    System.Globalization.CultureInfo.InvariantCulture);

                            SupplierDataset.ItemsRow primaryitem = this._supplierDataset.Items.FindByGUID(primaryitemguid);
                            double unitfactor = 1;
                            if (!primaryitem.IsUnitGUIDNull())
                            {
                                string unitguid = primaryitem.UnitGUID;
                                unitfactor = double.Parse(this._solritiaDataset.Units.FindByGUID(unitguid).Factor.Replace(',', '.'),
                                    System.Globalization.CultureInfo.InvariantCulture);
                            }

                            // The width is 3.2808399 times quantity over unit factor, clamped to
                            // at least 0.00262467192 ft and set to zero for membrane layers just
                            // below; e.g. quantity 0.15 with factor 1 gives about 0.492 ft.
                            l.Width = 3.2808399 * subItemQuantity / unitfactor;

                            if (l.Width < 0.00262467192)
                            {
                                l.Width = 0.00262467192;
                            }

                            List<List<PropertyValueInfo>> propertyinfosList = Helpers.GetPropertyValuesWithInfo(_supplierDataset, _solritiaDataset,
                                primaryitem.GUID);

                            Dictionary<string, string> propvalues = new Dictionary<string, string>();
                            foreach (var pt in propertyinfosList)
                            {
                                foreach (PropertyValueInfo pvinfo in pt)
                                {
                                    if (!propvalues.ContainsKey(pvinfo.PropertyName))
                                    {
                                        propvalues.Add(pvinfo.PropertyName, pvinfo.FinalValue);
                                    }
                                }
                            }

                            MaterialFunctionAssignment mfa = MaterialFunctionAssignment.Structure;
                            if (propvalues.ContainsKey("RevitMaterialFunction"))
                            {
                                // A value that does not parse sets the function to the enum's zero
                                // value, as in the floor version.
                                Enum.TryParse<MaterialFunctionAssignment>(propvalues["RevitMaterialFunction"], out mfa);
                            }
                            l.Function = mfa;

                            if (l.Function == MaterialFunctionAssignment.Membrane)
                            {
                                l.Width = 0;
                            }

                            if ((primaryitem.IsMaterialGUIDNull() == false && primaryitem.MaterialGUID != "") ||
                                (subitemsquantities[si.GUID].MaterialGUID != ""))
                            {
                                if (primaryitem.IsMaterialGUIDNull())
                                {
                                    primaryitem.MaterialGUID = "";
                                }

                                string materialguid = primaryitem.MaterialGUID;
                                // The sub-item's non-empty material GUID takes precedence over the
                                // primary item's.
                                if (subitemsquantities[si.GUID].MaterialGUID != "")
                                {
                                    materialguid = subitemsquantities[si.GUID].MaterialGUID;
                                }
                                SupplierDataset.MaterialsRow mr = this._supplierDataset.Materials.FindByGUID(materialguid);

                                string materialname = primaryitem.Name;

                                List<Material> allmaterials = new FilteredElementCollector(this._doc)
                                    .OfClass(typeof(Material)).Cast<Material>().ToList();

                                string materialcolor = "";
                                if (!mr.IsColorNull())
                                {
                                    materialcolor = mr.Color;
                                }

                                PropertyValueInfo colorproperty = null;
                                if (propertyvalues.ContainsKey("ColorPropertyName"))
                                {
                                    SupplierDataset.PropertyValuesRow pr = propertyvalues["ColorPropertyName"];
                                    if (!pr.IsValueNull())
                                    {
                                        string colorpropertyname = pr.Value;
                                        if (e.PropertyValueInfos.ContainsKey(colorpropertyname))
                                        {
                                            colorproperty = e.PropertyValueInfos[colorpropertyname];
                                        }
                                    }
                                }

                                string newmaterialname = materialname;
                                if (colorproperty != null)
                                {
                                    newmaterialname = newmaterialname + " " + colorproperty.FinalValue;
                                }

                                PropertyValueInfo crosssectionH = null;
                                if (e.PropertyValueInfos.ContainsKey("RevitHatchDistribution"))
                                {
                                    crosssectionH = e.PropertyValueInfos["RevitHatchDistribution"];
                                    newmaterialname = newmaterialname + " h=" + crosssectionH.FinalValue + crosssectionH.UnitName;
                                }

                                PropertyValueInfo crosssectionW = null;
                                if (e.PropertyValueInfos.ContainsKey("RevitHatchDistributionHorizontal"))
                                {
                                    crosssectionW = e.PropertyValueInfos["RevitHatchDistributionHorizontal"];
                                    newmaterialname = newmaterialname + " w=" + crosssectionW.FinalValue + crosssectionW.UnitName;
                                }

                                // Lookup is case-insensitive on the composed name, so roofs,
                                // floors and walls built from the same item, colour and hatch
                                // share one material.
                                Material materialtocreateorsettings = null;
                                foreach (Material material_ in allmaterials)
                                {
                                    if (material_.Name.ToLower() == newmaterialname.ToLower())
                                    {
                                        materialtocreateorsettings = material_;
                                        break;
                                    }
                                }

                                if (materialtocreateorsettings == null)
                                {
                                    // A new material is a copy of the first material in the
                                    // document, then recoloured and optionally hatched.
                                    materialtocreateorsettings = allmaterials.First().Duplicate(newmaterialname);
                                    byte r = 100, g = 100, b = 100;

                                    if (colorproperty != null)
                                    {
                                        if (colorproperty.ValueListGUID != "")
                                        {
                                            foreach (SupplierDataset.ValueListValuesRow vlvr in this._supplierDataset.ValueListValues)
                                            {
                                                if (!vlvr.IsValueNull())
                                                {
                                                    if (vlvr.Value == colorproperty.FinalValue
                                                        ||
                                                        vlvr.Value.StartsWith(colorproperty.FinalValue + "|"))
                                                    {
                                                        if (!vlvr.IsDataNull())
                                                        {
                                                            materialcolor = vlvr.Data;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            materialcolor = colorproperty.FinalValue;
                                        }
                                    }
                                    // Same 'r,g,b' rule as for floors: any other shape stays grey
                                    // 100,100,100, and unparsable parts become 0.
                                    string[] rgbs = materialcolor.Split(',');
                                    if (rgbs.Length == 3)
                                    {
                                        byte.TryParse(rgbs[0], out r);
                                        byte.TryParse(rgbs[1], out g);
                                        byte.TryParse(rgbs[2], out b);
                                    }
                                    materialtocreateorsettings.Color = new Color(r, g, b);


                                    // The roof hatch follows the floor rules: a spacing that fails
                                    // to parse stays 0 and adds no line set.
                                    if (crosssectionH != null)
                                    {
                                        double unitFactor = 0;
                                        double.TryParse(crosssectionH.FinalValue.Replace(',', '.'),
                                            NumberStyles.Any,
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            out unitFactor);

                                        double crosssectionHValue = 0;
                                        if (crosssectionW != null)
                                        {
                                            double.TryParse(crosssectionW.FinalValue.Replace(',', '.'),
                                                NumberStyles.Any,
                                                System.Globalization.CultureInfo.InvariantCulture,
                                                out crosssectionHValue);
                                        }

                                        FillPattern newpattern = new FillPattern("HorPanel " + newmaterialname, FillPatternTarget.Model, FillPatternHostOrientation.ToView);
                                        List<FillGrid> fillGridList = new List<FillGrid>();

                                        if (unitFactor != 0)
                                        {
                                            FillGrid fillgrid = new FillGrid();
                                            fillgrid.Angle = 0;
                                            fillgrid.Offset = 3.2808399 * unitFactor / crosssectionH.UnitFactor;
                                            fillgrid.Shift = 0;

                                            fillGridList.Add(fillgrid);
                                        }
                                        if (crosssectionHValue != 0)
                                        {
                                            FillGrid fillgrid = new FillGrid();
                                            fillgrid.Angle = Math.PI / 2;
                                            fillgrid.Offset = 3.2808399 * crosssectionHValue / crosssectionW.UnitFactor;
                                            fillgrid.Shift = 0;

                                            fillGridList.Add(fillgrid);
                                        }

                                        newpattern.SetFillGrids(fillGridList);
                                        FillPatternElement patternElement = FillPatternElement.Create(this._doc, newpattern);

                                        materialtocreateorsettings.SurfaceForegroundPatternId = patternElement.Id;
                                    }
                                }

                                l.MaterialId = materialtocreateorsettings.Id;
                            }

                            layers.Add(l);
                        }

                        structure.SetLayers(layers);
                        // The rebuilt structure is written back to the new roof type before
                        // parameters are added and set.
                        roofTypeToModify.SetCompoundStructure(structure);

                        foreach (KeyValuePair<string, PropertyValueInfo> pvi in e.PropertyValueInfos)
                        {
                            if (pvi.Value.PropertyValueRow.IsProjectProperty && !hasTypeParameter(roofTypeToModify, pvi.Value.PropertyName))
                            {

                                ParamType parametertype = ParamType.Text;
                                ForgeTypeId parametergroup = GroupTypeId.Data;
                                getRevitParameterTypeAndGroup(ref parametertype, ref parametergroup);

                                createProjectParameter(pvi.Value.PropertyName, parametertype, parametergroup);
                            }
                        }

                        setSystemFamilyTypeParametersValues(roofTypeToModify, e.PropertyValueInfos);
                    }

                    try
                    {
                        t.Commit();
                    }
                    catch (Autodesk.Revit.Exceptions.InternalException ie)
                    {
                        MessageBox.Show("Revit internal exception has occurred. Make sure you have installed the latest Revit Update Releases (Update Release 4 or later required)",
                            "Revit internal error", MessageBoxButton.OK, MessageBoxImage.Error);
                        CommonHelpers.WriteLogLine(ie.Message, true);
                    }

                    // Update mode retypes a selected roof of any RoofBase kind and stores the
                    // schema entity; without it the roof type is posted for placement.
                    if (e.UpdateMode && e.SelectedObjectIdLong != 0)
                    {
                        SchemaDbObject sdo = SchemaDbObject.CreateSupplierItemSchema(e);
                        RoofBase elementtoupdate = _doc.GetElement(new ElementId(e.SelectedObjectIdLong)) as RoofBase;

                        if (elementtoupdate != null)
                        {
                            using (Transaction updateTransaction = new Transaction(_doc, "set roof type and entity"))
                            {
                                updateTransaction.Start();

                                elementtoupdate.RoofType = roofTypeToModify;
                                sdo.Save(elementtoupdate);

                                updateTransaction.Commit();
                            }
                        }
                    }
                    else
                    {
                        _commandData.Application.ActiveUIDocument.PostRequestForElementTypePlacement(roofTypeToModify);
                    }
                }

            }
            return success;
        }

        /// <summary>
        /// Wall counterpart of insertSystemFamilyFloor. A new type is duplicated from the first
        /// wall type of kind Basic, and update mode retypes a selected wall. Unlike the floor and
        /// roof versions, hatch creation sits in a handler that discards errors. A material whose
        /// hatch spacings both come out zero gets the document's first solid fill pattern.
        /// </summary>
        public bool insertSystemFamilyWall(InsertRequestEventArgs e)
        {
            bool success = false;
            List<SupplierDataset.SubItemsRow> subitems = Helpers.GetAllSubItems(this._supplierDataset, e.ItemGUID);

            {
                var subitemsquantities = Helpers.GetSubItemsFinalValues(this._supplierDataset,
                                    this._solritiaDataset, 
                                    subitems, e.ItemGUID);

                using (Transaction t = new Transaction(_doc, "inserting family"))
                {

                    t.Start();

                    IList<WallType> walltypes = new FilteredElementCollector(this._doc)
                                .OfClass(typeof(WallType)).Cast<WallType>().ToList();

                    WallType walltypetomodify = null;



                    string typename = e.TypeName;
                    //suffix
                    if (e.PropertyValueInfos.ContainsKey("solritia_typenamepostfix"))
                    {
                        string typenametemplate = e.PropertyValueInfos["solritia_typenamepostfix"].FinalValue;
                        foreach (PropertyValueInfo pvi in e.PropertyValueInfos.Values)
                        {
                            typenametemplate = typenametemplate.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                        }

                        typename += typenametemplate;
                    }
                    //suffix

                    CommonUtilsUI.ReplaceProhibitedCharactersInTypeName_ShowMessage(ref typename);

                    // Exact, case-sensitive match against all wall types, including curtain and
                    // stacked ones; the last match wins.
                    foreach (WallType wt in walltypes)
                    {
                        if (wt.Name  == typename)
                        {
                            walltypetomodify = wt;
                        }
                    }

                    if (walltypetomodify == null)
                    {
                        WallType standardWallType = null;
                        foreach (WallType wt in walltypes)
                        {
                            // The first wall type of kind Basic in collector order is the
                            // template; the break stops at it.
                            if (wt.Kind == WallKind.Basic)
                            {
                                standardWallType = wt;
                                break;
                            }
                        }

                        walltypetomodify = standardWallType.Duplicate(typename) as WallType;

                        CompoundStructure structure = walltypetomodify.GetCompoundStructure();
                        if (structure == null)
                        {
                            MessageBox.Show("Error: compoundstructure is null");
                        }
                        // The template's layers are cleared, so the new wall's layer order follows
                        // the sub-item order exactly.
                        IList<CompoundStructureLayer> layers = structure.GetLayers();
                        layers.Clear();
                        for (int i = 0; i < subitems.Count; i++)
                        {
                            CompoundStructureLayer l = new CompoundStructureLayer();
                            SupplierDataset.SubItemsRow si = subitems[i];

                            string primaryitemguid = si.ItemGUID;
                            Dictionary<string, SupplierDataset.PropertyValuesRow> propertyvalues =
                                        Helpers.GetPropertyValuesByName(this._supplierDataset, primaryitemguid);

                            double subItemQuantity = double.Parse(subitemsquantities[si.GUID].Quantity.Replace(',', '.'),
                                    System.Globalization.CultureInfo.InvariantCulture);

                            SupplierDataset.ItemsRow primaryitem = this._supplierDataset.Items.FindByGUID(primaryitemguid);
                            double unitfactor = 1;
                            if (!primaryitem.IsUnitGUIDNull())
                            {
                                string unitguid = primaryitem.UnitGUID;
                                unitfactor = double.Parse(this._solritiaDataset.Units.FindByGUID(unitguid).Factor.Replace(',', '.'),
                                    System.Globalization.CultureInfo.InvariantCulture);
                            }

                            // Same width rule as for floors and roofs; e.g. quantity 0.1 with
                            // factor 1 gives about 0.328 ft, while 0.0005 is raised to
                            // 0.00262467192 ft.
                            l.Width = 3.2808399 * subItemQuantity / unitfactor;

                            if (l.Width < 0.00262467192)
                            {
                                l.Width = 0.00262467192;
                            }

                            List<List<PropertyValueInfo>> propertyinfosList = Helpers.GetPropertyValuesWithInfo(_supplierDataset, _solritiaDataset,
                                primaryitem.GUID);

                            Dictionary<string, string> propvalues = new Dictionary<string, string>();
                            foreach (var pt in propertyinfosList)
                            {
                                foreach (PropertyValueInfo pvinfo in pt)
                                {
                                    if (!propvalues.ContainsKey(pvinfo.PropertyName))
                                    {
                                        propvalues.Add(pvinfo.PropertyName, pvinfo.FinalValue);
                                    }
                                }
                            }

                            // Function parsing and the membrane zero-width rule match the floor
                            // version.
                            MaterialFunctionAssignment mfa = MaterialFunctionAssignment.Structure;
                            if (propvalues.ContainsKey("RevitMaterialFunction"))
                            {
                                Enum.TryParse<MaterialFunctionAssignment>(propvalues["RevitMaterialFunction"], out mfa);
                            }
                            l.Function = mfa; 

                            if (l.Function == MaterialFunctionAssignment.Membrane)
                            {
                                l.Width = 0;
                            }

                            if ((primaryitem.IsMaterialGUIDNull() == false && primaryitem.MaterialGUID != "") ||
                                (subitemsquantities[si.GUID].MaterialGUID != ""))
                            {
                                if (primaryitem.IsMaterialGUIDNull())
                                {
                                    primaryitem.MaterialGUID = "";
                                }

                                string materialguid = primaryitem.MaterialGUID;
                                // The sub-item quantity's material GUID, when set, replaces the
                                // item's material.
                                if (subitemsquantities[si.GUID].MaterialGUID != "")
                                {
                                    materialguid = subitemsquantities[si.GUID].MaterialGUID;
                                }
                                SupplierDataset.MaterialsRow mr = this._supplierDataset.Materials.FindByGUID(materialguid);

                                string materialname = primaryitem.Name;


                                List<Material> allmaterials = new FilteredElementCollector(this._doc)
                                    .OfClass(typeof(Material)).Cast<Material>().ToList();


                                string materialcolor = "";
                                if (!mr.IsColorNull())
                                {
                                    materialcolor = mr.Color;
                                }

                                PropertyValueInfo colorproperty = null;
                                if (propertyvalues.ContainsKey("ColorPropertyName"))
                                {
                                    SupplierDataset.PropertyValuesRow pr = propertyvalues["ColorPropertyName"];
                                    if (!pr.IsValueNull())
                                    {
                                        string colorpropertyname = pr.Value;
                                        if (e.PropertyValueInfos.ContainsKey(colorpropertyname))
                                        {
                                            colorproperty = e.PropertyValueInfos[colorpropertyname];
                                        }
                                    }
                                }

                                string newmaterialname = materialname;
                                if (colorproperty != null)
                                {
                                    newmaterialname = newmaterialname + " " + colorproperty.FinalValue;
                                }

                                PropertyValueInfo crosssectionHorizontal = null;
                                if (e.PropertyValueInfos.ContainsKey("RevitHatchDistribution"))
                                {
                                    crosssectionHorizontal = e.PropertyValueInfos["RevitHatchDistribution"];
                                    newmaterialname = newmaterialname + " h=" + crosssectionHorizontal.FinalValue + crosssectionHorizontal.UnitName;
                                }

                                PropertyValueInfo crosssectionVertical = null;
                                if (e.PropertyValueInfos.ContainsKey("RevitHatchDistributionHorizontal"))
                                {
                                    crosssectionVertical = e.PropertyValueInfos["RevitHatchDistributionHorizontal"];
                                    newmaterialname = newmaterialname + " w=" + crosssectionVertical.FinalValue + crosssectionVertical.UnitName;
                                }

                                Material materialtocreateorsettings = null;
                                foreach (Material material_ in allmaterials)
                                {
                                    if (material_.Name.ToLower() == newmaterialname.ToLower())
                                    {
                                        materialtocreateorsettings = material_;
                                        break;
                                    }
                                }

                                if (materialtocreateorsettings == null)
                                {
                                    // New wall materials also start as a copy of the first
                                    // material in the document.
                                    materialtocreateorsettings = allmaterials.First().Duplicate(newmaterialname);
                                    byte r = 100, g = 100, b = 100;

                                    if (colorproperty != null)
                                    {
                                        if (colorproperty.ValueListGUID != "")
                                        {
                                            foreach (SupplierDataset.ValueListValuesRow vlvr in this._supplierDataset.ValueListValues)
                                            {
                                                if (!vlvr.IsValueNull())
                                                {
                                                    if (vlvr.Value == colorproperty.FinalValue
                                                        ||
                                                        vlvr.Value.StartsWith(colorproperty.FinalValue + "|"))
                                                    {
                                                        if (!vlvr.IsDataNull())
                                                        {
                                                            materialcolor = vlvr.Data;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            materialcolor = colorproperty.FinalValue;
                                        }
                                    }
                                    // Same 'r,g,b' parsing; e.g. '10,20' has two parts and keeps
                                    // the grey default.
                                    string[] rgbs = materialcolor.Split(',');
                                    if (rgbs.Length == 3)
                                    {
                                        byte.TryParse(rgbs[0], out r);
                                        byte.TryParse(rgbs[1], out g);
                                        byte.TryParse(rgbs[2], out b);
                                    }
                                    materialtocreateorsettings.Color = new Color(r, g, b);


                                    if (crosssectionHorizontal != null)
                                    {
                                        // Any error during hatch creation is caught and ignored,
                                        // leaving the new material with its colour and the surface
                                        // pattern copied from the template material.
                                        try
                                        {
                                            double unitFactor = 0;
                                            double.TryParse(crosssectionHorizontal.FinalValue.Replace(',', '.'),
                                                NumberStyles.Any,
                                                System.Globalization.CultureInfo.InvariantCulture,
                                                out unitFactor);

                                            double crosssectionHorizontalValue = 0;
                                            if (crosssectionVertical != null)
                                            {
                                                double.TryParse(crosssectionVertical.FinalValue.Replace(',', '.'),
                                                    NumberStyles.Any,
                                                    System.Globalization.CultureInfo.InvariantCulture,
                                                    out crosssectionHorizontalValue);

                                            }


                                            FillPattern newpattern = new FillPattern("HorPanel " + newmaterialname, FillPatternTarget.Model, FillPatternHostOrientation.ToView);
                                            List<FillGrid> fillGridList = new List<FillGrid>();

                                            if (unitFactor != 0)
                                            {
                                                FillGrid fillgridExt = new FillGrid();
                                                fillgridExt.Angle = 0;
                                                fillgridExt.Offset = 3.2808399 * unitFactor / crosssectionHorizontal.UnitFactor;
                                                fillgridExt.Shift = 0;

                                                fillGridList.Add(fillgridExt);
                                            }
                                            if (crosssectionHorizontalValue != 0)
                                            {
                                                FillGrid fillgridExt = new FillGrid();
                                                fillgridExt.Angle = Math.PI / 2;
                                                fillgridExt.Offset = 3.2808399 * crosssectionHorizontalValue / crosssectionVertical.UnitFactor;
                                                fillgridExt.Shift = 0;

                                                fillGridList.Add(fillgridExt);
                                            }

                                            FillPatternElement patternElement;
                                            // With no grid lines, the first solid fill pattern in
                                            // the document is used instead of an empty pattern.
                                            // First throws when the document has none, and the
                                            // surrounding catch absorbs that.
                                            if (fillGridList.Count == 0)
                                            {
                                                FilteredElementCollector collectorFillPatterns = new FilteredElementCollector(_doc);

                                                patternElement = collectorFillPatterns.OfClass(typeof(FillPatternElement))
                                                    .Cast<FillPatternElement>()
                                                    .First((pattern) => { return pattern.GetFillPattern().IsSolidFill; });
                                            }
                                            else
                                            {
                                                newpattern.SetFillGrids(fillGridList);
                                                patternElement = FillPatternElement.Create(this._doc, newpattern);

                                            }

                                            materialtocreateorsettings.SurfaceForegroundPatternId = patternElement.Id;
                                        }
                                        catch(Exception)
                                        {
                                        }
                                    }

                                }

                                // The layer points at the reused or newly created material by id.
                                l.MaterialId = materialtocreateorsettings.Id;
                            }

                            layers.Add(l);
                        }

                        structure.SetLayers(layers);
                        walltypetomodify.SetCompoundStructure(structure);

                        // Project properties missing on the new wall type become project
                        // parameters, created as for floors.
                        foreach (KeyValuePair<string, PropertyValueInfo> pvi in e.PropertyValueInfos)
                        {
                            if (pvi.Value.PropertyValueRow.IsProjectProperty && 
                                !hasTypeParameter(walltypetomodify, pvi.Value.PropertyName))
                            {

                                ParamType parametertype = ParamType.Text;
                                ForgeTypeId parametergroup = GroupTypeId.Data;
                                getRevitParameterTypeAndGroup(ref parametertype, ref parametergroup);

                                createProjectParameter(pvi.Value.PropertyName, parametertype, parametergroup);
                            }
                        }

                        // Type values are set only on a newly created wall type; a reused type
                        // keeps its values.
                        setSystemFamilyTypeParametersValues(walltypetomodify, e.PropertyValueInfos);
                    }

                    try
                    {
                        t.Commit();
                    }
                    catch (Autodesk.Revit.Exceptions.InternalException ie)
                    {
                        MessageBox.Show("Revit internal exception has occurred. " +
                            "Make sure you have installed the latest Revit Update Releases (Update Release 4 or later required)", 
                            "Revit internal error", MessageBoxButton.OK, MessageBoxImage.Error);
                        CommonHelpers.WriteLogLine(ie.Message, true);
                    }

                    // Update mode retypes a selected wall and stores the schema entity. A selected
                    // element that is not a wall is ignored, and no placement is posted then.
                    if (e.UpdateMode && e.SelectedObjectIdLong != 0)
                    {
                        SchemaDbObject sdo = SchemaDbObject.CreateSupplierItemSchema(e);
                        Wall wtoupdate = _doc.GetElement(new ElementId(e.SelectedObjectIdLong)) as Wall;

                        if (wtoupdate != null)
                        {
                            using (Transaction updateTransaction = new Transaction(_doc, "set wall type and entity"))
                            {
                                updateTransaction.Start();

                                wtoupdate.WallType = walltypetomodify;

                                sdo.Save(wtoupdate);

                                updateTransaction.Commit();
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the wall type is posted for interactive placement in the
                        // active UI document.
                        _commandData.Application.ActiveUIDocument.PostRequestForElementTypePlacement(walltypetomodify);
                    }
                }
            }
            return success;
        }
    }
}
