using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ElreRia;
using Newtonsoft.Json;
using SolriTia.LogRequestModels;
using SolriTia.Logger;
using Xunit;
using static ProdLib_Common.ConstsAndEnums;

namespace Services.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// CodeBase is a URI for the test assembly; LocalPath turns it into a file path, whose
        /// folder also holds the programs started below.
        /// </summary>
        static readonly string BinFolder = Path.GetDirectoryName(new Uri(typeof(StatisticsTests).Assembly.CodeBase).LocalPath);

        internal static Process StartProgram(string exe, string arguments)
        {
            // The exe path is quoted so a folder with spaces still reads as one argument; the
            // arguments are appended as given.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, exe) + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LoggedLinesAreUploadedToTheWebStandInAndBrokenFilesDropped()
        {
            string tmp = Path.Combine(Path.GetTempPath(), "stats_" + Guid.NewGuid().ToString("N"));
            string www = Path.Combine(tmp, "www");
            Directory.CreateDirectory(www);
            Directory.CreateDirectory(Path.Combine(tmp, "data", "ProdLib"));
            int port = FreePort();
            File.WriteAllText(Path.Combine(tmp, "data", "ProdLib", "Addresses.xml"), "<addresses><LOG_V2>http://127.0.0.1:" + port + "</LOG_V2></addresses>");
            // The programs find their data folder through ClientSettings.xml beside ProdLib_Common.dll.
            File.WriteAllText(Path.Combine(BinFolder, "ClientSettings.xml"), "<ClientSettings xmlns=\"http://tempuri.org/ClientSettings.xsd\"><Singles><UseCentralizedDataPath>true</UseCentralizedDataPath><CentralizedDataPath>" + Path.Combine(tmp, "data") + "</CentralizedDataPath></Singles></ClientSettings>");

            // LOG_ files left from earlier runs are removed, so the uploads checked below hold
            // only this test's entries.
            string logFolder = Helpers.GetLogFolder();
            if (Directory.Exists(logFolder))
                foreach (string old in Directory.GetFiles(logFolder, "LOG_*"))
                    File.Delete(old);

            Logger.Log("item-A", "Revit 2024", "/lib/beam.rfa", StructuralTypes.Column);
            Logger.Log(new List<string> { "item-B", "item-C" }, "Bricscad 24", "", StructuralTypes.Items, true);
            MaterialInsertsLogger.LogMaterialInserts("Revit 2024", "sup-1", "item-D",
                new ActionInformation("", ActionInformation.Actions.InsertAlternative, new Alternative { FilePath = "/lib/panel.dwg" }),
                new List<List<PropertyValueInfo>> { new List<PropertyValueInfo> { new PropertyValueInfo { PropertyGUID = "p1", FinalValue = "red;blue" } } });
            // Not an insert: nothing is logged.
            MaterialInsertsLogger.LogMaterialInserts("Revit 2024", "sup-1", "item-E", new ActionInformation("", ActionInformation.Actions.ShowAbout), null);
            // A hand-written file in an unexpected form: it must be removed by the runs, yet
            // nothing from it may appear in the upload.
            File.WriteAllText(Path.Combine(logFolder, "LOG_ITEM_broken.log"), "item-F;.rfa\n");

            Process server = StartProgram("WebServer.exe", port + " \"" + www + "\"");
            try
            {
                // Blocking on this line keeps Statistics from sending before the port is open.
                server.StandardOutput.ReadLine(); // "Serving ..." once it listens
                // One run with no argument and one with materials; together they must upload both
                // kinds of log, and each must end within a minute.
                foreach (string argument in new[] { "", "materials" })
                {
                    Process statistics = StartProgram("SolriTia.Statistics.exe", argument);
                    Assert.True(statistics.WaitForExit(60000));
                }
            }
            finally
            {
                server.Kill();
                File.Delete(Path.Combine(BinFolder, "ClientSettings.xml"));
            }

            // Every LOG_ file, uploaded or broken, must be gone after the runs.
            Assert.Empty(Directory.GetFiles(logFolder, "LOG_*"));
            LogContainer items = JsonConvert.DeserializeObject<LogContainer>(File.ReadAllText(Directory.GetFiles(Path.Combine(www, "logs", "logs_v2")).Single()));
            // Each line joins GUID, extension, structural type, platform, action and extra. item-A
            // logs as Insert with .rfa taken from its path. The list call for item-B and item-C
            // logs each as Placed, with an empty extension because no path was given.
            Assert.Equal(new[] { "item-A;.rfa;Column;Revit 2024;Insert;", "item-B;;Items;Bricscad 24;Placed;", "item-C;;Items;Bricscad 24;Placed;" },
                items.Logs.Select(l => string.Join(";", l.GUID, l.Extension, l.StructType, l.CadPlatform, l.Type, l.Extra)));
            LogData material = JsonConvert.DeserializeObject<LogContainer>(File.ReadAllText(Directory.GetFiles(Path.Combine(www, "logs", "logs_material_v2")).Single())).Logs.Single();
            // The extra holds the supplier and then each property as GUID=value, with the value's
            // semicolons turned into commas: sup-1 and p1 with red;blue give sup-1|p1=red,blue.
            Assert.Equal("item-D;.dwg;Revit 2024;Material;sup-1|p1=red,blue", string.Join(";", material.GUID, material.Extension, material.CadPlatform, material.Type, material.Extra));
            // The temporary folder is deleted only after every assertion has passed.
            Directory.Delete(tmp, true);
        }
    }
}
