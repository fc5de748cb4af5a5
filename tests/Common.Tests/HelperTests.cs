/*
 * Exercises the ProdLib_Common helpers that reach outside the process: JSON round trips,
 * culture-independent number parsing, reading XML into a DataSet, file paths and hashes, Mono's
 * registry, the data-folder lookup and HTTP downloads. xUnit makes a new class instance for each
 * test, so each test gets its own temporary folder, created in the constructor and deleted with
 * all its contents by Dispose. Tests that change process-wide state (current culture,
 * XDG_DATA_HOME, registry values, forced data folders) save it first and restore it in a finally
 * block, because later tests read the same state. Downloads are served by an HttpListener on a
 * loopback port inside the test itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using ProdLib_Common;
using Xunit;
using Settings = ProdLib_Common.ClientSettings.ClientSettings;

namespace Common.Tests
{
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps the folders of different tests and runs apart.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "CommonTests_" + Guid.NewGuid().ToString("N"));

        public HelperTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void JsonRoundTrips()
        {
            // Serialize then Deserialize: DataFolderPath must survive the round trip through text.
            var settings = JsonHelpers.Deserialize<CommonHelpers.LocalSettings>(JsonHelpers.Serialize(new CommonHelpers.LocalSettings { DataFolderPath = "/data" }));
            Assert.Equal("/data", settings.DataFolderPath);
            // values read as object come back as .NET primitives, as the IPC invoker needs
            var values = JsonHelpers.Deserialize<Dictionary<string, object>>(JsonHelpers.Serialize(new Dictionary<string, object> { ["s"] = "x", ["i"] = 3, ["d"] = 2.5, ["b"] = true, ["n"] = null }));
            Assert.Equal("x", values["s"]);
            Assert.Equal(3, values["i"]);
            Assert.Equal(2.5, values["d"]);
            Assert.Equal(true, values["b"]);
            Assert.Null(values["n"]);
            // An empty string yields null rather than an exception.
            Assert.Null(JsonHelpers.Deserialize<CommonHelpers.LocalSettings>(""));
        }

        [Fact]
        public void GetParameterReadsADotDecimalUnderAnyLocale()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German uses a comma as decimal separator, so parsing "2.5" with the current culture
            // would not give 2.5; the assertion below requires GetParameter to read the dot
            // anyway.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var par = new Dictionary<string, object> { ["w"] = "2.5", ["h"] = 1.25 };
                Assert.Equal(2.5, CommonHelpers.GetParameter(par, "w", 0.0));
                // Key "x" is absent, so the fourth argument "h" is looked up instead, and its
                // stored double 1.25 is returned as it is.
                Assert.Equal(1.25, CommonHelpers.GetParameter(par, "x", 0.0, "h"));
            }
            finally
            {
                // Restored even when an assertion throws, so later tests see the original culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SafeReadXmlOnMissingValidAndBrokenFiles()
        {
            string missing = Path.Combine(_dir, "sub", "missing.xml");
            // The default mode on a missing file returns false and leaves no file behind.
            Assert.False(new Settings().SafeReadXml(missing));
            Assert.False(File.Exists(missing));
            // CreateIfNotExist still returns false, but the file now exists, along with the "sub"
            // folder it needed.
            Assert.False(new Settings().SafeReadXml(missing, ReadXmlExtension.Mode.CreateIfNotExist));
            Assert.True(File.Exists(missing));

            string valid = Path.Combine(_dir, "valid.xml");
            var written = new Settings();
            // The first argument is read back later as UseCentralizedDataPath and the second as
            // CentralizedDataPath.
            written.Singles.AddSinglesRow(true, "/central");
            written.WriteXml(valid);
            // Each mode, alone or combined as flags, must read the valid file and return its row.
            foreach (var mode in new[] { ReadXmlExtension.Mode.Standard, ReadXmlExtension.Mode.CATCH_SILENT, ReadXmlExtension.Mode.UseCache | ReadXmlExtension.Mode.IgnoreSchema, ReadXmlExtension.Mode.UseCache })
            {
                var read = new Settings();
                Assert.True(read.SafeReadXml(valid, mode));
                Assert.Equal("/central", read.Singles[0].CentralizedDataPath);
            }

            // a file written under another namespace loads only in the modes that ignore it
            string otherNamespace = Path.Combine(_dir, "other.xml");
            // Swaps the DataSet's namespace URI in the written file for a different one.
            File.WriteAllText(otherNamespace, File.ReadAllText(valid).Replace("http://tempuri.org/ClientSettings.xsd", "urn:other"));
            var plain = new Settings();
            // The return value is not checked here; only that no row was loaded.
            plain.SafeReadXml(otherNamespace, ReadXmlExtension.Mode.IgnoreSchema);
            Assert.Equal(0, plain.Singles.Count);
            var ignoring = new Settings();
            Assert.True(ignoring.SafeReadXml(otherNamespace, ReadXmlExtension.Mode.IgnoreSchemaAndDataAndNamespace));
            Assert.True(ignoring.Singles[0].UseCentralizedDataPath);

            string broken = Path.Combine(_dir, "broken.xml");
            File.WriteAllText(broken, "<ClientSettings><Singles>");
            // Silent turns the parse error of the unclosed file into false; the default mode on
            // the next line lets it throw.
            Assert.False(new Settings().SafeReadXml(broken, ReadXmlExtension.Mode.Silent));
            Assert.ThrowsAny<Exception>(() => new Settings().SafeReadXml(broken));

            // Empty clears what the DataSet held before reading
            Assert.True(written.SafeReadXml(valid, ReadXmlExtension.Mode.Empty));
            Assert.Equal(1, written.Singles.Count);
        }

        [Fact]
        public void FileHelpersPathsAndHash()
        {
            // The second path starts with a backslash and uses backslashes, yet the result equals
            // a plain Path.Combine of its parts under _dir: it is not treated as rooted, and the
            // separators are converted.
            Assert.Equal(Path.Combine(_dir, "workingfolder", "a.xml"), FileHelpers.PathCombine(_dir, "\\workingfolder\\a.xml"));
            string file = Path.Combine(_dir, "a.txt");
            File.WriteAllText(file, "abc");
            // The lowercase hex MD5 digest of the three bytes written above.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileHelpers.GetMD5HashFromFile(file));
        }

        [Fact]
        public void ReadRegistryValueUnderMonosRegistry()
        {
            // A unique subkey per run, so no existing key is touched.
            string sub = "SOFTWARE\\ProdLibCommonTests_" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(sub))
            {
                // A DWord value must come back as something castable to int.
                key.SetValue("download_workingfolder", 1, RegistryValueKind.DWord);
                key.SetValue("data_path", "/data");
            }
            try
            {
                // Hive names match in any letter case: lower case here, upper case on the next
                // line.
                Assert.Equal(1, (int)RegistryHelpers.ReadRegistryValue("hkey_current_user\\" + sub, "download_workingfolder", -1));
                Assert.Equal("/data", RegistryHelpers.ReadRegistryValue("HKEY_CURRENT_USER\\" + sub, "data_path", ""));
                // A missing value and a missing key both give back the default -1.
                Assert.Equal(-1, (int)RegistryHelpers.ReadRegistryValue("hkey_current_user\\" + sub, "missing", -1));
                Assert.Equal(-1, (int)RegistryHelpers.ReadRegistryValue("hkey_current_user\\" + sub + "\\missing", "x", -1));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(sub);
            }
        }

        /// <summary>
        /// Called before each lookup, so every step of the test below sees the sources as they
        /// stand at that point.
        /// </summary>
        static string DataFolder()
        {
            CommonHelpers.ForceDataFolderPath("");
            return CommonHelpers.GetDataFolderPath();
        }

        /// <summary>
        /// Checks this order: the machine registry's data_path, then the client settings'
        /// centralized path while UseCentralizedDataPath is true, then DataFolderPath from
        /// LocalSettings.json under XDG_DATA_HOME/ProdLib, then the user registry's
        /// default_data_path, and last XDG_DATA_HOME/ProdLib itself. Each step removes the source
        /// just used, and every result has "ProdLib" appended.
        /// </summary>
        [Fact]
        public void GetDataFolderPathLooksInItsOrder()
        {
            const string key = "SOFTWARE\\ProdLib\\ProdLib";
            string clientSettingsPath = CommonHelpers.GetClientSettingsDatasetPath();
            // The test needs the client settings file absent at the start, and deletes it again in
            // finally.
            Assert.False(File.Exists(clientSettingsPath));
            string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_dir, "local"));
            // Values already in the registry are saved so that finally can put them back.
            object machineDataPath = RegistryHelpers.ReadRegistryValue("hkey_local_machine\\" + key, "data_path", null);
            object userDefaultPath = RegistryHelpers.ReadRegistryValue("hkey_current_user\\" + key, "default_data_path", null);
            try
            {
                using (var machine = Registry.LocalMachine.CreateSubKey(key)) machine.SetValue("data_path", "/registry");
                using (var user = Registry.CurrentUser.CreateSubKey(key)) user.SetValue("default_data_path", "/userdefault");
                var settings = new Settings();
                var single = settings.Singles.AddSinglesRow(true, "/central");
                settings.WriteXml(clientSettingsPath);
                string localSettings = Path.Combine(_dir, "local", "ProdLib", "LocalSettings.json");
                Directory.CreateDirectory(Path.GetDirectoryName(localSettings));
                File.WriteAllText(localSettings, "{\"DataFolderPath\":\"/localsettings\"}");

                Assert.Equal(Path.Combine("/registry", "ProdLib"), DataFolder());
                CommonHelpers.ForceDataFolderPath("", CommonHelpers.EDataFolder.DF_DMD);
                // After forcing an empty DF_DMD path, the DMD folder also comes from the registry,
                // with "DMD" appended.
                Assert.Equal(Path.Combine("/registry", "DMD"), CommonHelpers.GetDataFolderPath(CommonHelpers.EDataFolder.PublicDMDFolder));
                using (var machine = Registry.LocalMachine.CreateSubKey(key)) machine.DeleteValue("data_path");
                Assert.Equal(Path.Combine("/central", "ProdLib"), DataFolder());
                single.UseCentralizedDataPath = false;
                settings.WriteXml(clientSettingsPath);
                Assert.Equal(Path.Combine("/localsettings", "ProdLib"), DataFolder());
                File.Delete(localSettings);
                Assert.Equal(Path.Combine("/userdefault", "ProdLib"), DataFolder());
                using (var user = Registry.CurrentUser.CreateSubKey(key)) user.DeleteValue("default_data_path");
                // With no source left, XDG_DATA_HOME/ProdLib becomes the base, giving
                // _dir/local/ProdLib/ProdLib.
                Assert.Equal(Path.Combine(_dir, "local", "ProdLib", "ProdLib"), DataFolder());
            }
            finally
            {
                File.Delete(clientSettingsPath);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
                using (var machine = Registry.LocalMachine.CreateSubKey(key))
                    if (machineDataPath == null) machine.DeleteValue("data_path", false); else machine.SetValue("data_path", machineDataPath);
                using (var user = Registry.CurrentUser.CreateSubKey(key))
                    if (userDefaultPath == null) user.DeleteValue("default_data_path", false); else user.SetValue("default_data_path", userDefaultPath);
                // No forced path is left behind for later tests.
                CommonHelpers.ForceDataFolderPath("");
                CommonHelpers.ForceDataFolderPath("", CommonHelpers.EDataFolder.DF_DMD);
            }
        }

        [Fact]
        public void ConstsAndEnumsConversions()
        {
            Assert.Equal(new List<ConstsAndEnums.StructuralTypes> { ConstsAndEnums.StructuralTypes.Wall, ConstsAndEnums.StructuralTypes.Beam },
                ConstsAndEnums.StructuralTypesFromString("Wall, nonsense,Beams"));
            Assert.Empty(ConstsAndEnums.StructuralTypesFromString(""));
            // Archicad20 widens to include Archicad20and22; kRevit maps to Revit.
            Assert.Equal(ConstsAndEnums.CADSoftware.Archicad20 | ConstsAndEnums.CADSoftware.Archicad20and22, ConstsAndEnums.GetRelatedCADSoftware(ConstsAndEnums.CADSoftware.Archicad20));
            Assert.Equal(ConstsAndEnums.CADSoftware.Revit, ConstsAndEnums.GetRelatedCADSoftware(ConstsAndEnums.CADSoftware.kRevit));
        }

        [Fact]
        public void FileDownloaderFetchesFromLocalListener()
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // HttpListener can take that port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var server = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Stop or Close makes GetContext throw, which ends this loop and the task.
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    byte[] body = Encoding.UTF8.GetBytes("content of " + context.Request.Url.AbsolutePath);
                    // Any path containing "missing" gets a 404, yet a body is still written.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath.Contains("missing") ? 404 : 200;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var downloader = new FileDownloader("1.0");
                // The "d" folder does not exist yet, so the download must create it.
                string target = Path.Combine(_dir, "d", "file.xml");
                Assert.True(downloader.DownloadFile(url + "file.xml", target, false));
                Assert.Equal("content of /file.xml", File.ReadAllText(target));
                // a failed download leaves the file that was there
                Assert.False(downloader.DownloadFile(url + "missing.xml", target, false));
                Assert.Equal("content of /file.xml", File.ReadAllText(target));
                Assert.True(downloader.DownloadFileDirectly(url + "other.xml", target));
                Assert.Equal("content of /other.xml", File.ReadAllText(target));
                Assert.Equal("content of /hash", FileDownloader.DownloadFileContentAsString(url + "hash"));
                // The 404 reply's body "content of /missing" is not returned; the failure gives an
                // empty string.
                Assert.Equal("", FileDownloader.DownloadFileContentAsString(url + "missing"));
            }
            finally
            {
                // Stopping the listener ends the server task through the exceptions caught in its
                // loop.
                listener.Stop();
                listener.Close();
            }
        }
    }
}
