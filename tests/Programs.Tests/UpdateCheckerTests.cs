using System.IO;
using System.Linq;
using Xunit;

namespace Programs.Tests
{
    /// <summary>
    /// UpdateChecker.exe software | libraries | datafiles, against the web stand-in.
    /// </summary>
    [Collection("Programs")]
    public class UpdateCheckerTests
    {
        const string Exe = "UpdateChecker.exe";
        /// <summary>
        /// A minimal dataset with one supplier; the libraries test serves it and then a copy with
        /// the supplier renamed, so the served content changes between its two runs.
        /// </summary>
        const string Dataset = "<SolriTiaDataset><Suppliers><GUID>s1</GUID><Name>Acme</Name></Suppliers></SolriTiaDataset>";

        [Fact]
        public void Software_SavesTheLatestVersionInfo()
        {
            using (var box = new Sandbox(web: true))
            {
                string versioninfo = Sandbox.Write(Path.Combine(Sandbox.Www, "software", "prodlib", "versioninfo.xml"), "<versioninfo><latestversion><buildnumber>9.1.0.0</buildnumber></latestversion></versioninfo>");
                box.Run(Exe, "software");
                // The saved file must equal the served text exactly, so any reformatting by the
                // program fails here.
                Assert.Equal(File.ReadAllText(versioninfo), File.ReadAllText(Path.Combine(box.Data, "LatestSoftwareVersion.xml")));
            }
        }

        [Fact]
        public void Libraries_DownloadsTheDatasetWhenMissingOrItsHashDiffers()
        {
            using (var box = new Sandbox(web: true))
            {
                string served = Sandbox.Write(Path.Combine(Sandbox.Www, "SolriTiaData.xml"), Dataset);
                string local = Path.Combine(box.Data, "SolriTiaData.xml");
                box.Run(Exe, "libraries");
                Assert.Equal(Dataset, File.ReadAllText(local));

                // The second run finds the local copy from the first run still present, so it
                // covers a file that exists but is out of date, not only a missing one.
                File.WriteAllText(served, Dataset.Replace("Acme", "Acme Oy"));
                box.Run(Exe, "libraries");
                Assert.Contains("Acme Oy", File.ReadAllText(local));
            }
        }

        [Fact]
        public void Datafiles_BringsWebUIClassificationsAndMaterialsUpToDate()
        {
            using (var box = new Sandbox(web: true))
            {
                Sandbox.Write(Path.Combine(Sandbox.Www, "standalone_file_updater_version", "webUI", "index.html"), "<html>new</html>");
                Sandbox.Write(Path.Combine(Sandbox.Www, "standalone_classifications_updater", "ClassificationData.xml"), "<ClassificationDataset />");
                Sandbox.Write(Path.Combine(Sandbox.Www, "standalone_materials_updater_version", "MaterialsData.xml"), "<MaterialsDataset />");
                // An older page is put in place first, so the run must overwrite an existing file
                // rather than only create missing ones.
                Sandbox.Write(Path.Combine(box.Data, "webUI", "index.html"), "<html>old</html>");

                var (code, output) = box.Run(Exe, "datafiles");
                // Only the end of the printed output is checked: the last thing printed for this
                // update type must be True.
                Assert.EndsWith("True", output);
                Assert.Equal("<html>new</html>", File.ReadAllText(Path.Combine(box.Data, "webUI", "index.html")));
                Assert.Equal("<ClassificationDataset />", File.ReadAllText(Path.Combine(box.Data, "ClassificationData.xml")));
                // The materials file is expected in a Materials subfolder, while the
                // classifications file sits directly in the data folder.
                Assert.Equal("<MaterialsDataset />", File.ReadAllText(Path.Combine(box.Data, "Materials", "MaterialsData.xml")));
            }
        }

        [Fact]
        public void AMissingOrUnknownUpdateTypeDoesNothing()
        {
            using (var box = new Sandbox(web: true))
            {
                // With no argument or an unknown one, only the start line is printed, and the data
                // folder then holds nothing but the Addresses.xml the Sandbox wrote, so nothing
                // was fetched.
                Assert.Equal("Main started\n", box.Run(Exe).Output);
                Assert.Equal("Main started\n", box.Run(Exe, "everything").Output);
                Assert.Equal(new[] { "Addresses.xml" }, Directory.GetFileSystemEntries(box.Data).Select(Path.GetFileName));
            }
        }
    }
}
