/*
 * Runs ProdLib.NodeDotNetHelpers.exe as a separate process inside a Sandbox, one command and an
 * optional JSON argument per run. It parses the single JSON reply, whose Status 0 means success
 * and 1 means an error. CreateLibrary makes a library folder and registers it through CreateMyLib,
 * and the update, remove and list tests build on it. The files the program writes are checked in
 * the library folder and in the sandbox's data folder. The "Programs" collection keeps these tests
 * from running in parallel with the other program tests.
 */
using System.Collections.Generic;
using System.IO;
using ProdLib_Common;
using Xunit;

namespace Programs.Tests
{
    /// <summary>
    /// ProdLib.NodeDotNetHelpers.exe: each command with its JSON, one JSON reply (Status 0 = Success).
    /// </summary>
    [Collection("Programs")]
    public class NodeDotNetHelpersTests
    {
        const string Exe = "ProdLib.NodeDotNetHelpers.exe";

        static Dictionary<string, object> Reply(Sandbox box, params string[] args)
        {
            // The exit code must be 0 even when Status reports an error, because errors come back
            // in the reply, not as an exit code.
            var (code, output) = box.Run(Exe, args);
            Assert.Equal(0, code);
            // The output is trimmed so that a trailing newline does not reach the JSON parser.
            return JsonHelpers.Deserialize<Dictionary<string, object>>(output.Trim());
        }

        /// <summary>A library folder with a space in its name and in a file name, listed through CreateMyLib.</summary>
        static (string Folder, string Guid) CreateLibrary(Sandbox box, string name)
        {
            // The spaces in "my libs" and "door 1.dxf" check that paths survive being passed as
            // process arguments and written into XML.
            string folder = Path.Combine(box.Root, "my libs", name);
            Sandbox.Write(Path.Combine(folder, "door 1.dxf"), "0\nEOF\n");
            Sandbox.Write(Path.Combine(folder, "Windows", "w.pdf"), "pdf");
            // The whole JSON object goes over as one argument.
            var reply = Reply(box, "CreateMyLib", JsonHelpers.Serialize(new Dictionary<string, string> { ["path"] = folder, ["name"] = name }));
            Assert.Equal(0, reply["Status"]);
            // On success, Message holds the new library's GUID.
            return (folder, (string)reply["Message"]);
        }

        [Fact]
        public void CreateMyLib_WritesTheLibraryAndListsIt()
        {
            using (var box = new Sandbox())
            {
                // Embedded double quotes in the name test quoting across the process boundary and
                // into the written XML.
                var (folder, guid) = CreateLibrary(box, "Doors \"and\" windows");
                // The library's dataset is written inside the library folder itself. The file in
                // the Windows subfolder must be listed in it too.
                string supplierData = File.ReadAllText(Path.Combine(folder, "SolriTia.MyLib.Files", "SupplierData.xml"));
                Assert.Contains("door 1.dxf", supplierData);
                Assert.Contains("w.pdf", supplierData);
                // The GUID goes into the custom installed-suppliers list, while the name goes into
                // the custom SolriTia data.
                Assert.Contains(guid, File.ReadAllText(Path.Combine(box.Data, "CustomInstalledSuppliersData.xml")));
                Assert.Contains("Doors \"and\" windows", File.ReadAllText(Path.Combine(box.Data, "CustomSolriTiaData.xml")));
            }
        }

        [Fact]
        public void UpdateMyLib_RereadsTheFolderUnderTheNewName()
        {
            using (var box = new Sandbox())
            {
                var (folder, guid) = CreateLibrary(box, "Doors");
                // This file is added after creation, so it only shows up if the update reads the
                // folder again.
                Sandbox.Write(Path.Combine(folder, "gate 2.dwg"), "dwg");
                var reply = Reply(box, "UpdateMyLib", JsonHelpers.Serialize(new Dictionary<string, string> { ["path"] = folder, ["name"] = "Doors and gates", ["guid"] = guid }));
                Assert.Equal(0, reply["Status"]);
                Assert.Contains("gate 2.dwg", File.ReadAllText(Path.Combine(folder, "SolriTia.MyLib.Files", "SupplierData.xml")));
                Assert.Contains("Doors and gates", File.ReadAllText(Path.Combine(box.Data, "CustomSolriTiaData.xml")));
            }
        }

