/*
 * Tests a Revit add-in inside one shared Revit session. The static Session class writes a
 * temporary data folder with supplier SUP1 and a unit dataset, starts the add-in's
 * ApplicationClass by reflection and raises Idling once. Every test class derives from RevitTest,
 * whose constructor builds a fresh active project and empties the add-in's ProcessActions queue.
 * Tests then reach the add-in through reflection into non-public members, posted commands,
 * availability classes and RaiseIdling, checking results only after the idle has run. Parallel
 * runs are switched off because all tests share the static session, its folder and that queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BriteRia;
using ElreRia;
using ProdLib_Common;
using ProdLibExtensibleStorage;
using Xunit;
using static ProdLib_Common.ConstsAndEnums;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Revit.Tests
{
    /// <summary>
    /// One Revit session for all tests, as Revit runs the add-in: the data folder holds supplier SUP1 (a wall
    /// item of two layers, and this assembly as its annotate extension); ApplicationClass is started and Revit
    /// idles once with no document open, which registers the libraries pane.
    /// </summary>
    static class Session
    {
        /// <summary>
        /// The GUID suffix gives each test run its own folder, so files from another run are never
        /// read.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "RevitTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every reflective lookup below (ApplicationClass, command and availability classes)
        /// resolves types in this assembly.
        /// </summary>
        public static readonly Assembly AddIn = typeof(ElementUpdater).Assembly;
        public static readonly Application App = new Application("2025");
        public static readonly UIControlledApplication Controlled = new UIControlledApplication(App, new AddInId(Guid.NewGuid()));
        /// <summary>
        /// Commands, idle events and document activation all go through the same application the
        /// add-in was started with.
        /// </summary>
        public static readonly UIApplication UI = Controlled.UIApplication;

        /// <summary>
        /// Runs once, before the first use of Session; the supplier files and unit dataset are
        /// written before OnStartup so the add-in finds them when it starts.
        /// </summary>
        static Session()
        {
            // The add-in watches the user's Settings.xml; other test assemblies that run meanwhile write the real one.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataFolder, "user"));
            string supplier = Path.Combine(DataFolder, "Suppliers", "SUP1");
            Directory.CreateDirectory(Path.Combine(supplier, "Files"));
            // The supplier's annotate.dll is a copy of this test assembly, so the
            // AnnotateExtension class at the end of this file is the extension the add-in loads;
            // the name matches file F_ANNOTATE, which extension X1 points to.
            File.Copy(typeof(Session).Assembly.Location, Path.Combine(supplier, "Files", "annotate.dll"));
            // WALL1's sub-items are listed with index 2 before index 1, so the wall test can check
            // that layers follow Index and not XML order. BOARD has material M1 with colour
            // 200,10,10; FOIL has no material.
            File.WriteAllText(Path.Combine(supplier, "SupplierData.xml"),
                "<SupplierDataset><Supplier><GUID>SUP1</GUID><Name>Sup</Name></Supplier>" +
                "<Items><GUID>WALL1</GUID><Name>Wall</Name></Items>" +
                "<Items><GUID>BOARD</GUID><Name>Board</Name><UnitGUID>U_MM</UnitGUID><MaterialGUID>M1</MaterialGUID></Items>" +
                "<Items><GUID>FOIL</GUID><Name>Foil</Name><UnitGUID>U_MM</UnitGUID></Items>" +
                "<SubItems><GUID>S2</GUID><ParentGUID>WALL1</ParentGUID><ItemGUID>FOIL</ItemGUID><Index>2</Index><Quantity>0.2</Quantity></SubItems>" +
                "<SubItems><GUID>S1</GUID><ParentGUID>WALL1</ParentGUID><ItemGUID>BOARD</ItemGUID><Index>1</Index><Quantity>120</Quantity></SubItems>" +
                "<Materials><GUID>M1</GUID><Color>200,10,10</Color></Materials>" +
                "<Files><GUID>F_ANNOTATE</GUID><Filename>annotate.dll</Filename><FolderGUID></FolderGUID></Files>" +
                "<CADExtensions><GUID>X1</GUID><Name>AnnotateExtensionForRevit</Name><FileGUID>F_ANNOTATE</FileGUID></CADExtensions></SupplierDataset>");
            CommonHelpers.ForceDataFolderPath(DataFolder);
            // U_MM has factor 1000; in the wall test, BOARD's quantity of 120 becomes 120 / 1000 =
            // 0.12 m, which is 0.12 × 3.2808399 ≈ 0.3937 ft.
            File.WriteAllText(Helpers.GetSolriTiaDatasetPath(), "<SolriTiaDataset><Units><GUID>U_MM</GUID><Name>mm</Name><Factor>1000</Factor></Units></SolriTiaDataset>");

            // The nonPublic flag lets the add-in's class be created even if its constructor isn't
            // public; startup has to succeed, or every later test would run without the add-in.
            var application = (IExternalApplication)Activator.CreateInstance(AddIn.GetType("BriteRia.ApplicationClass", true), true);
            Assert.Equal(Result.Succeeded, application.OnStartup(Controlled));
            Controlled.RaiseIdling();
        }

        /// <summary>
        /// Read from the static field each time (GetValue(null)), so callers get the add-in's live
        /// queue, and Clear empties the add-in's own work list.
        /// </summary>
        public static Queue<ActionInformation> ProcessActions =>
            (Queue<ActionInformation>)AddIn.GetType("BriteRia.ApplicationClass", true).GetField("ProcessActions").GetValue(null);
    }

    /// <summary>Each test works in a new active project: two levels, a basic wall type, a material and a plan view.</summary>
    public abstract class RevitTest
    {
        protected readonly Document Doc;

        protected RevitTest()
        {
            // Re-forced for every test, so the add-in looks in this session's folder whatever an
            // earlier test set.
            CommonHelpers.ForceDataFolderPath(Session.DataFolder);
            // Setup elements are added with SetUpMode on and without a transaction; once it is
            // switched off below, tests wrap each change in Transact.
            Doc = new Document(Session.App, "Project") { SetUpMode = true };
            Doc.AddElement(new Level("Level 1", 0));
            var wallType = new WallType("Basic Wall", WallKind.Basic) { Name = "Generic" };
            // One structural layer of width 0.5 with no material.
            Doc.AddElement(wallType).SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(
                new[] { new CompoundStructureLayer(0.5, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId) }));
            Doc.AddElement(new Material("Default"));
            Doc.ActiveView = Doc.AddElement(new ViewPlan("Level 1"));
            Doc.SetUpMode = false;
            // The queue is cleared after activation, so assertions such as Assert.Single and
            // Assert.Empty see only the actions this test causes.
            Session.UI.ActivateDocument(Doc);
            Session.ProcessActions.Clear();
        }

        /// <summary>
        /// Writes a family file and loads it in a transaction, then returns the first symbol of the
        /// loaded family. The six-character suffix keeps repeated names from colliding in the
        /// shared data folder.
        /// </summary>
        protected FamilySymbol LoadFamily(string name, string content)
        {
            string rfa = Path.Combine(Session.DataFolder, name + Guid.NewGuid().ToString("N").Substring(0, 6) + ".rfa");
            File.WriteAllText(rfa, content);
            FamilySymbol symbol = null;
            Transact(() =>
            {
                Doc.LoadFamily(rfa, out Family family);
                symbol = (FamilySymbol)Doc.GetElement(family.GetFamilySymbolIds().First());
            });
            return symbol;
        }

        /// <summary>
        /// Commits only if the action returns; an exception leaves the using block, which disposes
        /// the transaction without committing it.
        /// </summary>
        protected void Transact(Action action)
        {
            using (var t = new Transaction(Doc, "test"))
            {
                t.Start();
                action();
                t.Commit();
            }
        }

        /// <summary>
        /// Places the instance at the origin in its own transaction, where the add-in's updater can
        /// react to it.
        /// </summary>
        protected FamilyInstance Place(FamilySymbol symbol)
        {
            FamilyInstance fi = null;
            Transact(() => fi = Doc.AddElement(new FamilyInstance(symbol, XYZ.Zero)));
            return fi;
        }

        /// <summary>
        /// Builds a supplier-item schema with no property values; 'editable' sets
        /// UpdateModeEnabled, which the Modify availability test depends on.
        /// </summary>
        protected static SchemaDbObject Schema(string supplier, string item, bool editable) =>
            SchemaDbObject.CreateSupplierItemSchema(new InsertRequestEventArgs
            {
                SupplierGUID = supplier,
                ItemGUID = item,
                UpdateModeEnabled = editable,
                PropertyValueInfos = new Dictionary<string, PropertyValueInfo>()
            });

        protected static object Create(string className) => Activator.CreateInstance(Session.AddIn.GetType(className, true), true);

        /// <summary>
        /// UnitFactor defaults to 1; the chair test passes 1000, so "600" ends up as 600 mm, that
        /// is 600 / 304.8 ft.
        /// </summary>
        protected static PropertyValueInfo Value(string name, string revitName, string value, double unitFactor = 1) =>
            new PropertyValueInfo { PropertyName = name, RevitPropertyName = revitName, FinalValue = value, UnitFactor = unitFactor, PropertyValueRow = new PropertyValuesRawData() };
    }

    public class InsertTests : RevitTest
    {
        /// <summary>
        /// The supplier command as it stands once its catalogue window is open; the catalogue's insert
        /// request reaches the handler the command joins to the window's OnInsertRequested.
        /// </summary>
        CommandClass OpenSupplierCommand()
        {
            var command = new CommandClass();
            command.SetCommandEntryPoint(new ExternalCommandData(Session.UI));
            command._supplierDataset = InsertEditTools.GetSupplierDataset("SUP1");
            command._prodlibdataset = new SolriTiaDataset();
            Assert.True(command._prodlibdataset.SafeReadXml(Helpers.GetSolriTiaDatasetPath(), ReadXmlExtension.Mode.CATCH_SILENT));
            AbstractCommandClass._currentCommandClassInstance = command;
            return command;
        }

        /// <summary>
        /// Calls the non-public handler directly with a null sender, the way the window's event
        /// would.
        /// </summary>
        static void CatalogueRequestsInsert(CommandClass command, InsertRequestEventArgs e) =>
            typeof(AbstractCommandClassForSupplier).GetMethod("queue_window_OnInsertRequested", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(command, new object[] { null, e });

        [Fact]
        public void IdlingInsertsAFamilyItemWithItsValuesAndStampsThePlacedInstance()
        {
            // An unrelated family is loaded first, so the end of the test can show that the schema
            // went only to the placed chair.
            FamilySymbol existing = LoadFamily("Other", "symbol;X\n");
            string rfa = Path.Combine(Session.DataFolder, "Chair.rfa");
            // The family declares type parameters Width and SolriTiaID and an instance parameter
            // Finish, with defaults that the insert must replace.
            File.WriteAllText(rfa, "symbol;Default\ntype;Double;Width;0.5\ntype;String;SolriTiaID;\ninstance;String;Finish;none\n");
            CommandClass command = OpenSupplierCommand();
            var request = new InsertRequestEventArgs
            {
                FullFilename = rfa, TypeName = "Chair 600", StructuralType = StructuralTypes.FAMILYINSTANCE, SetProperties = true,
                SupplierGUID = "SUP1", ItemGUID = "CHAIR1", ProdLibID = "PL-7",
                PropertyValueInfos = new Dictionary<string, PropertyValueInfo> { ["Width"] = Value("Width", "Width", "600", 1000), ["Finish"] = Value("Finish", "Finish", "Oak") }
            };

            // The handler only queues the insert; the idle performs it and posts exactly one type
            // for placement.
            CatalogueRequestsInsert(command, request);
            Session.Controlled.RaiseIdling();
            var symbol = (FamilySymbol)Doc.GetElement(Assert.Single(Session.UI.ActiveUIDocument.PostedPlacements).Id);
            Assert.Equal("Chair 600", symbol.Name);
            // Width "600" with factor 1000 is 0.6 m, or 600 / 304.8 ≈ 1.9685 ft, checked to 6
            // places.
            Assert.Equal(600 / 304.8, symbol.LookupParameter("Width").AsDouble(), 6);
            Assert.Equal("PL-7", symbol.LookupParameter("SolriTiaID").AsString());

            // Stands in for the user placing the posted type. The second idle then sets the
            // instance value Finish and stamps the instance's schema.
            var placed = (FamilyInstance)Doc.GetElement(Session.UI.ActiveUIDocument.PlacePostedElementTypes(XYZ.Zero).Single());
            Session.Controlled.RaiseIdling();

            Assert.Equal("Oak", placed.LookupParameter("Finish").AsString());
            var schema = new SchemaDbObject();
            Assert.True(schema.Load(placed));
            Assert.Equal(("SUP1", "CHAIR1", SchemaDbObject.TypeItems), (schema.SupplierGuid, schema.ItemGuid, schema.Type));
            // The insert state is cleared once the placement has been handled.
            Assert.Null(command._insertInProgress);
            Assert.False(schema.HasEntity(existing));
        }

        [Fact]
        public void LevelsTakeTheStoredOpeningsOfTheLevelsThatStillStand()
        {
            Transact(() => Doc.AddElement(new Level("Level 2", 10)));
            var fid = new FamilyInstanceData();
            fid.LevelOpenings.Rows.Add(1, true, false);
            fid.LevelOpenings.Rows.Add(2, false, true); // a level deleted since

            List<CADLevel> levels = AbstractCommandClassForSupplier.GetLevels(Doc, fid);

            // Every standing level is listed, and nothing is added for the stored row of the
            // deleted level.
            Assert.Equal(new[] { "Level 1", "Level 2" }, levels.Select(l => l.Name));
            Assert.Equal((true, false), (levels[1].FrontDoor, levels[1].RearDoor));
        }

        [Fact]
        public void ElementRefWithoutAnIdTakesTheIdOfTheNamedType()
        {
            // A reference built from type and name alone; UpdateId looks up the named element,
            // stores its id and returns false when no element has that name.
            var wallRef = new RevitUtils.ElementRef(typeof(WallType), "Generic");
            Assert.True(wallRef.UpdateId(Doc));
            Assert.Equal("Generic", Doc.GetElement(wallRef._id.GetRevitId()).Name);
            Assert.False(new RevitUtils.ElementRef(typeof(WallType), "Missing").UpdateId(Doc));
        }

        [Fact]
        public void IdlingBuildsAWallTypeFromTheItemsSubItems()
        {
            CommandClass command = OpenSupplierCommand();
            var request = new InsertRequestEventArgs
            {
                TypeName = "Board wall", StructuralType = StructuralTypes.WALL, FullFilename = "", SupplierGUID = "SUP1", ItemGUID = "WALL1",
                PropertyValueInfos = new Dictionary<string, PropertyValueInfo> { ["Model"] = Value("Model", "", "BW-1") }
            };

            CatalogueRequestsInsert(command, request);
            Session.Controlled.RaiseIdling();
            // For a wall, the posted placement is the WallType itself.
            var wallType = (WallType)Assert.Single(Session.UI.ActiveUIDocument.PostedPlacements);
            Session.UI.ActiveUIDocument.PlacePostedElementTypes(XYZ.Zero);
            Session.Controlled.RaiseIdling();

            Assert.Equal("Board wall", wallType.Name);
            IList<CompoundStructureLayer> layers = wallType.GetCompoundStructure().GetLayers();
            Assert.Equal(2, layers.Count);
            // The first layer is BOARD (Index 1): 120 / 1000 = 0.12 m, times 3.2808399 ft per
            // metre.
            Assert.Equal(0.12 * 3.2808399, layers[0].Width, 8);
            Assert.Equal(0.00262467192, layers[1].Width, 8);
            var material = (Material)Doc.GetElement(layers[0].MaterialId);
            // The layer material is named after the item and takes M1's colour.
            Assert.Equal(("Board", 200, 10, 10), (material.Name, (int)material.Color.Red, (int)material.Color.Green, (int)material.Color.Blue));
            // FOIL has no MaterialGUID, so its layer keeps no material.
            Assert.Equal(ElementId.InvalidElementId, layers[1].MaterialId);
            Wall wall = new FilteredElementCollector(Doc).OfClass(typeof(Wall)).Cast<Wall>().Single();
            // The wall placed from the posted type carries the item's schema after the second
            // idle.
            Assert.True(new SchemaDbObject().Load(wall));
        }
    }

    public class ElementUpdaterTests : RevitTest
    {
        [Fact]
        public void CreateSimilarQueuesTheTypesSchemaForTheNewInstance()
        {
            FamilySymbol symbol = LoadFamily("Chair", "symbol;A\n");
            // The schema is saved on the type only. The queue is cleared after the first placement
            // so that only the Create Similar placement is counted.
            Transact(() => Schema("SUP1", "ITEM1", true).Save(symbol));
            FamilyInstance original = Place(symbol);
            Session.ProcessActions.Clear();

            Session.UI.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { original.Id });
            // Create Similar is posted and run with the original selected; the placement that
            // follows is what the updater treats as a similar instance.
            Session.UI.PostCommand(RevitCommandId.LookupCommandId("ID_EDIT_CREATE_SIMILAR"));
            Session.UI.RunPostedCommands();
            FamilyInstance similar = Place(symbol);

            ActionInformation action = Assert.Single(Session.ProcessActions);
            Assert.Equal(ActionInformation.Actions.TransferProdLibDataTypeInstance, action.Action);
            // The action is keyed by the new instance's id value as a string and carries a schema
            // with the type's item GUID.
            Assert.Equal("ITEM1", Assert.IsType<SchemaDbObject>(action.DataDict[similar.Id.Value.ToString()]).ItemGuid);

            // The idle copies the schema onto the new instance and drains the queue.
            Session.Controlled.RaiseIdling();
            Assert.True(new SchemaDbObject().Load(similar));
            Assert.Empty(Session.ProcessActions);
        }

        [Fact]
        public void AnInstancePlacedWithoutCreateSimilarQueuesNothing()
        {
            FamilySymbol symbol = LoadFamily("Chair", "symbol;A\n");
            Transact(() => Schema("SUP1", "ITEM1", true).Save(symbol));
            // A plain placement queues nothing, even though the type has a schema.
            Place(symbol);
            Assert.Empty(Session.ProcessActions);
        }
    }

    public class CommandTests : RevitTest
    {
        /// <summary>
        /// Sets the selection, then asks the add-in's availability class, which reads that
        /// selection.
        /// </summary>
        bool EditAvailable(params Element[] selected)
        {
            Session.UI.ActiveUIDocument.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
            var availability = (IExternalCommandAvailability)Create("BriteRia.EditCommandClass_Available");
            return availability.IsCommandAvailable(Session.UI, new CategorySet());
        }

        Result Execute(string className, ExternalCommandData data)
        {
            string message = "";
            // The command's failure message becomes the assertion text if it doesn't succeed.
            Result result = ((IExternalCommand)Create(className)).Execute(data, ref message, new ElementSet());
            Assert.True(result == Result.Succeeded, message);
            return result;
        }

        [Fact]
        public void ModifyIsAvailableForElementsOfOneEditableItem()
        {
            FamilySymbol symbol = LoadFamily("Chair", "symbol;A\n");
            FamilyInstance a = Place(symbol), b = Place(symbol);
            Transact(() => Schema("SUP1", "ITEM1", true).Save(a));
            Transact(() => Schema("SUP1", "ITEM1", true).Save(b));
            // Available only when every selected element has a schema for the same item with
            // update mode on. An empty selection, mixed items, a non-editable item or an element
            // without a schema each make it unavailable.
            Assert.True(EditAvailable(a, b));

            Assert.False(EditAvailable());
            Transact(() => Schema("SUP1", "ITEM2", true).Save(b));
            Assert.False(EditAvailable(a, b));
            Transact(() => Schema("SUP1", "ITEM1", false).Save(b));
            Assert.False(EditAvailable(b));
            Assert.False(EditAvailable(Place(symbol)));
        }

        [Fact]
        public void BuildUpButtonsAreAvailableOnlyWhenBuildUpIsInstalled()
        {
            var availability = (IExternalCommandAvailability)Create("BriteRia.BuildUpCommandClass_Available");
            // Availability depends on this supplier folder and its SupplierData.xml; the finally
            // block removes it so later tests don't see it.
            string buildUp = Path.Combine(Session.DataFolder, "Suppliers", "Supplier_BuildUp");
            Assert.False(availability.IsCommandAvailable(Session.UI, new CategorySet()));
            Directory.CreateDirectory(buildUp);
            File.WriteAllText(Path.Combine(buildUp, "SupplierData.xml"), "<SupplierDataset />");
            try
            {
                Assert.True(availability.IsCommandAvailable(Session.UI, new CategorySet()));
            }
            finally
            {
                Directory.Delete(buildUp, true);
            }
        }

        [Fact]
        public void LibrariesButtonTogglesTheLibrariesPane()
        {
            // The pane registered during the session's first idle.
            DockablePane pane = Session.UI.GetDockablePane(new DockablePaneId(new Guid("{D67C470F-57A2-464F-9EE6-2317EE1DD814}")));
            bool shown = pane.IsShown();
            // Toggling twice returns the pane to where it started, so the test holds whatever
            // state earlier tests left it in.
            Execute("BriteRia.ShowHideDockableWindow", new ExternalCommandData(Session.UI));
            Assert.Equal(!shown, pane.IsShown());
            Execute("BriteRia.ShowHideDockableWindow", new ExternalCommandData(Session.UI));
            Assert.Equal(shown, pane.IsShown());
        }

        [Fact]
        public void UpdateHatchesRunsTheSuppliersAnnotateExtensionOnItsElementsInTheView()
        {
            FamilySymbol symbol = LoadFamily("Chair", "symbol;A\n");
            Transact(() => Schema("SUP1", "ITEM1", true).Save(symbol));
            FamilyInstance placed = Place(symbol);
            var data = new ExternalCommandData(Session.UI);

            // The schema is on the type, yet the placed instance in the active view is what gets
            // passed to the extension.
            Execute("BriteRia.AnnotateCommandClass", data);

            // The extension in this file writes its arguments into JournalData, which is how the
            // test sees them.
            Assert.Equal(placed.Id.Value.ToString(), data.JournalData["annotated"]);
            Assert.Equal("Level 1", data.JournalData["view"]);
        }
    }

    /// <summary>The annotate extension that supplier SUP1 ships in the tests' data folder.</summary>
    public class AnnotateExtension : IAnnotateExtension
    {
        /// <summary>
        /// Writes the element ids, comma-joined, and the view name into the command data's
        /// JournalData, then returns an empty string.
        /// </summary>
        public string Execute(object commanddata, EventArgs e)
        {
            var data = (ExternalCommandData)commanddata;
            var args = (AnnotateEventArgsLong)e;
            data.JournalData["annotated"] = string.Join(",", args.ElementsIdsLong);
            data.JournalData["view"] = args.View.Name;
            return "";
        }
    }
}
