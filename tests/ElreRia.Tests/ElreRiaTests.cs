/*
 * Tests the ElreRia Helpers and their related types against one data folder, which is built once
 * in a temp directory from shipped test data. The areas covered are property inheritance and
 * grouping, a JSON round trip of an insert request, sub-item values, attachment and image
 * inheritance, file paths along folder chains, web addresses, user-settings groups, app settings,
 * mapping of file types to alternatives, and zip extraction. DataFolder's static constructor
 * builds the folder and then forces the program's data path to it. UsesDataFolder touches
 * DataFolder.Path, so that constructor has run before any test deriving from it. AlternativeTests
 * needs no data folder and does not derive from it.
 */
using ElreRia;
using ICSharpCode.SharpZipLib.Zip;
using ProdLib_Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ElreRia.Tests
{
    /// <summary>
    /// One data folder for the whole assembly: the shipped SupplierData.xml under Suppliers\SUP1,
    /// the file its Folders chain names, Addresses.xml and webUI\Settings.json.
    /// </summary>
    static class DataFolder
    {
        /// <summary>
        /// Assigned once by the static constructor. The test classes treat it as the program's data
        /// folder.
        /// </summary>
        public static readonly string Path;

        /// <summary>
        /// Runs once, on the first use of any DataFolder member, so every test class shares the
        /// same folder and files.
        /// </summary>
        static DataFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ElreRiaTests_" + Guid.NewGuid().ToString("N"));
            string supplierFolder = System.IO.Path.Combine(Path, "Suppliers", "SUP1");
            // Creating the deepest folder also creates Suppliers\SUP1\Files\docs on the way. The
            // a.pdf written below is the file FILE1 must resolve to.
            Directory.CreateDirectory(System.IO.Path.Combine(supplierFolder, "Files", "docs", "pdf"));
            File.Copy(Shipped("SupplierData.xml"), System.IO.Path.Combine(supplierFolder, "SupplierData.xml"));
            File.WriteAllText(System.IO.Path.Combine(supplierFolder, "Files", "docs", "pdf", "a.pdf"), "pdf");
            // Only GetFile is listed, so SettingsTests expect the GetDatabase address to be empty.
            File.WriteAllText(System.IO.Path.Combine(Path, "Addresses.xml"), "<addresses><GetFile>http://127.0.0.1:8080/GetFile</GetFile></addresses>");
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "webUI"));
            // SettingsTests check which CAD platforms this platforms value switches on for the
            // WebLibInCad feature.
            File.WriteAllText(System.IO.Path.Combine(Path, "webUI", "Settings.json"), "{\"features\":{\"WebLibInCad\":{\"platforms\":4,\"name\":\"Search\",\"description\":\"\"}}}");
            // The data path is forced last, once every file it points at exists.
            CommonHelpers.ForceDataFolderPath(Path);
        }

        public static string Shipped(string name)
        {
            // Shipped test data is read from a Data folder beside the test assembly.
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// Each call reads a new dataset, so rows a test adds stay out of later tests. With
        /// CATCH_SILENT a failed read shows up as a false return, which the assertion turns into a
        /// test failure.
        /// </summary>
        public static SupplierDataset Supplier()
        {
            SupplierDataset ds = new SupplierDataset();
            // The path comes from Helpers.GetSupplierDatasetPath, not a fixed string, so every
            // test that uses this also relies on that lookup finding the copy under
            // Suppliers\SUP1.
            Assert.True(ds.SafeReadXml(Helpers.GetSupplierDatasetPath("SUP1"), ReadXmlExtension.Mode.CATCH_SILENT));
            return ds;
        }

        public static SolriTiaDataset SolriTia()
        {
            // Unlike the supplier data, SolriTia data is read straight from the shipped file.
            SolriTiaDataset ds = new SolriTiaDataset();
            Assert.True(ds.SafeReadXml(Shipped("SolriTiaData.xml"), ReadXmlExtension.Mode.CATCH_SILENT));
            return ds;
        }
    }

    /// <summary>
    /// Points the program at the test data folder before a test runs.
    /// </summary>
    public abstract class UsesDataFolder
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this check runs before every test. Reading
        /// DataFolder.Path also triggers the static constructor if it has not run yet.
        /// </summary>
        protected UsesDataFolder()
        {
            Assert.True(Directory.Exists(DataFolder.Path));
        }
    }

    public class PropertyTests : UsesDataFolder
    {
        [Fact]
        public void ItemProperties_InheritOverrideHideAndScale()
        {
            SupplierDataset ds = DataFolder.Supplier();

            // The item's own color wins over the one of its category; the width comes from the root.
            List<string> rows = Helpers.GetAllItemProperties(ds, "ITEM1", "en").Select(r => r.GUID).ToList();
            // Rows come nearest-first: the item's own PV_COLOR, then the category's PV_CODE, then
            // the root's PV_WIDTH. The category's colour is dropped because the item overrides it.
            Assert.Equal(new[] { "PV_COLOR", "PV_CODE", "PV_WIDTH" }, rows);

            // Rows are grouped by property type. Both the groups ("Dimensions", "General") and the
            // properties within a group ("Code", "Color") are expected in name order.
            List<List<PropertyValueInfo>> groups = Helpers.GetPropertyValuesWithInfo(ds, DataFolder.SolriTia(), "ITEM1", "en");
            Assert.Equal(new[] { "Dimensions", "General" }, groups.Select(g => g[0].PropertyTypeName));
            PropertyValueInfo width = groups[0].Single();
            Assert.Equal("100", width.FinalValue);
            Assert.Equal("mm", width.UnitName);
            // The mm unit carries a factor of 0.001.
            Assert.Equal(0.001, width.UnitFactor, 10);
            Assert.Equal("W", width.RevitPropertyName);
            Assert.Equal("PV_WIDTH", width.PropertyValueRow.GUID);
            Assert.Equal(new[] { "Code", "Color" }, groups[1].Select(p => p.PropertyName));
            // Code is hidden; Color is visible and marked as overridden by the item.
            Assert.True(groups[1][0].HideProperty);
            PropertyValueInfo color = groups[1][1];
            Assert.Equal("blue", color.FinalValue);
            Assert.True(color.IsValueOverridden);
            Assert.False(color.HideProperty);
        }

        [Fact]
        public void PropertyValueInfos_CrossThePipeAsJson()
        {
            SupplierDataset ds = DataFolder.Supplier();
            var infos = Helpers.GetPropertyValuesWithInfo(ds, DataFolder.SolriTia(), "ITEM1", "en").SelectMany(g => g).ToDictionary(p => p.PropertyName);
            // The type is set to RevitFile, but the round trip is expected to yield
            // RevitComponent.
            var args = new InsertRequestEventArgs { ItemGUID = "ITEM1", PropertyValueInfos = infos, AlternativeType = Alternative.AlternativeTypes.RevitFile };

            var back = JsonHelpers.Deserialize<InsertRequestEventArgs>(JsonHelpers.Serialize(args));

            Assert.Equal(Alternative.AlternativeTypes.RevitComponent, back.AlternativeType);
            Assert.Equal("blue", back.PropertyValueInfos["Color"].FinalValue);
            Assert.Equal(0.001, back.PropertyValueInfos["Width"].UnitFactor, 10);
            // The row's UIEditingMode from the shipped data must survive serialization too, not
            // only the computed fields.
            Assert.Equal(2, back.PropertyValueInfos["Code"].PropertyValueRow.UIEditingMode);
        }

        [Fact]
        public void SubItemValues_KeepTheirQuantityWhenTheItemIsGone()
        {
            SupplierDataset ds = DataFolder.Supplier();
            // NewSubItemsRow builds a row without adding it to the table. Its ItemGUID matches no
            // item, so the test exercises the missing-item path.
            SupplierDataset.SubItemsRow orphan = ds.SubItems.NewSubItemsRow();
            orphan.GUID = "SUB_ORPHAN";
            orphan.ItemGUID = "NO_SUCH_ITEM";
            orphan.Quantity = "2";

            // Results are keyed by sub-item GUID. The missing item leaves Name as "", while
            // Quantity still comes from the row itself.
            SubItemValues values = Helpers.GetSubItemsFinalValues(ds, DataFolder.SolriTia(), new List<SupplierDataset.SubItemsRow> { orphan }, "ITEM1")["SUB_ORPHAN"];
            Assert.Equal("", values.Name);
            Assert.Equal("2", values.Quantity);
        }
    }

    public class AttachmentTests : UsesDataFolder
    {
        [Fact]
        public void AttachmentsAndImages_AreInheritedNearestFirst()
        {
            SupplierDataset ds = DataFolder.Supplier();

            // The item's own attachment comes before the one inherited from the root.
            Assert.Equal(new[] { "A_ITEM", "A_ROOT" }, Helpers.GetAllAttachments(ds, "ITEM1").Select(a => a.GUID));
            // One image per language: the child category's English image hides the root's.
            Assert.Equal(new[] { "I_CHILD_EN", "I_ROOT_FI" }, Helpers.GetAllProductImages(ds, "ITEM1").Select(i => i.GUID));
        }

        [Fact]
        public void FullFilePath_FollowsTheFolderChain()
        {
            SupplierDataset ds = DataFolder.Supplier();

            // FILE1 sits in the docs\pdf folder chain under the supplier's Files folder.
            string expected = Path.Combine(DataFolder.Path, "Suppliers", "SUP1", "Files", "docs", "pdf", "a.pdf");
            Assert.Equal(expected, Helpers.GetFullFilePathOnDisk(ds, "FILE1"));
            // A_ROOT's file is the a.pdf that the static constructor wrote, so the resolved path
            // must exist.
            Assert.True(File.Exists(Helpers.GetFullFilePathOnDisk(ds, ds.Attachments.First(a => a.GUID == "A_ROOT").FileGUID)));
            // An unknown file GUID yields "" rather than null or an exception.
            Assert.Equal("", Helpers.GetFullFilePathOnDisk(ds, "NO_SUCH_FILE"));
            // a file at the library's root has no FolderGUID
            Assert.Equal(Path.Combine(DataFolder.Path, "Suppliers", "SUP1", "Files", "root.pdf"), Helpers.GetFullFilePathOnDisk(ds, "FILE_ROOT"));
        }
    }

    public class SettingsTests : UsesDataFolder
    {
        [Fact]
        public void WebAddress_IsTheElementNamedAfterTheMethod()
        {
            // Each WebMethods member is looked up as an element of that name in Addresses.xml. A
            // member with no element, like GetDatabase, gives "".
            Assert.Equal("http://127.0.0.1:8080/GetFile", Helpers.GetWebAddress(Helpers.WebMethods.GetFile));
            Assert.Equal("", Helpers.GetWebAddress(Helpers.WebMethods.GetDatabase));
        }

        [Fact]
        public void UserSettingsGroups_ListTheirSupplierGUIDs()
        {
            string path = Path.Combine(DataFolder.Path, "UserSettings.xml");
            // The first group repeats SupplierGUID children; the second group has none and must
            // give an empty list.
            File.WriteAllText(path, "<UserSettings><Groups><Name>Doors</Name><SupplierGUID>S1</SupplierGUID><SupplierGUID>S2</SupplierGUID></Groups><Groups><Name>Empty</Name></Groups></UserSettings>");
            UserSettings settings = new UserSettings();

            Assert.True(settings.SafeReadXml(path, ReadXmlExtension.Mode.CATCH_SILENT));

            Assert.Equal(new[] { "S1", "S2" }, settings.Groups[0].GetSupplierGUIDRows().Select(r => r.SupplierGUID_Column.ToString()));
            Assert.Empty(settings.Groups[1].GetSupplierGUIDRows());
        }

        [Fact]
        public void AppSettings_AreReadFromWebUISettingsJson()
        {
            // Features come from webUI\Settings.json in the forced data folder.
            var features = ProdLibAppSettings.Get().features;

            Assert.Equal("Search", features.WebLibInCad.name);
            Assert.True(features.WebLibInCad.IsEnabled(ConstsAndEnums.CADSoftware.Revit));
            Assert.False(features.WebLibInCad.IsEnabled(ConstsAndEnums.CADSoftware.GStarCAD));
        }
    }

    public class AlternativeTests
    {
        [Fact]
        public void FileTypes_MapToTypeStructureCategoryAndFunctionality()
        {
            // Both results come back through out parameters.
            Alternative.getAlternativeTypesWithFileTypeGUID("Filetype_rfabeam", out var type, out var structure);
            Assert.Equal(Alternative.AlternativeTypes.RevitComponent, type);
            Assert.Equal(ConstsAndEnums.StructuralTypes.Beam, structure);

            // An unknown file type falls back to NativeType_ and Family.
            Alternative.getAlternativeTypesWithFileTypeGUID("Filetype_unknown", out type, out structure);
            Assert.Equal(Alternative.AlternativeTypes.NativeType_, type);
            Assert.Equal(ConstsAndEnums.StructuralTypes.Family, structure);

            // A ShapeFile with the textdocument attachment type is expected to become a pdf in the
            // PDF category.
            var script = new Alternative { AlternativeType = Alternative.AlternativeTypes.ShapeFile };
            script.setAlternativeFileTypeAndCategory("atttype_textdocument");
            Assert.Equal("pdf", script.Filetype);
            Assert.Equal(Alternative.AlternativeCategories.PDF, script.AlternativeCategory);

            // The extension decides the category before the type does, and pdf is always opened.
            var drawing = new Alternative { AlternativeType = Alternative.AlternativeTypes.RevitComponent, FilePath = "x.DWG" };
            // With an empty attachment type, the extension of "x.DWG" is lowercased to "dwg" and
            // sets the category.
            drawing.setAlternativeFileTypeAndCategory("");
            Assert.Equal("dwg", drawing.Filetype);
            Assert.Equal(Alternative.AlternativeCategories.DwgDxf, drawing.AlternativeCategory);
            script.setAlternativeFunctionality(ConstsAndEnums.CADSoftware.Revit);
            Assert.Equal(Alternative.AlternativeFunctionalities.Open, script.AlternativeFunctionality);
        }
    }

    public class ZipTests : UsesDataFolder
    {
        [Fact]
        public void ExtractZipFile_WritesEntriesAndSkipsThoseOutsideTheFolder()
        {
            string folder = Path.Combine(DataFolder.Path, "zip");
            Directory.CreateDirectory(folder);
            string archive = Path.Combine(folder, "a.zip");
            // Disposing the stream finishes the archive before it is extracted.
            using (var zip = new ZipOutputStream(File.Create(archive)))
            {
                // "../outside.txt" would land in the zip folder itself, one level above the
                // target.
                foreach (string name in new[] { "top.txt", "sub/inner.txt", "../outside.txt" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    // Each entry holds its own name, so reading a file shows which entry ended up
                    // where.
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(name);
                    zip.Write(data, 0, data.Length);
                }
            }
            string target = Path.Combine(folder, "out");

            // This call passes null as the third argument.
            Helpers.ExtractZipFile(archive, target, null);

            Assert.Equal("top.txt", File.ReadAllText(Path.Combine(target, "top.txt")));
            Assert.Equal("sub/inner.txt", File.ReadAllText(Path.Combine(target, "sub", "inner.txt")));
            // The entry that climbs out of the target folder must not be written anywhere.
            Assert.False(File.Exists(Path.Combine(folder, "outside.txt")));
        }
    }
}
