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

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Revit.Tests
{
    /// <summary>
    /// The add-in on the Revit stand-in: a data folder with supplier SUP1 installed, and a project with one
    /// family whose type carries the ProdLib schema, as an insert leaves it.
    /// </summary>
    public abstract class AddInTest
    {
        protected static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "RevitTests_" + Guid.NewGuid().ToString("N"));
        protected static readonly Assembly AddIn = typeof(ElementUpdater).Assembly;
        protected readonly Application App = new Application("2025");
        protected readonly UIControlledApplication Controlled;
        protected readonly Document Doc;
        protected FamilySymbol Symbol;

        static AddInTest()
        {
            string supplier = Path.Combine(DataFolder, "Suppliers", "SUP1");
            Directory.CreateDirectory(supplier);
            File.WriteAllText(Path.Combine(supplier, "SupplierData.xml"), "<SupplierDataset><Supplier><GUID>SUP1</GUID><Name>Sup</Name></Supplier></SupplierDataset>");
            CommonHelpers.ForceDataFolderPath(DataFolder);
        }

        protected AddInTest()
        {
            CommonHelpers.ForceDataFolderPath(DataFolder);
            Controlled = new UIControlledApplication(App, new AddInId(Guid.NewGuid()));
            Doc = new Document(App, "Project") { SetUpMode = true };
            Doc.ActiveView = Doc.AddElement(new ViewPlan("Level 1"));
            Doc.SetUpMode = false;
            string rfa = Path.Combine(DataFolder, "Chair" + Guid.NewGuid().ToString("N") + ".rfa");
            File.WriteAllText(rfa, "symbol;Chair A\ninstance;String;ProdLibData;\n");
            Transact(() =>
            {
                Doc.LoadFamily(rfa, out Family family);
                Symbol = (FamilySymbol)Doc.GetElement(family.GetFamilySymbolIds().First());
                Schema("SUP1", "ITEM1", true).Save(Symbol);
            });
            Controlled.UIApplication.ActivateDocument(Doc);
        }

        protected static SchemaDbObject Schema(string supplier, string item, bool editable) =>
            SchemaDbObject.CreateSupplierItemSchema(new InsertRequestEventArgs
            {
                SupplierGUID = supplier,
                ItemGUID = item,
                UpdateModeEnabled = editable,
                PropertyValueInfos = new Dictionary<string, PropertyValueInfo>()
            });

        protected void Transact(Action action)
        {
            using (var t = new Transaction(Doc, "test"))
            {
                t.Start();
                action();
                t.Commit();
            }
        }

        protected FamilyInstance Place(FamilySymbol symbol)
        {
            FamilyInstance fi = null;
            Transact(() => fi = Doc.AddElement(new FamilyInstance(symbol, XYZ.Zero)));
            return fi;
        }

        protected static object Create(string className) => Activator.CreateInstance(AddIn.GetType(className, true), true);
    }

    public class AvailabilityTests : AddInTest
    {
        bool EditAvailable(params Element[] selected)
        {
            Controlled.UIApplication.ActiveUIDocument.Selection.SetElementIds(selected.Select(e => e.Id).ToList());
            var availability = (IExternalCommandAvailability)Create("BriteRia.EditCommandClass_Available");
            return availability.IsCommandAvailable(Controlled.UIApplication, new CategorySet());
        }

        [Fact]
        public void ModifyIsAvailableForElementsOfOneEditableItemOfAnInstalledSupplier()
        {
            FamilyInstance a = Place(Symbol), b = Place(Symbol);
            Transact(() => Schema("SUP1", "ITEM1", true).Save(a));
            Transact(() => Schema("SUP1", "ITEM1", true).Save(b));
            Assert.True(EditAvailable(a, b));

            Assert.False(EditAvailable());
            Transact(() => Schema("SUP1", "ITEM2", true).Save(b));
            Assert.False(EditAvailable(a, b));
            Transact(() => Schema("SUP1", "ITEM1", false).Save(b));
            Assert.False(EditAvailable(b));
            Assert.False(EditAvailable(Place(Symbol)));
        }

        [Fact]
        public void BuildUpButtonsAreAvailableOnlyWhenBuildUpIsInstalled()
        {
            var availability = (IExternalCommandAvailability)Create("BriteRia.BuildUpCommandClass_Available");
            string buildUp = Path.Combine(DataFolder, "Suppliers", "Supplier_BuildUp");
            Assert.False(availability.IsCommandAvailable(Controlled.UIApplication, new CategorySet()));
            Directory.CreateDirectory(buildUp);
            File.WriteAllText(Path.Combine(buildUp, "SupplierData.xml"), "<SupplierDataset />");
            try
            {
                Assert.True(availability.IsCommandAvailable(Controlled.UIApplication, new CategorySet()));
            }
            finally
            {
                Directory.Delete(buildUp, true);
            }
        }
    }

    public class CommandTests : AddInTest
    {
        class Provider : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data) { }
        }

        Result Execute(string className, ExternalCommandData data = null)
        {
            string message = "";
            var command = (IExternalCommand)Create(className);
            Result result = command.Execute(data ?? new ExternalCommandData(Controlled.UIApplication), ref message, new ElementSet());
            Assert.True(result == Result.Succeeded, message);
            return result;
        }

        [Fact]
        public void LibrariesButtonTogglesTheLibrariesPane()
        {
            var app = new Application("2025");
            var ui = new UIApplication(app);
            var id = new DockablePaneId(new Guid("{D67C470F-57A2-464F-9EE6-2317EE1DD814}"));
            ui.RegisterDockablePane(id, "SolriTia Libraries", new Provider());

            Execute("BriteRia.ShowHideDockableWindow", new ExternalCommandData(ui));
            Assert.False(ui.GetDockablePane(id).IsShown());
            Execute("BriteRia.ShowHideDockableWindow", new ExternalCommandData(ui));
            Assert.True(ui.GetDockablePane(id).IsShown());
        }
    }
}