        [Fact]
        public void RemoveMyLib_TakesTheLibraryOffTheList()
        {
            using (var box = new Sandbox())
            {
                var (folder, guid) = CreateLibrary(box, "Doors");
                Assert.Equal(0, Reply(box, "RemoveMyLib", "{\"guid\":\"" + guid + "\"}")["Status"]);
                Assert.DoesNotContain(guid, File.ReadAllText(Path.Combine(box.Data, "CustomInstalledSuppliersData.xml")));
                // Removing a library only unregisters it; its files stay on disk.
                Assert.True(File.Exists(Path.Combine(folder, "door 1.dxf")));
                // The same GUID is no longer known on the second removal, which gives Status 1.
                Assert.Equal(1, Reply(box, "RemoveMyLib", "{\"guid\":\"" + guid + "\"}")["Status"]);
            }
        }

        [Fact]
        public void GetMyLibs_ListsTheLibrariesAsJsonInMessage()
        {
            using (var box = new Sandbox())
            {
                var (folder, guid) = CreateLibrary(box, "Doors");
                var reply = Reply(box, "GetMyLibs");
                Assert.Equal(0, reply["Status"]);
                // Message is itself a JSON string, so the list is parsed a second time.
                var libs = JsonHelpers.Deserialize<List<Dictionary<string, object>>>((string)reply["Message"]);
                var lib = Assert.Single(libs);
                Assert.Equal(guid, lib["guid"]);
                Assert.Equal("Doors", lib["name"]);
                Assert.Equal(folder, lib["path"]);
                // isCentralized arrives as a JSON boolean, while the directory info below uses the
                // string "false".
                Assert.Equal(false, lib["isCentralized"]);
            }
        }

        [Fact]
        public void GetProdLibDirectoryInfo_GivesTheDataFolder()
        {
            using (var box = new Sandbox())
            {
                var reply = Reply(box, "GetProdLibDirectoryInfo");
                var info = JsonHelpers.Deserialize<Dictionary<string, string>>((string)reply["Message"]);
                Assert.Equal(box.Data, info["prodlibdatapath"]);
                Assert.Equal("false", info["isusecentralizeddatastorage"]);
            }
        }

        [Fact]
        public void CheckXmlFiles_IsSilentOnGoodListsAndAnswersAnErrorOnABrokenOne()
        {
            using (var box = new Sandbox())
            {
                CreateLibrary(box, "Doors");
                // Good lists produce no reply at all. The test therefore calls Run directly,
                // because Reply would fail parsing an empty string.
                var (code, output) = box.Run(Exe, "CheckXmlFiles");
                Assert.Equal(0, code);
                Assert.Equal("", output);

                // a broken list goes to Main's error reply
                Sandbox.Write(Path.Combine(box.Data, "InstalledSuppliersData.xml"), "<InstalledSuppliersDataset><InstalledSuppliers>");
                // The truncated XML makes this list unreadable.
                Assert.Equal(1, Reply(box, "CheckXmlFiles")["Status"]);
            }
        }

        [Fact]
        public void AMissingOrWrongArgumentGetsTheProgramsAnswer()
        {
            using (var box = new Sandbox())
            {
                // With no arguments at all, the reply is Status 1 with the usage text.
                var usage = Reply(box);
                Assert.Equal(1, usage["Status"]);
                Assert.StartsWith("Usage:", (string)usage["Message"]);
                // A command without its JSON, or with a path to a folder that does not exist, gets
                // Status 1.
                Assert.Equal(1, Reply(box, "CreateMyLib")["Status"]);
                Assert.Equal(1, Reply(box, "CreateMyLib", "{\"path\":\"" + Path.Combine(box.Root, "no such folder") + "\"}")["Status"]);
                // An unknown command prints nothing, not even an error reply.
                Assert.Equal("", box.Run(Exe, "NoSuchCommand", "{}").Output);
            }
        }
    }
}
