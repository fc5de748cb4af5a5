/*
 * Tests the client UI's local-library management and its data-file updater against a temporary
 * data folder and a local HTTP server. DataFolderFixture is shared by the whole test class. It
 * forces the data folder path, starts an HttpListener on a free loopback port that answers from
 * the Served dictionary, and points the updater's web path at that listener through Addresses.xml.
 * The library tests add, update and remove a folder as a library and read the generated supplier
 * data and installed list back from disk. The update test fills Served with manifests and files,
 * then checks which local files changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ElreRia;
using MyLibrary;
using ProdLib_Common;
using SolriTia.ClientUI;
using Xunit;

namespace ClientUI.Tests
{
    /// <summary>
    /// One data folder for the whole class: the data folder path and UpdateManager's server address are
    /// read once per process.
    /// </summary>
    public class DataFolderFixture : IDisposable
    {
        /// <summary>
        /// Deleted as a whole in Dispose. The data folder sits one level below it, so a path that
        /// climbs two levels out of the data folder lands beside Root.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "clientui_tests_" + Guid.NewGuid().ToString("N"));
        public string DataFolder => Path.Combine(Root, "data");
        public readonly HttpListener Listener = new HttpListener();
        /// <summary>
        /// Maps "path?query", or a bare path, to a response body. Tests write it while the server
        /// thread reads it, hence the lock on both sides.
        /// </summary>
        public readonly Dictionary<string, string> Served = new Dictionary<string, string>();
        public readonly string Address;

        public DataFolderFixture()
        {
            Directory.CreateDirectory(DataFolder);
            CommonHelpers.ForceDataFolderPath(DataFolder);

            // Port 0 lets the system pick a free port; the probe stops at once so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port;
            Listener.Prefixes.Add(Address + "/");
            Listener.Start();
            // A background thread, so it cannot keep the test process alive.
            new Thread(serve) { IsBackground = true }.Start();

            // The updater takes its web root from this file, so every request goes to the local
            // listener.
            File.WriteAllText(Path.Combine(DataFolder, "Addresses.xml"),
                "<addresses><StandaloneFileUpdaterWebPath>" + Address + "</StandaloneFileUpdaterWebPath></addresses>");
        }

        // Answers "path?query" from Served; an unknown address gets 404.
        private void serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose stops the listener, which ends the thread.
                try { ctx = Listener.GetContext(); } catch { return; }
                string key = ctx.Request.Url.AbsolutePath + ctx.Request.Url.Query;
                string body;
                lock (Served)
                {
                    // The key is unescaped, so a %5C in the query matches a key written with a
                    // literal backslash. Failing that, an entry under the bare path answers any
                    // query.
                    if (!Served.TryGetValue(Uri.UnescapeDataString(key), out body))
                        Served.TryGetValue(ctx.Request.Url.AbsolutePath, out body);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                // No entry gives a 404 with an empty body.
                ctx.Response.StatusCode = body == null ? 404 : 200;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            Listener.Stop();
            // Cleanup failures are ignored so that a locked file cannot fail the run.
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    public class ClientUITests : IClassFixture<DataFolderFixture>
    {
        private readonly DataFolderFixture _fx;

        public ClientUITests(DataFolderFixture fx)
        {
            _fx = fx;
        }

        /// <summary>
        /// The library keeps its generated catalogue in a subfolder of the library folder itself;
        /// reading it must succeed.
        /// </summary>
        private static SupplierDataset readSupplierData(string libraryPath)
        {
            var ds = new SupplierDataset();
            Assert.True(ds.SafeReadXml(Path.Combine(libraryPath, "SolriTia.MyLib.Files", "SupplierData.xml"), ReadXmlExtension.Mode.CATCH_SILENT));
            return ds;
        }

        private static InstalledSuppliersDataset readList()
        {
            var ds = new InstalledSuppliersDataset();
            // No file yet means no library has been added, so the list comes back empty.
            string path = Helpers.GetCustomInstalledSuppliersDatasetPath();
            if (File.Exists(path))
                ds.SafeReadXml(path, ReadXmlExtension.Mode.CATCH_SILENT);
            return ds;
        }

        [Fact]
        public void MyLib_AddUpdateRemove_ListsTheFolderAsALibrary()
        {
            string lib = Path.Combine(_fx.Root, "Parts");
            Directory.CreateDirectory(Path.Combine(lib, "Bolts"));
            File.WriteAllText(Path.Combine(lib, "plate.dwg"), "a");
            File.WriteAllText(Path.Combine(lib, "Bolts", "m8.dxf"), "b");

            var mylib = new MyLib();
            // On success, the message carries the GUID of the new row in the installed list.
            ReturnMessage added = mylib.AddMyLib(lib, "My parts", false, "", false);
            Assert.Equal(ReturnMessage.ResponseStatus.Success, added.Status);

            var row = readList().InstalledSuppliers.Single(r => r.GUID == added.Message);
            // The row stores the folder's full path.
            Assert.Equal(Path.GetFullPath(lib), row.CustomLibraryPath);
            SupplierDataset ds = readSupplierData(lib);
            Assert.Equal("My parts", ds.Supplier.Single(s => s.GUID == row.SupplierGUID).Name);
            // Each file becomes an item named without its extension. A subfolder becomes a
            // category and the parent of its files, and the file extension sets the attachment's
            // file type.
            Assert.Equal(new[] { "m8", "plate" }, ds.Items.Select(i => i.Name).OrderBy(n => n).ToArray());
            var bolts = ds.Categories.Single(c => c.Name == "Bolts");
            var m8 = ds.Items.Single(i => i.Name == "m8");
            Assert.Equal(bolts.GUID, m8.ParentCategoryGUID);
            Assert.Equal("Filetype_dxf", ds.Attachments.Single(a => a.ParentGUID == m8.GUID).FileTypeGUID);

            // A file added later appears on update; the items there keep their GUIDs; "" keeps the name.
            File.WriteAllText(Path.Combine(lib, "Bolts", "m10.dxf"), "c");
            Assert.Equal(ReturnMessage.ResponseStatus.Success, mylib.UpdateLibrary("", lib, added.Message).Status);
            ds = readSupplierData(lib);
            Assert.Equal(3, ds.Items.Count);
            Assert.Equal(m8.GUID, ds.Items.Single(i => i.Name == "m8").GUID);
            Assert.Equal("My parts", ds.Supplier[0].Name);

            Assert.Equal(ReturnMessage.ResponseStatus.Success, mylib.RemoveMyLib(added.Message).Status);
            Assert.DoesNotContain(readList().InstalledSuppliers, r => r.GUID == added.Message);
            // Removing a library drops only its list entry; the library's files stay on disk.
            Assert.True(File.Exists(Path.Combine(lib, "plate.dwg")));
        }

        [Fact]
        public void MyLib_RefusesMissingFolderListedFolderAndUnknownLibrary()
        {
            var mylib = new MyLib();
            Assert.Equal(ReturnMessage.ResponseStatus.Error, mylib.AddMyLib(Path.Combine(_fx.Root, "nothing"), "x", false, "", false).Status);
            // A missing folder makes UpdateLibrary throw rather than return an Error status.
            Assert.Throws<DirectoryNotFoundException>(() => mylib.UpdateLibrary("x", Path.Combine(_fx.Root, "nothing"), "g"));
            Assert.Equal(ReturnMessage.ResponseStatus.Error, mylib.RemoveMyLib("no-such-library").Status);

            string lib = Path.Combine(_fx.Root, "Twice");
            Directory.CreateDirectory(lib);
            ReturnMessage first = mylib.AddMyLib(lib, "Twice", false, "", false);
            Assert.Equal(ReturnMessage.ResponseStatus.Success, first.Status);
            // Adding the same folder a second time fails and leaves one row for it.
            Assert.Equal(ReturnMessage.ResponseStatus.Error, mylib.AddMyLib(lib, "Twice", false, "", false).Status);
            Assert.Single(readList().InstalledSuppliers, r => r.CustomLibraryPath == Path.GetFullPath(lib));
            mylib.RemoveMyLib(first.Message);
        }

        private static string sha256(string text)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
        }

        [Fact]
        public void UpdateDataFiles_FetchesMissingAndChangedFilesAgainstTheManifests()
        {
            string data = _fx.DataFolder;
            Directory.CreateDirectory(Path.Combine(data, "webUI"));
            File.WriteAllText(Path.Combine(data, "webUI", "index.html"), "old");
            // same.js is not served: fetching it would fail the update.
            File.WriteAllText(Path.Combine(data, "webUI", "same.js"), "kept");
            lock (_fx.Served)
            {
                // Each C# "\\\\" is one JSON-escaped backslash, so the paths read
                // solritia\webUI\...; the assertions show that solritia\ maps to the data folder.
                // index.html differs from its hash and is fetched, same.js matches and is left
                // alone, a.css is missing and is fetched into a new css folder, and outside.txt
                // climbs two levels out.
                _fx.Served["/standalone_file_updater_version/getwebuifolderinfo.php"] =
                    "{\"masterHash\":\"m\",\"files\":[" +
                    "{\"path\":\"solritia\\\\webUI\\\\index.html\",\"hash\":\"" + sha256("new") + "\"}," +
                    "{\"path\":\"solritia\\\\webUI\\\\same.js\",\"hash\":\"" + sha256("kept") + "\"}," +
                    "{\"path\":\"solritia\\\\webUI\\\\css\\\\a.css\",\"hash\":\"" + sha256("css") + "\"}," +
                    "{\"path\":\"solritia\\\\..\\\\..\\\\outside.txt\",\"hash\":\"x\"}]}";
                _fx.Served["/standalone_file_updater_version/getfile.php?filepath=solritia\\webUI\\index.html"] = "new";
                _fx.Served["/standalone_file_updater_version/getfile.php?filepath=solritia\\webUI\\css\\a.css"] = "css";
                // Served, so the last assertion can only pass if the updater leaves this entry out
                // of the data folder's parent.
                _fx.Served["/standalone_file_updater_version/getfile.php?filepath=solritia\\..\\..\\outside.txt"] = "bad";
                // The classifications answer has a single hash; the local file has no matching
                // content, so ClassificationData.xml is fetched.
                _fx.Served["/standalone_classifications_updater/getclassificationhash.php"] = "{\"path\":\"\",\"hash\":\"" + sha256("<classes/>") + "\"}";
                _fx.Served["/standalone_classifications_updater/getclassifications.php"] = "<classes/>";
                _fx.Served["/standalone_materials_updater_version/getmaterialsinfo.php"] =
                    "{\"masterHash\":\"m\",\"files\":[{\"path\":\"Materials\\\\MaterialsData.xml\",\"hash\":\"" + sha256("<m/>") + "\"}]}";
                _fx.Served["/standalone_materials_updater_version/getfile.php?filepath=Materials\\MaterialsData.xml"] = "<m/>";
            }

            // The whole run must report success even with the outside.txt entry in the manifest.
            Assert.True(UpdateManager.updateDataFiles());

            Assert.Equal("new", File.ReadAllText(Path.Combine(data, "webUI", "index.html")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(data, "webUI", "same.js")));
            Assert.Equal("css", File.ReadAllText(Path.Combine(data, "webUI", "css", "a.css")));
            Assert.Equal("<classes/>", File.ReadAllText(Path.Combine(data, "ClassificationData.xml")));
            Assert.Equal("<m/>", File.ReadAllText(Path.Combine(data, "Materials", "MaterialsData.xml")));
            // Root's parent is two levels above the data folder, where solritia\..\..\outside.txt
            // would resolve.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(_fx.Root), "outside.txt")));
        }
    }
}
