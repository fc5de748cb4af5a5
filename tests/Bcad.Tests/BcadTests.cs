/*
 * Drives the BricsCAD plug-in's commands and private event handlers directly and checks what ends
 * up in the drawing, the ribbon, the menus, the prompts and the log. A static constructor runs
 * once and fills one shared data folder with settings, a supplier catalogue and an
 * installed-suppliers list. Insert tests write an item file, queue the answers the editor will
 * read, pass the request through the pipe's JSON, and call the private insert handler by
 * reflection; ModelSpace then reads the results back. The command-line test stops the catalogue
 * process it starts, and the paste test removes its own lines from the shared log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bricscad.ApplicationServices;
using BricscadApp;
using ElreRia;
using ProdLib_BcadExtension;
using ProdLib_Common;
using SolriTia.IPCCommon;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;
using Application = Bricscad.ApplicationServices.Application;

namespace Bcad.Tests
{
    /// <summary>The BricsCAD plug-in's jobs on the BricsCAD stand-in, over a data folder of its own.</summary>
    public class BcadPluginTests
    {
        /// <summary>
        /// A fresh GUID in the folder name keeps each run's files apart from any other run's.
        /// </summary>
        static readonly string Data = Path.Combine(Path.GetTempPath(), "BcadTests_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once, before the first member of the class is used, so all tests share this folder
        /// and these dataset files.
        /// </summary>
        static BcadPluginTests()
        {
            Directory.CreateDirectory(Data);
            CommonHelpers.ForceDataFolderPath(Data);
            // The DMD data folder gets its own subfolder of Data.
            CommonHelpers.ForceDataFolderPath(Path.Combine(Data, "DMD"), CommonHelpers.EDataFolder.DF_DMD);
            Directory.CreateDirectory(Helpers.GetSolriTiaWebUIFolderPath());
            // PRODLIB_LOAD watches the user's settings folder, which an installation creates.
            Directory.CreateDirectory(Path.GetDirectoryName(Helpers.GetUserSettingsDatasetPath()));
            // WebLib in CAD enabled for the AutoCAD platform (bit 1), which the plug-in asks for.
            File.WriteAllText(Path.Combine(Helpers.GetSolriTiaWebUIFolderPath(), "Settings.json"),
                "{\"features\":{\"WebLibInCad\":{\"platforms\":1,\"name\":\"Online search\",\"description\":\"Online search\"}}}");
            // Suppliers for this platform have bit 1 of CADPlatforms; a pre-installed one needs no installation.
            File.WriteAllText(Helpers.GetSolriTiaDatasetPath(),
                "<SolriTiaDataset>" +
                "<Suppliers><GUID>SUP_B</GUID><Name>Beta Steel Works</Name><CADPlatforms>1</CADPlatforms><PreInstalled>false</PreInstalled></Suppliers>" +
                "<Suppliers><GUID>SUP_A</GUID><Name>Alpha</Name><CADPlatforms>5</CADPlatforms></Suppliers>" +
                "<Suppliers><GUID>SUP_P</GUID><Name>Pre</Name><CADPlatforms>1</CADPlatforms><PreInstalled>true</PreInstalled></Suppliers>" +
                "<Suppliers><GUID>SUP_R</GUID><Name>Revit only</Name><CADPlatforms>4</CADPlatforms></Suppliers>" +
                "</SolriTiaDataset>");
            // Read against the catalogue above: SUP_B (1) and SUP_A (5 = 4 + 1) have bit 1 and are
            // installed, so both reach the Libraries panel. SUP_R is installed, but 4 lacks bit 1,
            // so it never shows. SUP_P is not listed here and still shows, because it is
            // pre-installed.
            File.WriteAllText(Helpers.GetInstalledSuppliersDatasetPath(),
                "<InstalledSuppliersDataset>" +
                "<InstalledSuppliers><GUID>1</GUID><SupplierGUID>SUP_B</SupplierGUID></InstalledSuppliers>" +
                "<InstalledSuppliers><GUID>2</GUID><SupplierGUID>SUP_A</SupplierGUID></InstalledSuppliers>" +
                "<InstalledSuppliers><GUID>3</GUID><SupplierGUID>SUP_R</SupplierGUID></InstalledSuppliers>" +
                "</InstalledSuppliersDataset>");
        }

        /// <summary>
        /// An empty drawing; the tests answer prompts through its Editor input queue and read
        /// results from its Database.
        /// </summary>
        static Document NewDrawing() => Application.DocumentManager.Add("");

        /// <summary>An item drawing: a line, a title attribute and a constant one, with a dynamic Length parameter.</summary>
        static string WriteDwgItem(string name)
        {
            var db = new Database(true, true);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                ms.AppendEntity(new Line(new Point3d(0, 0, 0), new Point3d(100, 0, 0)));
                ms.AppendEntity(new AttributeDefinition { Tag = "TITLE", TextString = "Beam", Position = new Point3d(10, 5, 0) });
                // The insert test finds TITLE as the only attribute reference, so this constant
                // MAKER definition must not produce one.
                ms.AppendEntity(new AttributeDefinition { Tag = "MAKER", TextString = "Beta", Constant = true });
                // This is the value that the insert request's L property replaces.
                ms.DynamicParameters["Length"] = 100.0;
                tr.Commit();
            }
            // The file name without its extension becomes the block name, as the insert test
            // checks with HEA 200.
            string path = Path.Combine(Data, name);
            db.SaveAs(path, DwgVersion.Current);
            return path;
        }

        /// <summary>The request as the catalogue sends it: through the pipe's JSON.</summary>
        static InsertRequestEventArgs Request(string file, Dictionary<string, PropertyValueInfo> values = null)
        {
            // The supplier and item GUIDs, together with the file path, come back later in the
            // inserted reference's XData.
            var e = new InsertRequestEventArgs { FullFilename = file, SupplierGUID = "SUP_B", ItemGUID = "ITEM_1", ReOpenUIAfterInsert = true,
                PropertyValueInfos = values ?? new Dictionary<string, PropertyValueInfo>() };
            // Serialising and reading back gives the handler the arguments as the pipe delivers
            // them, so a property that does not survive the JSON round trip fails here.
            var json = IPCSerialization.Serialize(new IPCRequest { Guid = "1", Call = new IPCCall("MainWindow", "OnInsertRequested", new IPCValue(e)) });
            return IPCSerialization.DeserializeRequest(json).Call.Args.At(0).As<InsertRequestEventArgs>();
        }

        /// <summary>
        /// Calls the private handler by name with a null sender on a new ApplicationClass. If the
        /// handler is renamed, GetMethod returns null and Invoke throws.
        /// </summary>
        static void OnInsertRequested(InsertRequestEventArgs e) =>
            typeof(ApplicationClass).GetMethod("window_OnInsertRequested", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new ApplicationClass(), new object[] { null, e });

        /// <summary>
        /// Opens each entity of the current space for read outside any transaction and keeps only
        /// those of type T.
        /// </summary>
        static List<T> ModelSpace<T>(Database db) where T : DBObject
        {
            var ms = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead);
            return ms.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<T>().ToList();
        }

        [Fact]
        public void Load_BuildsTheRibbonAndThePartialMenu_FromTheSuppliersForThisPlatform()
        {
            // Initialize loads the plug-in, which builds the ProdLib ribbon tab and the partial
            // menu from the data folder's files.
            new ApplicationClass().Initialize();

            var tab = Bricscad.Windows.ComponentManager.Ribbon.FindTab("ProdLib");
            // Adding the tab must not switch to it; the Home tab stays active.
            Assert.Equal("ID_HOME", Bricscad.Windows.ComponentManager.Ribbon.ActiveTab.Id);
            // Each panel is flattened to "Title: text=command, ..."; line breaks in button text
            // become spaces so each expected string fits on one line. The trailing space in each
            // command answers the next prompt, like pressing Enter.
            var buttons = tab.Panels.Select(p => p.Source.Title + ": " + string.Join(", ",
                p.Source.Items.OfType<Bricscad.Windows.RibbonButton>().Select(b => b.Text.Replace("\n", " ") + "=" + b.CommandParameter)));
            // Pre-installed SUP_P joins the fixed buttons in the first panel. Installed suppliers
            // follow in the Libraries panel sorted by name, so Alpha comes before Beta even though
            // the catalogue lists Beta first.
            Assert.Equal(new[] {
                "Prodlib: Manage=PRODLIB_LIBRARY_MANAGER , Libraries=PRODLIB_SHOW_HIDE_PRODLIB, Online search=PRODLIB_WEB_LIB , Pre=PRODLIB_SHOWUI SUP_P ",
                "Libraries: Alpha=PRODLIB_SHOWUI SUP_A , Beta Steel Works=PRODLIB_SHOWUI SUP_B " }, buttons);

            var group = ((AcadApplication)Application.AcadApplication).MenuGroups.Cast<AcadMenuGroup>().Single(g => g.Name == "ProdLib");
            var items = group.Menus.Item(0).Cast<AcadPopupMenuItem>().ToList();
            // The empty label is the separator between the fixed and pre-installed entries and the
            // installed libraries. The menu label keeps a line break inside "Beta Steel Works".
            Assert.Equal(new[] { "Manage", "Libraries", "WebLib", "Pre", "", "Alpha", "Beta\nSteel Works" }, items.Select(i => i.Label));
            Assert.Equal("PRODLIB_SHOWUI SUP_B ", items[6].Macro);
            Assert.Equal("Launch Beta Steel Works User Interface", items[6].HelpString);
            Assert.Equal(Path.Combine(Helpers.GetPublicDMDFolderPath(), "ProdLib.cui"), group.MenuFileName);
        }

        [Fact]
        public void ShowUI_ReadsTheSupplierFromTheCommandLineAndStartsTheCatalogue()
        {
            var doc = NewDrawing();
            // A lone space answers the Supplier prompt with nothing, so no catalogue process may
            // start.
            doc.SendStringToExecute(" ", false, false, false);
            new ApplicationClass().PRODLIB_SHOWUI();
            Assert.Null(IPCManager.GetServerProcess(IPCWrapper_MainWindow.AppId));

            // As the ribbon sends it: the GUID after the command name answers the Supplier prompt.
            doc.SendStringToExecute("SUP_B ", false, false, false);
            try { new ApplicationClass().PRODLIB_SHOWUI(); }
            catch (Exception ex) { Assert.Contains("SolriTia.IPCProcess.exe", ex.Message); } // the catalogue program is not beside the tests
            // Whether or not the start threw, a server process for the main window must now be
            // registered.
            Assert.NotNull(IPCManager.GetServerProcess(IPCWrapper_MainWindow.AppId));
            Assert.Equal("\nSupplier: ", doc.Editor.Prompts.Last());
            // The queued "SUP_B " was used up answering the Supplier prompt.
            Assert.Empty(doc.Editor.Input);
            // Stopping the process means later tests do not find a server already running.
            IPCManager.StopAllServerProcesses();
        }

        [Fact]
        public void WebLib_LooksForProdLibOnlineBesideThePlugin()
        {
            NewDrawing();
            new ApplicationClass().PRODLIB_WEB_LIB();
            // Only the start of the alert and the file name are checked, because the folder it
            // names depends on where the tests run.
            Assert.Contains(Application.Alerts, a => a.StartsWith("Could not find") && a.EndsWith("ProdLib Online.exe"));
        }

        [Fact]
        public void Insert_DwgItem_AsBlockAtJigPointAndRotation_WithAttributesDynamicValuesAndXData()
        {
            var doc = NewDrawing();
            string file = WriteDwgItem("HEA 200.dwg");
            // FinalValue uses a comma as decimal separator, so "2500,5" must arrive as 2500.5.
            // Width names no parameter of the item, so the reference ends up with Length as its
            // only dynamic property.
            var values = new Dictionary<string, PropertyValueInfo>
            {
                ["L"] = new PropertyValueInfo { AutoCADPropertyName = "Length", ValueTypeGUID = "valuetype_double", FinalValue = "2500,5" },
                ["W"] = new PropertyValueInfo { AutoCADPropertyName = "Width", ValueTypeGUID = "valuetype_double", FinalValue = "9" },
            };
            // Space-separated answers for the jig: the insertion point 1000,2000, then a rotation
            // of 90 degrees. The final space ends the last answer.
            doc.Editor.Input.Enqueue("1000,2000 90 ");

            OnInsertRequested(Request(file, values));

            var br = ModelSpace<BlockReference>(doc.Database).Single();
            Assert.Equal("HEA 200", br.BlockName);
            Assert.Equal(new Point3d(1000, 2000, 0), br.Position);
            // 90 degrees becomes PI/2 radians, compared to 9 decimal places.
            Assert.Equal(Math.PI / 2, br.Rotation, 9);
            var att = (AttributeReference)br.AttributeCollection.Cast<ObjectId>().Single().GetObject(OpenMode.ForRead);
            Assert.Equal("TITLE", att.Tag);
            // The title text becomes a field on the reference's own object id that reads
            // Parameter(1).UpdatedDistance. The parentheses around the id's text are trimmed to
            // build the expected string.
            Assert.Equal(@"%<\AcObjProp Object(%<\_ObjId " + br.ObjectId.ToString().Trim('(', ')') + @">%).Parameter(1).UpdatedDistance \f ""%lu2%pr0"">%", att.TextString);
            // The definition sat at (10,5). Rotated 90 degrees it becomes (-5,10), and added to
            // the insertion point (1000,2000) it gives (995,2010).
            Assert.Equal(995, att.Position.X, 9);
            Assert.Equal(2010, att.Position.Y, 9);
            Assert.Equal(2500.5, br.DynamicBlockReferencePropertyCollection.Single().Value);
            Assert.True(XDataHelper.GetXData(br, out string supplier, out string item, out string path));
            Assert.Equal(new[] { "SUP_B", "ITEM_1", file }, new[] { supplier, item, path });
        }

        [Fact]
        public void Insert_DxfItem_ReadsItsEntitiesAndAttributeDefinitions()
        {
            var doc = NewDrawing();
            string file = Path.Combine(Data, "plate.dxf");
            // A minimal ENTITIES section: a LINE on layer 0 from (0,0) to (50,0), and an ATTDEF at
            // (5,5) with height 2.5, default Plate, prompt Name and tag NAME.
            File.WriteAllText(file, string.Join("\n", "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "0", "10", "0", "20", "0", "30", "0", "11", "50", "21", "0", "31", "0",
                "0", "ATTDEF", "8", "0", "10", "5", "20", "5", "30", "0", "40", "2.5", "1", "Plate", "3", "Name", "2", "NAME", "70", "0",
                "0", "ENDSEC", "0", "EOF") + "\n");
            // Insertion point 10,10 and rotation 0, so the attribute lands at (5,5) + (10,10) =
            // (15,15).
            doc.Editor.Input.Enqueue("10,10 0 ");

            OnInsertRequested(Request(file));

            var br = ModelSpace<BlockReference>(doc.Database).Single();
            Assert.Equal("plate", br.BlockName);
            var btr = (BlockTableRecord)br.BlockTableRecord.GetObject(OpenMode.ForRead);
            // Both DXF entities, the line and the attribute definition, end up in the block
            // definition.
            Assert.Equal(2, btr.Cast<ObjectId>().Count());
            var att = (AttributeReference)br.AttributeCollection.Cast<ObjectId>().Single().GetObject(OpenMode.ForRead);
            Assert.Equal("NAME", att.Tag);
            Assert.Equal(new Point3d(15, 15, 0), att.Position);
            Assert.True(XDataHelper.GetXData(br, out _, out string item, out _));
            Assert.Equal("ITEM_1", item);
        }

        [Fact]
        public void Insert_CancelledAtTheRotation_LeavesTheDrawingAsItWas()
        {
            var doc = NewDrawing();
            // Only the point is queued; the rotation prompt finds no answer, and the insert stops
            // there.
            doc.Editor.Input.Enqueue("5,5 ");

            OnInsertRequested(Request(WriteDwgItem("cancelled.dwg")));

            Assert.Empty(ModelSpace<BlockReference>(doc.Database));
            // The block definition made for the item must also be gone, not only the reference.
            Assert.False(((BlockTable)doc.Database.BlockTableId.GetObject(OpenMode.ForRead)).Has("cancelled"));
        }

        [Fact]
        public void Paste_OfAnInsertedItem_IsLoggedAsPlaced_OtherAppendsAreNot()
        {
            var doc = NewDrawing();
            // A fresh GUID as the item id lets Logged pick out this test's lines from a log that
            // other runs may also write to.
            string item = Guid.NewGuid().ToString();
            // Appends a reference to a new, uniquely named block definition, then tags it through
            // XData the way an inserted item is tagged.
            BlockReference Append()
            {
                ObjectId id;
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    var btr = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead)).Add(new BlockTableRecord { Name = "B" + Guid.NewGuid().ToString("N") }), OpenMode.ForRead);
                    id = ms.AppendEntity(new BlockReference(Point3d.Origin, btr.ObjectId));
                    tr.Commit();
                }
                XDataHelper.SetXData(id, "SUP_B", item, "x.dwg");
                return (BlockReference)id.GetObject(OpenMode.ForRead);
            }
            // The private ObjectAppended handler is called directly, with the database as sender.
            var handler = typeof(ApplicationClass).GetMethod("Database_ObjectAppended", BindingFlags.Instance | BindingFlags.NonPublic);
            // The daily log file: the log base name, then the current date as yyyyMMdd.
            string log = Path.Combine(Helpers.GetLogFolder(), Helpers.GetLogFileNameBase(false) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            List<string> Logged() => File.Exists(log) ? File.ReadAllLines(log).Where(l => l.StartsWith(item)).ToList() : new List<string>();

            // An append during INSERT is not logged as a placement.
            doc.CommandInProgress = "INSERT";
            handler.Invoke(new ApplicationClass(), new object[] { doc.Database, new ObjectEventArgs(Append()) });
            Assert.Empty(Logged());

            // During PASTECLIP, the appended tagged reference is logged once, in the form
            // item;extension;Items;...;Placed.
            doc.CommandInProgress = "PASTECLIP";
            handler.Invoke(new ApplicationClass(), new object[] { doc.Database, new ObjectEventArgs(Append()) });
            // Reset so the shared document does not carry this command into other tests.
            doc.CommandInProgress = "";
            Assert.Matches("^" + item + @";\.dwg;Items;\w+ 24\.2;Placed$", Logged().Single());
            // Writes back the lines from other sources, or deletes the file if this test's line
            // was the only one.
            var others = File.ReadAllLines(log).Where(l => !l.StartsWith(item)).ToList();
            if (others.Count > 0) File.WriteAllLines(log, others); else File.Delete(log);
        }

        [Fact]
        public void XData_RoundTrip_RegistersTheApplication()
        {
            var db = NewDrawing().Database;
            ObjectId id;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                id = ms.AppendEntity(new Line());
                tr.Commit();
            }
            var line = id.GetObject(OpenMode.ForRead);
            // A plain line without XData makes GetXData return false.
            Assert.False(XDataHelper.GetXData(line, out _, out _, out _));

            // The path contains backslashes and a space, so the round trip checks that both come
            // back unchanged.
            XDataHelper.SetXData(id, "S", "I", "C:\\items\\a b.dwg");

            Assert.True(XDataHelper.GetXData(line, out string s, out string i, out string f));
            Assert.Equal(new[] { "S", "I", "C:\\items\\a b.dwg" }, new[] { s, i, f });
            // SetXData also registers XDataHelper.AppName in the RegApp table.
            Assert.True(((RegAppTable)db.RegAppTableId.GetObject(OpenMode.ForRead)).Has(XDataHelper.AppName));
        }
    }
}
