using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Programs.Tests
{
    /// <summary>
    /// ProdLib_PostInstaller.exe: each command that Main dispatches, on the sandbox's data folder,
    /// Mono's registry and the files the command names.
    /// </summary>
    [Collection("Programs")]
    public class PostInstallerTests
    {
        const string Exe = "ProdLib_PostInstaller.exe";

        /// <summary>A copy of the program in its own install folder (its libraries come from build/), with these files beside it.</summary>
        static string Install(Sandbox box, params string[] files)
        {
            // The extra files are empty; only their names and subfolders matter to the command's
            // search.
            string folder = Path.Combine(box.Root, "install");
            foreach (string file in files)
                Sandbox.Write(Path.Combine(folder, file), "");
            // The returned path is passed to Run in place of Exe, so the command sees these files
            // beside the program.
            File.Copy(Path.Combine(Sandbox.Build, Exe), Path.Combine(folder, Exe));
            return Path.Combine(folder, Exe);
        }

        static object Value(RegistryKey hive, string key, string name)
        {
            // Gives null when the key is missing. The using block closes the opened key.
            using (RegistryKey opened = hive.OpenSubKey(key))
                return opened?.GetValue(name);
        }

        /// <summary>
        /// The Autodesk plug-in bundle, placed under the sandbox home.
        /// </summary>
        static string Bundle(Sandbox box) => Path.Combine(box.Home, ".config", "Autodesk", "ApplicationPlugins", "ProdLib.bundle");

        [Fact]
        public void Il_UpdatesTheDataCopiesTheBundledLibrariesAndRepointsShortcuts()
        {
            using (var box = new Sandbox(web: true))
            {
                Sandbox.Write(Path.Combine(Sandbox.Www, "SolriTiaData.xml"), "<SolriTiaDataset />");
                // The bundled data sits in a ProdLib folder beside the setup executable whose path
                // /il receives.
                string bundled = Path.Combine(box.Root, "setup", "ProdLib");
                Sandbox.Write(Path.Combine(bundled, "InstalledSuppliersData.xml"), "<InstalledSuppliersDataset><InstalledSuppliers><GUID>i1</GUID><SupplierGUID>s1</SupplierGUID></InstalledSuppliers><InstalledSuppliers><GUID>i2</GUID><SupplierGUID>s2</SupplierGUID></InstalledSuppliers></InstalledSuppliersDataset>");
                Sandbox.Write(Path.Combine(bundled, "ProdLibData.xml"), "<ProdLibData />");
                Sandbox.Write(Path.Combine(bundled, "Suppliers", "s2", "SupplierData.xml"), "<SupplierDataset />");
                // The installed list already holds s1 under GUID i0, with a CustomLibraryPath that
                // must survive the merge.
                Sandbox.Write(Path.Combine(box.Data, "InstalledSuppliersData.xml"), "<InstalledSuppliersDataset><InstalledSuppliers><GUID>i0</GUID><SupplierGUID>s1</SupplierGUID><CustomLibraryPath>kept</CustomLibraryPath></InstalledSuppliers></InstalledSuppliersDataset>");
                // This flag starts out false; /il is expected to set it to true.
                string settings = Sandbox.Write(Path.Combine(box.Home, ".local", "share", "SolriTia", "Settings.xml"), "<UserSettings><Singles><ShowUpdateLibrariesPromptInLibraryManager2>false</ShowUpdateLibrariesPromptInLibraryManager2></Singles></UserSettings>");
                // The shortcut file's first line holds its target, an old Windows install path.
                string shortcut = Sandbox.Write(Path.Combine(box.Home, "Desktop", "ProdLib.lnk"), @"C:\Program Files\ProdLib\ProdLib_StandAlone.exe");

                box.Run(Exe, "/il", Path.Combine(box.Root, "setup", "ProdLib-setup.exe"));

                Assert.Equal("<SolriTiaDataset />", File.ReadAllText(Path.Combine(box.Data, "SolriTiaData.xml")));
                Assert.True(Directory.Exists(Path.Combine(box.DataRoot, "DMD")));
                // The existing s1 row is kept with its CustomLibraryPath, and the bundled s1 row
                // (i1) is not added twice. Only s2, which was missing, is added.
                string installed = File.ReadAllText(Path.Combine(box.Data, "InstalledSuppliersData.xml"));
                Assert.Contains("kept", installed);
                Assert.Contains("<SupplierGUID>s2</SupplierGUID>", installed);
                Assert.DoesNotContain("i1", installed);
                Assert.True(File.Exists(Path.Combine(box.Data, "ProdLibData.xml")));
                Assert.True(File.Exists(Path.Combine(box.Data, "Suppliers", "s2", "SupplierData.xml")));
                Assert.Contains("<ShowUpdateLibrariesPromptInLibraryManager2>true<", File.ReadAllText(settings));
                // The shortcut now points at the standalone program in the build folder.
                Assert.Equal(Path.Combine(Sandbox.Build, "ProdLib.StandAlone.exe"), File.ReadAllLines(shortcut)[0]);
            }
        }

        [Fact]
        public void Su_StartsTheLibraryManager()
        {
            // /su starts the library manager from the ProdLib.Application folder of the build.
            using (var box = new Sandbox())
                Assert.Contains("Library manager stand-in started: ProdLib Manager.exe in " + Path.Combine(Sandbox.Build, "ProdLib.Application"), box.Run(Exe, "/su").Output);
        }

        [Fact]
        public void RestartStandalone_StartsTheStandAloneProgramAfterTheCommand()
        {
            // Arguments after /restartstandalone are passed to the standalone program as they are.
            using (var box = new Sandbox())
                Assert.Contains("ProdLib.StandAlone stand-in started with arguments [--supplier s1]", box.Run(Exe, "/predefinedsupplier", "/restartstandalone", "--supplier s1").Output);
        }

        [Fact]
        public void InstallBc_RegistersTheNewestFittingExtensionForEachBricsCAD()
        {
            using (var box = new Sandbox())
            {
                // Extension 21 lies at the install root, 26 under NetCore, and Net10 holds no
                // extension at all.
                string exe = Install(box, "ProdLib_BcadExtension_21.dll", Path.Combine("NetCore", "ProdLib_BcadExtension_26.dll"), Path.Combine("Net10", "readme.txt"));
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Bricsys");
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Bricsys\BricsCAD\V24x64\en_US");
                // V24 has only its language key, while V26 already has an Applications key. Both
                // versions must get an entry.
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Bricsys\BricsCAD\V26x64\en_US\Applications");
                box.Run(exe, "/installbc");
                string install = Path.GetDirectoryName(exe);
                // For V24 the newest extension not above 24 is 21. For V26 it is 26, found in
                // NetCore.
                Assert.Equal(Path.Combine(install, "ProdLib_BcadExtension_21.dll"), Value(Registry.LocalMachine, @"Software\Bricsys\BricsCAD\V24x64\en_US\Applications\ProdLib", "Loader"));
                Assert.Equal(Path.Combine(install, "NetCore", "ProdLib_BcadExtension_26.dll"), Value(Registry.LocalMachine, @"Software\Bricsys\BricsCAD\V26x64\en_US\Applications\ProdLib", "Loader"));
                Assert.Equal(2, Value(Registry.LocalMachine, @"Software\Bricsys\BricsCAD\V26x64\en_US\Applications\ProdLib", "LoadCtrls"));
            }
        }

        [Fact]
        public void InstallZwcad_RegistersTheLatestOlderExtension()
        {
            using (var box = new Sandbox())
            {
                // Only the 2024 extension exists, so ZWCAD 2025 gets that one.
                string exe = Install(box, "ProdLib_ZWCADExtension_2024.dll");
                Sandbox.SetKey(Registry.LocalMachine, @"SOFTWARE\ZWSOFT");
                Sandbox.SetKey(Registry.LocalMachine, @"SOFTWARE\ZWSOFT\ZWCAD\2025\en-US\Applications");
                box.Run(exe, "/installzwcad");
                Assert.Equal(Path.Combine(Path.GetDirectoryName(exe), "ProdLib_ZWCADExtension_2024.dll"), Value(Registry.LocalMachine, @"SOFTWARE\ZWSOFT\ZWCAD\2025\en-US\Applications\ProdLib", "LOADER"));
                Assert.Equal(1, Value(Registry.LocalMachine, @"SOFTWARE\ZWSOFT\ZWCAD\2025\en-US\Applications\ProdLib", "MANAGED"));
            }
        }

        /// <summary>An ArchiCAD 27 whose Add-Ons folder holds more add-ons than its other folder, one of them directly.</summary>
        static string ArchiCAD(Sandbox box)
        {
            string archicad = Path.Combine(box.Root, "ArchiCAD 27");
            foreach (string addon in new[] { Path.Combine("Add-Ons", "Import", "a.apx"), Path.Combine("Add-Ons", "b.apx"), Path.Combine("Accessories", "Tools", "c.apx") })
                Sandbox.Write(Path.Combine(archicad, addon), "");
            // The command line registered for opening .pln version 27 files is where the
            // ARCHICAD.exe path comes from.
            Sandbox.SetKey(Registry.ClassesRoot, @"ArchiCAD-64.pln.27\shell\open\command", (null, "\"" + Path.Combine(archicad, "ARCHICAD.exe") + "\" \"%1\""));
            return archicad;
        }

        [Fact]
        public void InstallArchicad_CopiesTheAddOnIntoTheAddOnsFolder()
        {
            using (var box = new Sandbox())
            {
                string archicad = ArchiCAD(box);
                // The add-on goes into a ProdLib folder inside Add-Ons, not into Accessories.
                box.Run(Install(box, "ProdLib_ArchiCAD27_Extension.apx"), "/installarchicad");
                Assert.True(File.Exists(Path.Combine(archicad, "Add-Ons", "ProdLib", "ProdLib_ArchiCAD27_Extension.apx")));
            }
        }

        [Fact]
        public void Uninstall_RemovesEveryRegistrationAndAddOn()
        {
            using (var box = new Sandbox())
            {
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Bricsys");
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Bricsys\BricsCAD\V25x64\en_US\Applications\ProdLib", ("Loader", "x.dll"));
                Sandbox.SetKey(Registry.LocalMachine, @"SOFTWARE\ZWSOFT");
                Sandbox.SetKey(Registry.LocalMachine, @"SOFTWARE\ZWSOFT\ZWCAD\2025\en-US\Applications\ProdLib", ("LOADER", "x.dll"));
                // The ZWCAD menu file lies in the DMD folder of the data root.
                string menu = Sandbox.Write(Path.Combine(box.DataRoot, "DMD", "prodlib4zwcad.cuix"), "");
                string addon = Sandbox.Write(Path.Combine(ArchiCAD(box), "Add-Ons", "ProdLib", "ProdLib_ArchiCAD27_Extension.apx"), "");
                box.Run(Exe, "/uninstall");
                // The ProdLib subkeys are gone; their parents were created only so that the vendor
                // keys exist.
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Bricsys\BricsCAD\V25x64\en_US\Applications\ProdLib"));
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZWSOFT\ZWCAD\2025\en-US\Applications\ProdLib"));
                Assert.False(File.Exists(menu));
                Assert.False(File.Exists(addon));
            }
        }

        [Fact]
        public void UninstallTeklaSketchup_RemovesThePluginsOfOldAndNewTeklaAndOfSketchUp()
        {
            using (var box = new Sandbox())
            {
                string tekla = Path.Combine(box.Root, "Tekla");
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Trimble");
                // Tekla 2020 is found through MainDir and Tekla 2023 through EnvDir; the two
                // versions keep their plug-ins in different layouts.
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Trimble\Tekla Structures\2020.0\setup", ("MainDir", tekla));
                Sandbox.SetKey(Registry.LocalMachine, @"Software\Trimble\Tekla Structures\2023.0\setup", ("EnvDir", tekla));
                string old = Sandbox.Write(Path.Combine(tekla, "2020.0", "nt", "bin", "plugins", "ProdLib", "p.dll"), "");
                string current = Sandbox.Write(Path.Combine(tekla, "2023.0", "Environments", "common", "extensions", "ProdLib", "p.dll"), "");
                string bitmap = Sandbox.Write(Path.Combine(tekla, "2023.0", "Bitmaps", "et_element_ProdLib.bmp"), "");
                string script = Sandbox.Write(Path.Combine(box.Home, ".config", "SketchUp", "SketchUp 2023", "SketchUp", "Plugins", "prodlib.rb"), "");
                box.Run(Exe, "/uninstallteklasketchup");
                // The whole ProdLib plug-in folders are deleted, not just the files inside them.
                Assert.False(Directory.Exists(Path.GetDirectoryName(old)));
                Assert.False(Directory.Exists(Path.GetDirectoryName(current)));
                Assert.False(File.Exists(bitmap));
                Assert.False(File.Exists(script));
            }
        }

        [Fact]
        public void FixInstalledSuppliersData_CreatesMissingFilesAndInlinesLogos()
        {
            using (var box = new Sandbox())
            {
                // Entry i2 names a supplier with no SupplierData.xml.
                Sandbox.Write(Path.Combine(box.Data, "InstalledSuppliersData.xml"), "<InstalledSuppliersDataset><InstalledSuppliers><GUID>i1</GUID><SupplierGUID>s1</SupplierGUID></InstalledSuppliers><InstalledSuppliers><GUID>i2</GUID><SupplierGUID>gone</SupplierGUID></InstalledSuppliers></InstalledSuppliersDataset>");
                Sandbox.Write(Path.Combine(box.Data, "Suppliers", "s1", "SupplierData.xml"), "<SupplierDataset><Supplier><GUID>s1</GUID><LogoImageFileGUID>f1</LogoImageFileGUID></Supplier><Files><GUID>f1</GUID><Filename>logo.png</Filename></Files></SupplierDataset>");
                Sandbox.Write(Path.Combine(box.Data, "Suppliers", "s1", "Files", "logo.png"), "PNG");
                box.Run(Exe, "/fixinstalledsuppliersdata");
                // The logo file's bytes "PNG" become the base64 "UE5H" inside a data URI, with a
                // space after the comma.
                Assert.Contains("<LogoFilePath>data:image/png;base64, UE5H</LogoFilePath>", File.ReadAllText(Path.Combine(box.Data, "InstalledSuppliersData.xml")));
                // The user Settings.xml did not exist before, and the command creates it with
                // ShowTutorial set to true.
                Assert.Contains("<ShowTutorial>true</ShowTutorial>", File.ReadAllText(Path.Combine(box.Home, ".local", "share", "SolriTia", "Settings.xml")));
            }
        }

        /// <summary>A supplier whose dataset is on the web stand-in with one file, and whose older dataset is installed.</summary>
        static string Supplier(Sandbox box, string guid)
        {
            // The downloadable file's MD5 is written into the published dataset. The installed
            // dataset has no Files rows, so the manual counts as changed.
            string file = Sandbox.Write(Path.Combine(Sandbox.Www, "suppliers", guid, "files", "docs", "manual.pdf"), "manual of " + guid);
            Sandbox.Write(Path.Combine(Sandbox.Www, "suppliers", guid, "SupplierData.xml"), "<SupplierDataset><Supplier><GUID>" + guid + "</GUID><Name>Acme</Name></Supplier><Folders><GUID>d1</GUID><Name>docs</Name></Folders>"
                + "<Files><GUID>f1</GUID><Filename>manual.pdf</Filename><FolderGUID>d1</FolderGUID><MD5Hash>" + ProdLib_Common.FileHelpers.GetMD5HashFromFile(file) + "</MD5Hash></Files></SupplierDataset>");
            Sandbox.Write(Path.Combine(box.Data, "Suppliers", guid, "SupplierData.xml"), "<SupplierDataset><Supplier><GUID>" + guid + "</GUID><Name>Acme</Name></Supplier></SupplierDataset>");
            // Returns where the manual should appear locally once the update has run.
            return Path.Combine(box.Data, "Suppliers", guid, "Files", "docs", "manual.pdf");
        }

        [Fact]
        public void UpdateSupplier_DownloadsTheDatasetAndItsChangedFiles()
        {
            using (var box = new Sandbox(web: true) { Display = true })
            {
                string manual = Supplier(box, "s9");
                // The supplier GUID is the second argument after the switch. With a single
                // argument the command changes nothing, as the last test shows.
                box.Run(Exe, "/updatesupplier", "x", "s9");
                Assert.Equal("manual of s9", File.ReadAllText(manual));
                Assert.Contains("<Files>", File.ReadAllText(Path.Combine(box.Data, "Suppliers", "s9", "SupplierData.xml")));
                Assert.Contains("<SupplierGUID>s9</SupplierGUID>", File.ReadAllText(Path.Combine(box.Data, "InstalledSuppliersData.xml")));
            }
        }

        [Fact]
        public void UpdateBuildUp_UpdatesBuildUpOnlyWhenItIsInstalled()
        {
            using (var box = new Sandbox(web: true) { Display = true })
            {
                string manual = Supplier(box, "Supplier_BuildUp");
                // With the Suppliers folder gone, BuildUp counts as not installed, and the command
                // must not create it.
                Directory.Delete(Path.Combine(box.Data, "Suppliers"), true);
                box.Run(Exe, "/updatebuildup");
                Assert.False(Directory.Exists(Path.Combine(box.Data, "Suppliers")));

                // Reinstalling the older dataset makes the next /updatebuildup download the
                // manual.
                Supplier(box, "Supplier_BuildUp");
                box.Run(Exe, "/updatebuildup");
                Assert.Equal("manual of Supplier_BuildUp", File.ReadAllText(manual));
            }
        }

        [Fact]
        public void PredefinedSupplier_ListsTheSuppliersNamedByTheInstaller()
        {
            using (var box = new Sandbox())
            {
                // The supplier names come from the installer's file name: after "ProdLib-", split
                // on "--", giving acme and beta.
                box.Run(Exe, "/predefinedsupplier", Path.Combine(box.Root, "ProdLib-acme--beta.exe"));
                Assert.Equal(new[] { "acme", "beta" }, File.ReadAllLines(Path.Combine(box.Data, "install-suppliers.txt")));
            }
        }

        [Fact]
        public void ConfigurePluginPaths_PointsEachRevitManifestAtTheInstallFolder()
        {
            using (var box = new Sandbox())
            {
                // Each RevitAddins subfolder covers one or more Revit versions.
                string addins = Path.Combine(Bundle(box), "RevitAddins");
                string revit2019 = Sandbox.Write(Path.Combine(addins, "2019-2022", "ProdLib.addin"), @"<Assembly>C:\Program Files\ProdLib\ProdLib\BriteRia_2019.dll</Assembly>");
                string revit2025 = Sandbox.Write(Path.Combine(addins, "2025", "ProdLib.addin"), @"<Assembly>C:\Program Files\ProdLib\ProdLib\BriteRia_2025.dll</Assembly>");
                // The install path contains a space and replaces the old Windows folder, while
                // each assembly keeps its file name.
                box.Run(Exe, "/configurepluginpaths_noadmin", "/opt/Prod Lib");
                Assert.Equal("<Assembly>/opt/Prod Lib/BriteRia_2019.dll</Assembly>", File.ReadAllText(revit2019));
                // The 2025 manifest points into the NetCore subfolder, while 2019-2022 points at
                // the install folder itself.
                Assert.Equal("<Assembly>/opt/Prod Lib/NetCore/BriteRia_2025.dll</Assembly>", File.ReadAllText(revit2025));
            }
        }

        /// <summary>
        /// Two Components: one for AutoCAD carrying a dll, one for Revit carrying the addin.
        /// </summary>
        const string PackageContents = "<ApplicationPackage>"
            + "<Components><RuntimeRequirements Platform=\"AutoCAD*\" /><ComponentEntry ModuleName=\"ProdLib_AcadExtension_2014.dll\" /></Components>"
            + "<Components><RuntimeRequirements Platform=\"Revit\" /><ComponentEntry ModuleName=\"ProdLib.addin\" /></Components></ApplicationPackage>";

        [Fact]
        public void ConfigurePackageContentsPaths_WritesModulePathsRelativeToTheBundle()
        {
            using (var box = new Sandbox())
            {
                string contents = Sandbox.Write(Path.Combine(Bundle(box), "PackageContents.xml"), PackageContents);
                // Module names become forward-slash paths relative to the bundle, with the space
                // in "Prod Lib" left as it is.
                box.Run(Exe, "/configurepackagecontentspaths_noadmin", Path.Combine(box.Root, "Prod Lib"));
                Assert.Contains("ModuleName=\"../../../../../Prod Lib/ProdLib_AcadExtension_2014.dll\"", File.ReadAllText(contents));
            }
        }

        [Fact]
        public void RemoveBundleAutocadEntries_KeepsOnlyTheOtherProducts()
        {
            using (var box = new Sandbox())
            {
                string contents = Sandbox.Write(Path.Combine(Bundle(box), "PackageContents.xml"), PackageContents);
                // The whole AutoCAD Components entry goes; the Revit one stays.
                box.Run(Exe, "/removebundleautocadentries_noadmin", "/opt/ProdLib");
                string text = File.ReadAllText(contents);
                Assert.DoesNotContain("AutoCAD", text);
                Assert.Contains("ProdLib.addin", text);
            }
        }

        [Fact]
        public void ClearElectronCache_DeletesTheManagersCache()
        {
            using (var box = new Sandbox())
            {
                // The cache folder is the parent of the file written here.
                string cache = Path.GetDirectoryName(Sandbox.Write(Path.Combine(box.Home, ".config", "ProdLib Manager", "Cache", "data_1"), ""));
                box.Run(Exe, "/clearelectroncache", "1");
                Assert.False(Directory.Exists(cache));
            }
        }

        [Fact]
        public void AMissingOrWrongArgumentChangesNothing()
        {
            using (var box = new Sandbox())
            {
                // The configure command would rewrite this manifest if it ran.
                string bundle = Sandbox.Write(Path.Combine(Bundle(box), "RevitAddins", "2018", "ProdLib.addin"), "<Assembly>BriteRia_2018.dll</Assembly>");
                // No arguments, an installer name without suppliers, a configure without a path,
                // and an update with a single argument. Each must exit with 0 and print nothing.
                foreach (string[] args in new[] { new string[0], new[] { "/predefinedsupplier", "setup.exe" }, new[] { "/configurepluginpaths_noadmin" }, new[] { "/updatesupplier", "s1" } })
                    Assert.Equal((0, ""), box.Run(Exe, args));
                // Only Addresses.xml is in the data folder, so none of these runs wrote anything
                // there.
                Assert.Equal(new[] { "Addresses.xml" }, Directory.GetFileSystemEntries(box.Data).Select(Path.GetFileName));
                Assert.Equal("<Assembly>BriteRia_2018.dll</Assembly>", File.ReadAllText(bundle));
            }
        }
    }
}
