/*
 * Runs one post-install or pre-uninstall task for the ProdLib desktop install, chosen by the first
 * command-line switch. The tasks refresh libraries and shortcuts, register or remove add-ins for
 * BricsCAD, ZwCAD, Tekla Structures, SketchUp and ArchiCAD, rewrite the Revit and AutoCAD bundle
 * manifests, and repair the supplier XML data. Main lowers and trims the switch, calls one group
 * of helpers, and for most switches swallows any exception so that a failing step still ends the
 * process normally. The helpers keep no shared in-memory state and meet only through files in the
 * program folder, the public data folders and each host application's registry keys. Source files
 * are looked up next to the running executable through AssemblyDirectory or the ElreRia helpers.
 */
using LibraryManager;
using Microsoft.Win32;
using SolriTia.ClientUI;
using ElreRia;
using ProdLib_Common;
using Shell32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace ProdLib_PostInstaller
{
    /// <summary>
    /// Every step is a static method with no static fields. Each call works only on the file system
    /// and the registry, so the methods can run in any order that Main or the other helpers choose.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                var argflag = args[0];
                // Missing operands default to empty strings rather than null, so the IsNullOrEmpty
                // guards below and the ToLower call on arg1 never see null.
                var arg1 = "";
                var arg2 = "";
                if (args.Length > 1)
                {
                    arg1 = args[1];
                }
                if (args.Length > 2)
                {
                    arg2 = args[2];
                }

                // Every comparison lowers and trims the switch first, so "/IL " and "/il" select
                // the same branch.
                if (argflag.ToLower().Trim() == "/il")
                {
                    // Unlike the other branches, this call has no surrounding catch here, so an
                    // exception that PostInstallOperations does not handle itself escapes Main.
                    PostInstallOperations(args);
                }
                else if (argflag.ToLower().Trim() == "/su")
                {
                    try
                    {
                        PostInstallOperationsSkipSilent();
                    }
                    catch
                    {
                    }
                }
                else if (argflag.ToLower().Trim() == "/installbc")
                {
                    try
                    {
                        RegisterBricsCADExtensions();
                    }
                    catch (Exception e)
                    { }
                }
                else if (argflag.ToLower().Trim() == "/installzwcad")
                {
                    try
                    {
                        RegisterZwCADExtensions();
                    }
                    catch (Exception e)
                    { }
                }
                else if (argflag.ToLower().Trim() == "/uninstallteklasketchup")
                {
                    try
                    {
                        UnInstallTeklaExtensions();
                        UnInstallSketchUpExtensions();
                    }
                    catch (Exception e)
                    { }
                }
                else if (argflag.ToLower().Trim() == "/installarchicad")
                {
                    try
                    {
                        // The versions are tried from newest to oldest. A version that is not
                        // installed only returns false and the next line still runs, but an
                        // exception stops the remaining versions.
                        InstallArchicadExtension("ProdLib_ArchiCAD27_Extension.apx", "27");
                        InstallArchicadExtension("ProdLib_ArchiCAD26_Extension.apx", "26");
                        InstallArchicadExtension("ProdLib_ArchiCAD25_Extension.apx", "25");
                        InstallArchicadExtension("ProdLib_ArchiCAD24_Extension.apx", "24");
                        InstallArchicadExtension("ProdLib_ArchiCAD23_Extension.apx", "23");
                        InstallArchicadExtension("ProdLib_ArchiCAD22_Extension.apx", "22");
                        InstallArchicadExtension("ProdLib_ArchiCAD21_Extension.apx", "21");
                    }
                    catch (Exception e)
                    { }
                }
                else if (argflag.ToLower().Trim() == "/uninstall")
                {
                    try
                    {
                        PreUninstallOperations();
                    }
                    catch
                    {
                    }
                }
                else if (argflag.ToLower().Trim() == "/fixinstalledsuppliersdata")
                {
                    try
                    {
                        // CheckXmlFiles runs first because it creates InstalledSuppliersData.xml
                        // when the file is absent. Without it, the logo pass would log that the
                        // file is missing and return. This is the only branch whose errors are
                        // logged instead of dropped.
                        CheckXmlFiles();
                        PopulateInstalledSuppliersXMLWithBase64Logos();
                    }
                    catch (Exception e)
                    {
                        WriteInstallLog("Error in installedsuppliersdata: " + e.Message, true);
                    }
                }
                else if (argflag.ToLower().Trim() == "/updatebuildup")
                {
                    try
                    {
                        UpdateBuildUpIfInstalled();
                    }
                    catch
                    {
                    }
                }
                else if (argflag.ToLower().Trim() == "/updatesupplier" && !String.IsNullOrEmpty(arg2))
                {
                    try
                    {
                        UpdateSupplier(arg2);
                    }
                    catch
                    {

                    }
                }
                else if (argflag.ToLower().Trim() == "/predefinedsupplier" && !String.IsNullOrEmpty(arg1))
                {
                    // The predefined-supplier switch takes its installer file name from the second
                    // argument.
                    try
                    {
                        AddPredefinedSupplierFile(arg1);
                    }
                    catch
                    {

                    }
                }
                else if (argflag.ToLower().Trim() == "/configurepluginpaths" && !String.IsNullOrEmpty(arg1))
                {
                    try
                    {
                        // The admin variants pass true so that the machine-wide bundle folders are
                        // used. The "_noadmin" variants pass false and work on the current user's
                        // roaming bundle instead.
                        ConfigurePluginPaths(arg1, true);
                    }
                    catch
                    {

                    }
                }
                else if (argflag.ToLower().Trim() == "/configurepluginpaths_noadmin" && !String.IsNullOrEmpty(arg1))
                {
                    try
                    {
                        ConfigurePluginPaths(arg1, false);
                    }
                    catch
                    {

                    }
                }
                else if (argflag.ToLower().Trim() == "/configurepackagecontentspaths" && !String.IsNullOrEmpty(arg1))
                {
                    try
                    {
                        ConfigurePackageContentsPath(arg1, true, false);
                    }
                    catch
                    {

                    }
                }
                else if (argflag.ToLower().Trim() == "/configurepackagecontentspaths_noadmin" && !String.IsNullOrEmpty(arg1))
                {
                    try
                    {
                        ConfigurePackageContentsPath(arg1, false, false);
                    }
                    catch
                    {

                    }
                }
                else if (argflag.ToLower().Trim() == "/removebundleautocadentries" && !String.IsNullOrEmpty(arg1))
                {
                    try
                    {
                        // The same manifest routine serves both purposes: the third flag false
                        // rewrites AutoCAD module paths, and true removes the AutoCAD components.
                        ConfigurePackageContentsPath(arg1, true, true);
                    }
                    catch
                    {

                    }
                }
                else if (argflag.ToLower().Trim() == "/removebundleautocadentries_noadmin" && !String.IsNullOrEmpty(arg1))
                {
                    try
                    {
                        ConfigurePackageContentsPath(arg1, false, true);
                    }
                    catch
                    {
                    }
                }
                else if (argflag.ToLower().Trim() == "/clearelectroncache" && !String.IsNullOrEmpty(arg1))
                {
                    try
                    {
                        ClearElectronCache();

                    }
                    catch
                    {

                    }
                }
                
                // Runs after whichever branch above was taken, so a task can be chained with a
                // restart. For example, args {"/updatesupplier", "/restartstandalone", "abc_Name"}
                // first updates supplier "abc_Name" and then starts the stand-alone app with
                // "abc_Name" as its whole argument string.
                if ( arg1.ToLower().Trim() == "/restartstandalone" && !String.IsNullOrEmpty(arg2) )
                {
                    var dir = ProdLib_PostInstaller.Program.AssemblyDirectory;

                    // The stand-alone executable is expected next to this one. If it is not found,
                    // the user gets an error box and nothing is started.
                    var exePath = ProdLib_Common.FileHelpers.PathCombine(dir, "ProdLib.StandAlone.exe");
                    var exeArguments = arg2;
                    if (System.IO.File.Exists(exePath))
                    {
                        System.Diagnostics.Process.Start(exePath, exeArguments);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Could not find " + exePath.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                }
            }
        }


        /// <summary>
        /// Deletes the "ProdLib Manager\Cache" folder under the current user's roaming AppData,
        /// recursively. A missing folder is not an error.
        /// </summary>
        private static void ClearElectronCache()
        {
            var cachePath = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            "ProdLib Manager",
            "Cache");

            if (System.IO.Directory.Exists(cachePath))
            {
                System.IO.Directory.Delete(cachePath, true);
            }

        }

        /// <summary>
        /// Points the Revit .addin manifests inside the ProdLib bundle at the assemblies in
        /// dirpath. admin chooses between the machine-wide bundle locations and the per-user
        /// roaming one.
        /// </summary>
        private static void ConfigurePluginPaths(string dirpath, bool admin)
        {

            // Walks each RevitAddins folder and edits the manifest in every version subfolder. The
            // subfolder name decides which default Assembly text is searched and which DLL path
            // replaces it.
            void changeRevitAddInAssemlyPath(string apppath, bool isAdmin)
            {
                var directoriesToConfigure = new List<string>();
                // In admin mode both the ProgramData and the Program Files bundles are updated. A
                // folder that does not exist makes GetDirectories throw, which ends the whole call
                // and is swallowed by Main.
                if (isAdmin)
                {
                    directoriesToConfigure.Add(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Autodesk", "ApplicationPlugins", "ProdLib.bundle", "RevitAddins"));
                    directoriesToConfigure.Add(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Autodesk", "ApplicationPlugins", "ProdLib.bundle", "RevitAddins"));
                }
                else
                {
                    directoriesToConfigure.Add(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Autodesk", "ApplicationPlugins", "ProdLib.bundle", "RevitAddins"));
                }

                foreach (var directoryToConfigure in directoriesToConfigure)
                {
                    string[] dirs = System.IO.Directory.GetDirectories(directoryToConfigure);
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        var basename = System.IO.Path.GetFileName(dirs[i]);
                        // The names are matched exactly and case-sensitively. Any name not in this
                        // list, such as "2027", falls to the last branch.
                        if (basename == "2016-2017")
                        {
                            var filepath = System.IO.Path.Combine(dirs[i], "ProdLib_2015.addin");
                            if (File.Exists(filepath))
                            {
                                // The two oldest layouts search for a bare DLL file name. The
                                // later ones search for an absolute default path under C:\Program
                                // Files\ProdLib\ProdLib, so only a manifest that still holds that
                                // exact text is changed.
                                FileStringChange(filepath, "<Assembly>BriteRia_2016.dll</Assembly>", "<Assembly>" + System.IO.Path.Combine(apppath, "BriteRia_2016.dll") + "</Assembly>");
                            }
                        }
                        else if (basename == "2018")
                        {
                            var filepath = System.IO.Path.Combine(dirs[i], "ProdLib.addin");
                            if (File.Exists(filepath))
                            {
                                FileStringChange(filepath, "<Assembly>BriteRia_2018.dll</Assembly>", "<Assembly>" + System.IO.Path.Combine(apppath, "BriteRia_2018.dll") + "</Assembly>");
                            }
                        }
                        else if (basename == "2019-2022")
                        {
                            var filepath = System.IO.Path.Combine(dirs[i], "ProdLib.addin");
                            if (File.Exists(filepath))
                            {
                                // Because the search text is the exact default element, a manifest
                                // that was already rewritten has no match, and running the routine
                                // again leaves it unchanged.
                                FileStringChange(filepath, "<Assembly>C:\\Program Files\\ProdLib\\ProdLib\\BriteRia_2019.dll</Assembly>", "<Assembly>" + System.IO.Path.Combine(apppath, "BriteRia_2019.dll") + "</Assembly>");
                            }
                        }
                        else if (basename == "2023-2024")
                        {
                            var filepath = System.IO.Path.Combine(dirs[i], "ProdLib.addin");
                            if (File.Exists(filepath))
                            {
                                FileStringChange(filepath, "<Assembly>C:\\Program Files\\ProdLib\\ProdLib\\BriteRia_2023.dll</Assembly>", "<Assembly>" + System.IO.Path.Combine(apppath, "BriteRia_2023.dll") + "</Assembly>");
                            }
                        }
                        else if (basename == "2025")
                        {
                            // Process .addin file
                            var filepath = System.IO.Path.Combine(dirs[i], "ProdLib.addin");
                            if (File.Exists(filepath))
                            {
                                // From 2025 on the DLL sits in a subfolder. For example, apppath
                                // "D:\Apps\ProdLib" gives
                                // "<Assembly>D:\Apps\ProdLib\NetCore\BriteRia_2025.dll</Assembly>".
                                var newAssemblyPath = $"<Assembly>{System.IO.Path.Combine(apppath, "NetCore", "BriteRia_2025.dll")}</Assembly>";
                                FileStringChange(filepath, "<Assembly>C:\\Program Files\\ProdLib\\ProdLib\\BriteRia_2025.dll</Assembly>", newAssemblyPath);
                            }
                        }
                        else if (basename == "2026")
                        {

                            // Process .addin file
                            var filepath = System.IO.Path.Combine(dirs[i], "ProdLib.addin");
                            if (File.Exists(filepath))
                            {
                                var newAssemblyPath = $"<Assembly>{System.IO.Path.Combine(apppath, "NetCore", "BriteRia_2026.dll")}</Assembly>";
                                FileStringChange(filepath, "<Assembly>C:\\Program Files\\ProdLib\\ProdLib\\BriteRia_2026.dll</Assembly>", newAssemblyPath);


                            }
                        }
                        else // 2027 or whatever later on
                        {
                            // Process .addin file
                            var filepath = System.IO.Path.Combine(dirs[i], "ProdLib.addin");
                            if (File.Exists(filepath))
                            {
                                // Every unlisted folder name is given the Net10 build named
                                // BriteRia_2027.dll, whatever year the folder stands for.
                                var newAssemblyPath = $"<Assembly>{System.IO.Path.Combine(apppath, "Net10", "BriteRia_2027.dll")}</Assembly>";
                                FileStringChange(filepath, "<Assembly>C:\\Program Files\\ProdLib\\ProdLib\\BriteRia_2027.dll</Assembly>", newAssemblyPath);
                            }
                        }
                    }
                }
            }

            // Whole-file text substitution. string.Replace changes every occurrence, using ordinal
            // matching. A missing file is skipped, and read or write errors are dropped, so a
            // failed edit leaves the file as it was or partly written without any report.
            void FileStringChange(string filepath, string searchstring, string replacestring)
            {
                if (System.IO.File.Exists(filepath))
                {
                    try
                    {
                        var filetext = System.IO.File.ReadAllText(filepath);
                        filetext = filetext.Replace(searchstring, replacestring);
                        System.IO.File.WriteAllText(filepath, filetext);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            // The local functions above are only declared. This line is the actual work of the
            // method.
            changeRevitAddInAssemlyPath(dirpath, admin);
        }

        /// <summary>
        /// Edits the ProdLib bundle's PackageContents.xml. It either rewrites the AutoCAD
        /// ModuleName attributes to paths relative to the manifest, or deletes the AutoCAD
        /// components entirely when removeAcad is true.
        /// </summary>
        private static void ConfigurePackageContentsPath(string dirpath, bool admin, bool removeAcad)
        {

            void changePackageContentsModuleName(string apppath, bool isAdmin, bool removeAcadContent)
            {
                var filepath = "";
                var desktopfilepath = "";
                // Admin mode has two manifests, one under ProgramData and one under Program Files.
                // Per-user mode has only the roaming one, which leaves desktopfilepath empty so
                // that the second manifest is skipped further down.
                if (isAdmin)
                {
                    filepath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Autodesk", "ApplicationPlugins", "ProdLib.bundle", "PackageContents.xml");
                    desktopfilepath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Autodesk", "ApplicationPlugins", "ProdLib.bundle", "PackageContents.xml");
                }
                else
                {
                    filepath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Autodesk", "ApplicationPlugins", "ProdLib.bundle", "PackageContents.xml");
                }
                if (!removeAcadContent)
                {
                    // ModuleName has to be relative to the manifest's folder. MakeRelativeUri
                    // resolves against the folder that holds PackageContents.xml. For example, a
                    // manifest in C:\ProgramData\Autodesk\ApplicationPlugins\ProdLib.bundle and
                    // apppath C:\Program Files\ProdLib\ProdLib give "../../../../Program
                    // Files/ProdLib/ProdLib/ProdLib_AcadExtension_2014.dll".
                    var u0 = new Uri(filepath);
                    // Only "%20" is turned back into a space. Any other escaped character stays
                    // percent-encoded in the attribute, and Path.Combine with one argument returns
                    // the string unchanged.
                    var dllpath0 = u0.MakeRelativeUri(new Uri(System.IO.Path.Combine(apppath, "ProdLib_AcadExtension_2014.dll"))).ToString().Replace("%20", " ");
                    var moduleName0 = (System.IO.Path.Combine(dllpath0));
                    FileStringChange(filepath, "ModuleName=\"ProdLib_AcadExtension_2014.dll\"", "ModuleName=\"" + moduleName0 + "\"");

                    var dllpath1 = u0.MakeRelativeUri(new Uri(System.IO.Path.Combine(apppath, "NetCore", "ProdLib_AcadExtension_2025.dll"))).ToString().Replace("%20", " ");
                    var moduleName1 = (System.IO.Path.Combine(dllpath1));
                    FileStringChange(filepath, "ModuleName=\"ProdLib_AcadExtension_2025.dll\"", "ModuleName=\"" + moduleName1 + "\"");

                    // The Program Files manifest gets only the 2025 entry. Its own relative path
                    // is computed from its own location, so it differs from the path written into
                    // the ProgramData manifest.
                    if (desktopfilepath != "")
                    {
                        var u = new Uri(desktopfilepath);
                        var dllpath = u.MakeRelativeUri(new Uri(System.IO.Path.Combine(apppath, "NetCore", "ProdLib_AcadExtension_2025.dll"))).ToString().Replace("%20", " ");
                        var moduleName = (System.IO.Path.Combine(dllpath));
                        FileStringChange(desktopfilepath, "ModuleName=\"ProdLib_AcadExtension_2025.dll\"", "ModuleName=\"" + moduleName + "\"");
                    }
                }
                else
                {
                    // The removal mode runs on the same one or two manifests as the rewrite mode.
                    RemoveAcadComponents(filepath);
                    if (desktopfilepath != "")
                    {
                        RemoveAcadComponents(desktopfilepath);
                    }
                }
            }

            void FileStringChange(string filepath, string searchstring, string replacestring)
            {
                if (System.IO.File.Exists(filepath))
                {
                    try
                    {
                        var filetext = System.IO.File.ReadAllText(filepath);
                        filetext = filetext.Replace(searchstring, replacestring);
                        System.IO.File.WriteAllText(filepath, filetext);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }

            // Removes every Components element that holds a RuntimeRequirements whose Platform
            // attribute contains "AutoCAD" in any letter case. Components for other platforms
            // stay. The file is saved only if at least one element was removed, and load or save
            // errors are dropped.
            void RemoveAcadComponents(string filepath)
            {
                if (!File.Exists(filepath))
                    return;

                try
                {
                    var doc = System.Xml.Linq.XDocument.Load(filepath);
                    // ToList takes a snapshot of the matches first, so that removing elements in
                    // the loop below does not change the sequence being enumerated.
                    var components = doc.Descendants("Components")
                                        .Where(c => c.Descendants("RuntimeRequirements")
                                                     .Any(rr => rr.Attribute("Platform")?.Value.IndexOf("AutoCAD", StringComparison.OrdinalIgnoreCase) >= 0))
                                        .ToList();
                    if (components.Count == 0)
                        return;

                    foreach (var comp in components)
                    {
                        comp.Remove();
                    }
                    doc.Save(filepath);
                }
                catch (Exception)
                {

                }
            }


            changePackageContentsModuleName(dirpath, admin, removeAcad);
        }

        /// <summary>
        /// Every log line in this program goes through here into the shared ProdLib_Common log.
        /// error marks failure lines.
        /// </summary>
        private static void WriteInstallLog(string message, bool error = false)
        {
            CommonHelpers.WriteLogLine(message, true, "", error);
        }


        /// <summary>
        /// Copies the two generic file icons from the program folder into the public ProdLib data
        /// folder, creating the folder if needed. Existing copies are overwritten, and a missing
        /// source icon is skipped.
        /// </summary>
        private static void copyImages()
        {
            var pubdatafolder = ElreRia.Helpers.GetPublicDataFolderPath("ProdLib", "ProdLib");
            if (!Directory.Exists(pubdatafolder)) Directory.CreateDirectory(pubdatafolder);

            string programDirectory = ElreRia.Helpers.AssemblyDirectory;
            var f1 = ProdLib_Common.FileHelpers.PathCombine(programDirectory, "GeneralFileIcon.png");
            var f2 = ProdLib_Common.FileHelpers.PathCombine(programDirectory, "GeneralFileIcon64.png");
            if (File.Exists(f1))
                System.IO.File.Copy(f1, ProdLib_Common.FileHelpers.PathCombine(pubdatafolder, "GeneralFileIcon.png"), true);
            if (File.Exists(f2))
                System.IO.File.Copy(f2, ProdLib_Common.FileHelpers.PathCombine(pubdatafolder, "GeneralFileIcon64.png"), true);
        }

        /// <summary>
        /// Ensures that the public DMD folder exists, mirrors the DMDJavascript tree into its js
        /// subfolder, clears the loose files at the folder's top level, and then refreshes the
        /// icons.
        /// </summary>
        private static void makeDMDFolder()
        {
            var DMDPath = FreeCADHelper.fixPath(Path.GetFullPath(FreeCADHelper.fixPath(ProdLib_Common.CommonHelpers.GetDataFolderPath(CommonHelpers.EDataFolder.PublicDMDFolder))));
            Directory.CreateDirectory(DMDPath);

            string programDirectory = FreeCADHelper.fixPath(ElreRia.Helpers.AssemblyDirectory);

            // The separator here is "/", so the program path is combined by plain string
            // concatenation, after it has gone through FreeCADHelper.fixPath.
            if (Directory.Exists(programDirectory + "/FreeCAD 0.16/DMDJavascript"))
            {
                Directory.CreateDirectory(DMDPath + "/js");
                string sourcePath = programDirectory + "/FreeCAD 0.16/DMDJavascript";
                string destPath = DMDPath + "/js";
                // The folder tree is recreated first so that every target directory exists before
                // the file copy. Each path is mapped by replacing the source prefix with the
                // destination, so "…/DMDJavascript/lib/a.js" becomes "…/js/lib/a.js".
                foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(sourcePath, destPath));


                foreach (string file in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                    File.Copy(file, file.Replace(sourcePath, destPath), true);
            }

            // GetFiles without SearchOption looks only at the top level. This removes the loose
            // files in the DMD folder but keeps everything under js and any other subfolder,
            // including the files just copied.
            DirectoryInfo SourcePath = new DirectoryInfo(DMDPath);
            // Get all the files from the directory and remove it
            SourcePath.GetFiles("*.*").ToList().ForEach(x => { File.Delete(x.FullName); });
            copyImages();
        }

        /// <summary>
        /// args[1] is a file path, and the source data is the "ProdLib" folder beside it. For
        /// example, "E:\setup\ProdLib.msi" gives "E:\setup\ProdLib". Without a second argument, or
        /// without that folder, nothing is copied.
        /// </summary>
        private static void copyLibraries(string[] args)
        {
            string b1filename = "";
            if (args.Length > 1)
                b1filename = args[1];
            else
                return;
            // Only the file's directory is used, so the file named in args[1] does not need to
            // exist.
            var b1fileinfo = new FileInfo(b1filename);
            string sourceappdatafolder = PathCombine(b1fileinfo.Directory.FullName, "ProdLib");
            if (Directory.Exists(sourceappdatafolder))
                copyLibrariesToAppdata(sourceappdatafolder);
        }

        /// <summary>
        /// The "/il" sequence: run UpdateChecker with "libraries", prepare the DMD folder, merge
        /// the bundled library data, re-enable a prompt flag, repoint old desktop shortcuts, and
        /// delete four retired shortcuts.
        /// </summary>
        private static void PostInstallOperations(string[] args)
        {
            try
            {
                string filePath = ProdLib_Common.FileHelpers.PathCombine(AssemblyDirectory, "UpdateChecker.exe");
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = filePath;
                startInfo.Arguments = "libraries";
                process.StartInfo = startInfo;
                process.Start();
                // WaitForExit blocks until UpdateChecker finishes, so the library copy below does
                // not start alongside it. A start failure is shown to the user, and the sequence
                // continues.
                process.WaitForExit();
            }
            catch (Exception e)
            {
                MessageBox.Show("Error:" + e.Message);
            }

            try
            {
                makeDMDFolder();
            }
            catch
            {
            }

            // This step has no catch of its own, so an exception from the library copy stops every
            // step that follows.
            copyLibraries(args);

            string usersettingspath = Helpers.GetUserSettingsDatasetPath();
            if (File.Exists(usersettingspath))
            {
                try
                {
                    UserSettings us = new UserSettings();
                    us.SafeReadXml(usersettingspath, ReadXmlExtension.Mode.LowerRisk);
                    // The flag is written only when a Singles row exists, the column is not null,
                    // and the value is false. Any other state leaves the settings file untouched.
                    if (us.Singles.Count() > 0 && !us.Singles[0].IsShowUpdateLibrariesPromptInLibraryManager2Null())
                    {
                        if (us.Singles[0].ShowUpdateLibrariesPromptInLibraryManager2 == false)
                        {
                            us.Singles[0].ShowUpdateLibrariesPromptInLibraryManager2 = true;
                            us.WriteXml(usersettingspath);
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }

            string desktopPath = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            var desktopItems = Directory.GetFiles(desktopPath);
            // Checks every file on the current user's desktop. The shell item is looked up by its
            // display file name in the Desktop namespace.
            for (int i = 0; i < desktopItems.Count(); i++)
            {
                var l = System.IO.Path.GetFileName(desktopItems[i]);
                var shell = new Shell();
                var folder = shell.NameSpace(desktopPath);
                var item = folder.Items().Item(l);
                if (item != null)
                {
                    try
                    {
                        ShellLinkObject link = (ShellLinkObject)item.GetLink;
                        // A shortcut whose target still contains "ProdLib_StandAlone.exe"
                        // (underscore) is repointed to "ProdLib.StandAlone.exe" (dot) in the
                        // installed folder. An item that cannot be read as a link is logged, and
                        // the loop moves on.
                        if (link.Target.Path.Contains("ProdLib_StandAlone.exe"))
                        {
                            link.Path = Path.Combine(ElreRia.Helpers.AssemblyDirectory, "ProdLib.StandAlone.exe");
                            link.Save(Type.Missing);
                        }
                    }
                    catch (Exception e)
                    {
                        WriteInstallLog(e.Message, true);
                    }
                }
            }

            // The retired "Browse ProdLib Libraries" and "Library Manager" shortcuts are removed
            // from the all-users Start Menu and the all-users desktop. Per-user copies are not
            // touched.
            var pathAllUsers = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu);
            var shortcutPath = ProdLib_Common.FileHelpers.PathCombine(pathAllUsers, "Browse ProdLib Libraries.lnk");
            if (File.Exists(shortcutPath))
                File.Delete(shortcutPath);
            var shortcutPath2 = ProdLib_Common.FileHelpers.PathCombine(pathAllUsers, "Library Manager.lnk");
            if (File.Exists(shortcutPath2))
                File.Delete(shortcutPath2);

            var desktopPathAllUsers = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory);
            var shortcutPath4 = ProdLib_Common.FileHelpers.PathCombine(desktopPathAllUsers, "Browse ProdLib Libraries.lnk");
            if (File.Exists(shortcutPath4))
                File.Delete(shortcutPath4);
            var shortcutPath5 = ProdLib_Common.FileHelpers.PathCombine(desktopPathAllUsers, "Library Manager.lnk");
            if (File.Exists(shortcutPath5))
                File.Delete(shortcutPath5);
        }

        /// <summary>
        /// Starts ProdLib Manager.exe from the ProdLib.Application subfolder, with that folder as
        /// its working directory, and does not wait for it. If the executable is missing, an error
        /// box is shown.
        /// </summary>
        private static void PostInstallOperationsSkipSilent()
        {
            string dir = Helpers.AssemblyDirectory;
            // The leading backslash is dropped by PathCombine, so a program folder of "C:\P" gives
            // "C:\P\ProdLib.Application\ProdLib Manager.exe".
            var exePath = ProdLib_Common.FileHelpers.PathCombine(dir, "\\ProdLib.Application\\ProdLib Manager.exe");
            if (File.Exists(exePath))
            {
                ProcessStartInfo info = new ProcessStartInfo(exePath);
                Process p = new Process();
                info.WorkingDirectory = ProdLib_Common.FileHelpers.PathCombine(dir, "\\ProdLib.Application");
                Process.Start(info);
            }
            else
            {
                MessageBox.Show("Could not find " + exePath.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs before files are removed. It unregisters BricsCAD and ZwCAD, removes the Tekla
        /// extension for each listed version, and deletes the ArchiCAD add-on files.
        /// </summary>
        private static void PreUninstallOperations()
        {
            UnregisterBricsCADExtensions();
            UnregisterZwCADExtensions();

            UnInstallTeklaExtension("2019.0");
            UnInstallTeklaExtension("2019.1");
            UnInstallTeklaExtension("2020.0");
            UnInstallTeklaExtension("2021.0");
            UnInstallTeklaExtension("2022.0");
            UnInstallTeklaExtension("2023.0");
            UnInstallTeklaExtension("2024.0");


            // Each Tekla call catches its own errors. An ArchiCAD call has no catch, so an
            // exception there skips the versions after it and is then dropped by Main.
            UnInstallArchicadExtension("ProdLib_ArchiCAD30_Extension.apx", "30");
            UnInstallArchicadExtension("ProdLib_ArchiCAD29_Extension.apx", "29");
            UnInstallArchicadExtension("ProdLib_ArchiCAD28_Extension.apx", "28");
            UnInstallArchicadExtension("ProdLib_ArchiCAD27_Extension.apx", "27");
            UnInstallArchicadExtension("ProdLib_ArchiCAD26_Extension.apx", "26");
            UnInstallArchicadExtension("ProdLib_ArchiCAD25_Extension.apx", "25");
            UnInstallArchicadExtension("ProdLib_ArchiCAD24_Extension.apx", "24");
        }



        /// <summary>
        /// Joins with exactly one separator. For example, "C:\a" and "\b" give "C:\a\b", and so do
        /// "C:\a\" and "b". Leading separators are stripped from the second part.
        /// </summary>
        public static string PathCombine(string path1, string path2)
        {
            return ProdLib_Common.FileHelpers.PathCombine(path1, path2);
        }

        /// <summary>
        /// Merges the bundled data folder into the public ProdLib data folder. Installed-supplier
        /// entries are merged by SupplierGUID, ProdLibData.xml is copied only when absent, the four
        /// content folders overwrite existing files, and testmode.txt is copied only when absent.
        /// </summary>
        private static void copyLibrariesToAppdata(string sourceappdatafolder)
        {
            //Datasets
            var pubdatafolder = ElreRia.Helpers.GetPublicDataFolderPath("ProdLib", "ProdLib");
            if (!Directory.Exists(pubdatafolder)) Directory.CreateDirectory(pubdatafolder);
            var tsourcefilepath = PathCombine(sourceappdatafolder, "InstalledSuppliersData.xml");
            //THESE should not be overwritten!
            if (File.Exists(tsourcefilepath))
            {
                string targetisfilepath = PathCombine(pubdatafolder, "InstalledSuppliersData.xml");
                // When both files exist, the target keeps all its current entries and receives
                // only the suppliers it lacks. When the target is absent, the whole source file is
                // copied as it is.
                if (File.Exists(targetisfilepath))
                {
                    #region Read in active installations 

                    var sourcexml = new System.Xml.XmlDocument();
                    sourcexml.Load(tsourcefilepath);

                    var sourcexmlnode = ((XmlElement)sourcexml.SelectSingleNode("InstalledSuppliersDataset"));

                    var targetxml = new System.Xml.XmlDocument();
                    targetxml.Load(targetisfilepath);

                    var targetxmlnode = ((XmlElement)targetxml.SelectSingleNode("InstalledSuppliersDataset"));
                    if (sourcexmlnode != null)
                    {
                        // Each child of the source root must have a SupplierGUID element. A child
                        // without one makes the cast or InnerText access throw, and the merge
                        // stops before anything is saved.
                        foreach (XmlElement element in sourcexmlnode.ChildNodes)
                        {
                            var guid = ((XmlElement)element.SelectSingleNode("GUID"));
                            var supplierguid = ((XmlElement)element.SelectSingleNode("SupplierGUID")).InnerText.Trim();

                            bool exists = false;
                            // Comparison is on trimmed text and is case-sensitive. For example,
                            // source {A, B} and target {B} add only A, and the existing B entry is
                            // left as it is.
                            foreach (XmlElement element2 in targetxmlnode.ChildNodes)
                            {
                                var supplierguid2 = ((XmlElement)element2.SelectSingleNode("SupplierGUID"));

                                if (supplierguid2 != null && supplierguid2.InnerText.Trim() == supplierguid)
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            // A new entry carries only GUID and SupplierGUID. Any other child
                            // elements of the source entry are not copied.
                            if (!exists)
                            {
                                var addedNode = targetxml.CreateElement("InstalledSuppliers");
                                targetxmlnode.AppendChild(addedNode);

                                var guidnode = targetxml.CreateElement("GUID");
                                var supplierguidnode = targetxml.CreateElement("SupplierGUID");
                                guidnode.InnerText = guid.InnerText;
                                supplierguidnode.InnerText = supplierguid;
                                addedNode.AppendChild(guidnode);
                                addedNode.AppendChild(supplierguidnode);
                            }
                        }
                    }

                    targetxml.Save(targetisfilepath);
                    #endregion
                }
                else
                    System.IO.File.Copy(tsourcefilepath, targetisfilepath);
            }
            #region GENERAL FILES
            var sourcefilepath = PathCombine(sourceappdatafolder, "ProdLibData.xml");
            var targetfilepath = PathCombine(pubdatafolder, "ProdLibData.xml");
            // An existing ProdLibData.xml is never replaced. If the target is absent, the bundled
            // file must exist, or File.Copy throws.
            if (!File.Exists(targetfilepath))
                System.IO.File.Copy(sourcefilepath, targetfilepath);
            #endregion

            #region FOLDERS
            // The leading backslash is stripped by PathCombine, so these give "<source>\Suppliers"
            // and "<data>\Suppliers".
            var tsourceimagesfilepath = PathCombine(sourceappdatafolder, @"\Suppliers");
            var ttargetimagesfilepath = PathCombine(pubdatafolder, @"\Suppliers");
            if (Directory.Exists(tsourceimagesfilepath))
                CopyDirectoryStructure(tsourceimagesfilepath, ttargetimagesfilepath, true);

            var sourceimagesfilepath = PathCombine(sourceappdatafolder, @"\webUI");
            var targetimagesfilepath = PathCombine(pubdatafolder, @"\webUI");
            if (Directory.Exists(sourceimagesfilepath))
                CopyDirectoryStructure(sourceimagesfilepath, targetimagesfilepath, true);
            var sourcematerialfilepath = PathCombine(sourceappdatafolder, @"\Materials");
            var targetmaterialfilepath = PathCombine(pubdatafolder, @"\Materials");
            if (Directory.Exists(sourcematerialfilepath))
                CopyDirectoryStructure(sourcematerialfilepath, targetmaterialfilepath, true);

            var sourcecimagesfilepath = PathCombine(sourceappdatafolder, @"\ClassificationImages");
            var tartgetcimagesfilepath = PathCombine(pubdatafolder, @"\ClassificationImages");
            if (Directory.Exists(sourcecimagesfilepath))
                CopyDirectoryStructure(sourcecimagesfilepath, tartgetcimagesfilepath, true);

            var sourcetestfilepath = PathCombine(sourceappdatafolder, @"\testmode.txt");

            // testmode.txt goes to the main data folder rather than the public one, and only when
            // no copy is there yet.
            if (File.Exists(sourcetestfilepath))
            {
                var targetdatapath = ProdLib_Common.FileHelpers.PathCombine(Helpers.GetDataFolderPath(CommonHelpers.EDataFolder.MainDataFolder), "testmode.txt");
                if (!File.Exists(targetdatapath))
                    System.IO.File.Copy(sourcetestfilepath, targetdatapath);
            }
            #endregion
        }

        /// <summary>
        /// Recursive copy. Files at this level are copied first, then each subdirectory is copied
        /// into a subfolder of the same name. A single file that fails is logged and skipped, but a
        /// failure to list a directory propagates to the caller.
        /// </summary>
        public static void CopyDirectoryStructure(string sourcePath, string destPath, bool overwrite)
        {
            if (!Directory.Exists(destPath))
                Directory.CreateDirectory(destPath);
            foreach (var file in Directory.GetFiles(sourcePath))
            {
                string destFile = PathCombine(destPath, Path.GetFileName(file));
                try
                {
                    // With overwrite false, an existing file is kept. With true, it is deleted
                    // first, because File.Copy without its overwrite flag throws when the target
                    // exists.
                    if (File.Exists(destFile))
                    {
                        if (overwrite)
                        {
                            File.Delete(destFile);
                            File.Copy(file, destFile);
                        }
                    }
                    else
                    {
                        File.Copy(file, destFile);
                    }
                }
                catch (Exception e)
                {
                    WriteInstallLog("File: " + destFile + ": " + e.Message, true);
                }
            }
            foreach (string dir in Directory.GetDirectories(sourcePath))
            {
                string destDir = PathCombine(destPath, Path.GetFileName(dir));
                CopyDirectoryStructure(dir, destDir, overwrite);
            }
        }


        #region Installers handling 
        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                Uri uri = new Uri(codeBase);
                return Path.GetDirectoryName(uri.LocalPath);
            }
        }


        /// <summary>
        /// Registers a ProdLib loader under every language of every 64-bit BricsCAD major version
        /// from 17 to 30 found in HKLM. The DLL is chosen from the two-digit numbers of the
        /// extension files found. Returns false if no DLL or no BricsCAD key is found, or if
        /// anything throws.
        /// </summary>
        private static bool RegisterBricsCADExtensions()
        {
            var minVersion = 17;
            var maxVersion = 30;
            try
            {
                WriteInstallLog("Registering BricsCAD extensions.");

                string programDirectory = AssemblyDirectory;

                Dictionary<int, string> dllFiles = new Dictionary<int, string>();

                // Searches the program folder, then NetCore, then Net10. All three folders must
                // exist, or GetFiles throws and the outer catch returns false. A number found in a
                // later folder replaces the earlier path for that number.
                foreach (var parent in new[] { "", "NetCore", "Net10" })
                {
                    var year = Path.Combine(programDirectory, parent);
                    foreach (var filePath in Directory.GetFiles(year, "ProdLib_BcadExtension_*.dll"))
                    {
                        // The version is the two characters before ".dll". For example,
                        // "ProdLib_BcadExtension_21.dll" ends in "21.dll" and gives 21. A name
                        // without two digits there is skipped.
                        var substring = filePath.Substring(filePath.Length - 6, 2);
                        int val = 0;
                        if (int.TryParse(substring, out val))
                        {
                            // filePath is already absolute, and Path.Combine returns its second
                            // argument when that argument is rooted, so the stored value is just
                            // filePath.
                            dllFiles[val] = Path.Combine(year, filePath);
                        }
                    }
                }
                if (dllFiles.Count == 0)
                {
                    WriteInstallLog("BricsCAD extensions not found.", true);
                    return false;
                }

                RegistryKey bcRegKey1 = Registry.LocalMachine.OpenSubKey(@"Software\Bricsys\BricsCAD");

                if (bcRegKey1 == null)
                {
                    WriteInstallLog("BricsCAD not found.", true);
                    return false;
                }
                else
                {
                    foreach (var subKeyName in bcRegKey1.GetSubKeyNames())
                    {
                        // Only subkeys shaped like "V21x64" are handled. The major version comes
                        // from the two characters after the "V" (which Mono's registry gives in lower case).
                        if (subKeyName.Substring(0, 1).ToUpper() != "V") continue;
                        if (subKeyName.Substring(subKeyName.Length - 3) != "x64") continue;
                        int version = 0;
                        if (int.TryParse(subKeyName.Substring(1, 2), out version))
                        {
                            // Subkeys outside 17–30 are ignored, as are names whose third and
                            // fourth characters are not digits.
                            if (version < minVersion) continue;
                            if (version > maxVersion) continue;

                            // Candidates are the DLLs built for this version or older, in
                            // ascending order. If none exists, the version is skipped.
                            var IEnum = dllFiles.Where(x => x.Key <= version).OrderBy(x => x.Key);
                            if (IEnum.Count() == 0) continue;
                            var kvp = new KeyValuePair<int, string>();

                            // Versions 21–25 always take DLL 21 and are skipped if it is absent,
                            // since First throws. Others take the newest candidate, but 26 and
                            // above are skipped unless that DLL is 26 or newer. For example, with
                            // DLLs {19, 21, 26}: 20→19, 24→21, 28→26. With {19, 21}, 28 is
                            // skipped.
                            if (version >= 21 && version < 26)
                            {
                                try
                                {
                                    kvp = IEnum.First(x => x.Key == 21);//default to v21 Part Hangers assembly, if version is b/t 21 or 25+, for backwards compatibility
                                }
                                catch (Exception e)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                kvp = IEnum.Last();
                                if (version >= 26 && kvp.Key < 26) continue; // If BC MajVer >= 26 let's give it the Net8 components
                            }

                            var filepath = kvp.Value;

                            var bcKey1 = bcRegKey1.OpenSubKey(subKeyName);
                            if (bcKey1 != null)
                            {
                                foreach (var lang in bcKey1.GetSubKeyNames())
                                {
                                    // Each language subkey is opened writable. Applications and
                                    // then ProdLib are created when missing, so one run makes the
                                    // full path for every language.
                                    RegistryKey key3 = bcKey1.OpenSubKey(lang, true);
                                    if (key3 != null)
                                    {
                                        RegistryKey key4 = key3.OpenSubKey("Applications", true);
                                        if (key4 == null)
                                        {
                                            key4 = key3.CreateSubKey("Applications");
                                        }

                                        if (key4 != null)
                                        {
                                            RegistryKey key5 = key4.OpenSubKey("ProdLib", true);
                                            if (key5 == null)
                                            {
                                                key5 = key4.CreateSubKey("ProdLib");
                                            }

                                            if (key5 != null)
                                            {
                                                // Loader holds the absolute DLL path, and LoadCtrls
                                                // is written as the integer 2. Existing values are
                                                // replaced, so running again just refreshes them.
                                                key5.SetValue("Loader", filepath);
                                                key5.SetValue("LoadCtrls", 2);
                                                key5.SetValue("Description", "ProdLib - The Product Library for Designers");
                                                WriteInstallLog("BricsCAD extension " + filepath + " registered for BricsCAD " + subKeyName + " lang " + lang);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                return true;
            }
            catch (Exception e)
            {
                var a = e.Message;
                WriteInstallLog("Exception thrown when trying to register BricsCAD extension: " + a, true);
                return false;
            }
        }

        /// <summary>
        /// Removes the ProdLib subkey tree under Applications for every language of each 64-bit
        /// BricsCAD version 17 or newer. Unlike registration, there is no upper version limit.
        /// Returns false only when BricsCAD is absent or an exception occurs.
        /// </summary>
        private static bool UnregisterBricsCADExtensions()
        {
            try
            {
                RegistryKey bcRegKey1 = Registry.LocalMachine.OpenSubKey(@"Software\Bricsys\BricsCAD");

                if (bcRegKey1 == null)
                    return false;
                else
                {
                    foreach (var subKeyName in bcRegKey1.GetSubKeyNames())
                    {
                        if (subKeyName.Substring(0, 1).ToUpper() != "V") continue;
                        if (subKeyName.Substring(subKeyName.Length - 3) != "x64") continue;
                        int version = 0;
                        if (int.TryParse(subKeyName.Substring(1, 2), out version))
                        {
                            if (version < 17) continue;

                            RegistryKey bcKey1 = bcRegKey1.OpenSubKey(subKeyName);
                            if (bcKey1 != null)
                            {
                                foreach (var lang in bcKey1.GetSubKeyNames())
                                {
                                    RegistryKey key3 = bcKey1.OpenSubKey(lang);
                                    if (key3 != null)
                                    {
                                        RegistryKey key4 = key3.OpenSubKey("Applications", true);

                                        // The language key is opened read-only, but Applications
                                        // is reopened writable, which the subtree deletion needs.
                                        // Registry names are case-insensitive, so the existence
                                        // check and the deletion refer to the same subkey.
                                        if (key4 != null && key4.OpenSubKey("ProdLib") != null)
                                        {
                                            key4.DeleteSubKeyTree("ProdLiB");
                                        }
                                    }
                                }
                                WriteInstallLog("BricsCAD extensions unregistered.");
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                var a = e.Message;
                WriteInstallLog("Exception thrown when trying to unregister BricsCAD extension: " + a, true);
                return false;
            }
        }


        /// <summary>
        /// Registers a ProdLib loader for each numerically named ZwCAD version subkey under HKLM,
        /// for every language that already has an Applications key. The DLL is chosen from the
        /// four-digit years in the extension file names.
        /// </summary>
        private static bool RegisterZwCADExtensions()
        {
            try
            {
                WriteInstallLog("Registering ZwCAD extensions.");

                string programDirectory = AssemblyDirectory;

                Dictionary<int, string> dllFiles = new Dictionary<int, string>();
                foreach (var filePath in Directory.GetFiles(programDirectory, "ProdLib_ZWCADExtension_*.dll"))
                {
                    // The version is the four characters before ".dll". For example,
                    // "ProdLib_ZWCADExtension_2024.dll" ends in "2024.dll" and gives 2024. Only
                    // the program folder itself is searched.
                    var substring = filePath.Substring(filePath.Length - 8, 4);
                    int val = 0;
                    if (int.TryParse(substring, out val))
                    {
                        dllFiles[val] = Path.Combine(programDirectory, filePath);
                    }
                }
                if (dllFiles.Count == 0)
                {
                    WriteInstallLog("ZwCAD extensions not found.", true);
                    return false;
                }

                RegistryKey zwRegKey1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZWSOFT\ZWCAD");

                if (zwRegKey1 == null)
                {
                    WriteInstallLog("ZwCAD not found.", true);
                    return false;
                }
                else
                {
                    foreach (var subKeyName in zwRegKey1.GetSubKeyNames())
                    {
                        int version = 0;
                        if (int.TryParse(subKeyName, out version))
                        {
                            var filePath = "";
                            // An exact year match wins. Otherwise the newest DLL for an older year
                            // is used. For example, with DLLs {2023, 2024}, ZwCAD 2026 gets 2024,
                            // and ZwCAD 2022 is logged and skipped.
                            if (!dllFiles.ContainsKey(version))
                            {
                                //trying to use a version of ZWCAD that is newer than the latest extension.
                                //as a fallback we will use the latest extension then
                                var IEnum = dllFiles.Where(x => x.Key <= version).OrderBy(x => x.Key);
                                if (IEnum.Count() == 0)
                                {
                                    //no extensions available, skipping version
                                    WriteInstallLog("ZwCAD extension for ZwCAD " + version.ToString() + " not found.", true);
                                    continue;
                                }
                                filePath = IEnum.Last().Value;
                            }
                            else
                            {
                                filePath = dllFiles[version];
                            }
                            var bcKey1 = zwRegKey1.OpenSubKey(subKeyName);
                            if (bcKey1 != null)
                            {
                                foreach (var lang in bcKey1.GetSubKeyNames())
                                {
                                    RegistryKey key3 = bcKey1.OpenSubKey(lang, true);

                                    if (key3 != null)
                                    {
                                        // Unlike BricsCAD, a language without an existing
                                        // Applications key is logged and skipped rather than
                                        // created. CreateSubKey then reopens the existing key so
                                        // that the ProdLib subkey can be added.
                                        RegistryKey key4 = key3.OpenSubKey("Applications", true);

                                        if (key4 == null)
                                        {
                                            WriteInstallLog("No Applications subkey in " + key3.Name, true);
                                            continue;
                                        }

                                        key4 = key3.CreateSubKey("Applications");
                                        if (key4 != null)
                                        {
                                            RegistryKey key5 = key4.OpenSubKey("ProdLib", true);
                                            if (key5 == null)
                                            {
                                                key5 = key4.CreateSubKey("ProdLib");
                                            }

                                            if (key5 == null)
                                            {
                                                WriteInstallLog("Could not create ProdLib subkey in " + key4.Name, true);
                                                continue;
                                            }

                                            // Values are written in upper-case names with explicit
                                            // registry kinds, so LOADCTRLS and MANAGED are stored
                                            // as DWORDs and the others as strings.
                                            key5.SetValue("DESCRIPTION", "ProdLib - The Product Library for Designers", RegistryValueKind.String);
                                            key5.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                                            key5.SetValue("LOADER", filePath, RegistryValueKind.String);
                                            key5.SetValue("MANAGED", 1, RegistryValueKind.DWord);

                                            WriteInstallLog("ZwCAD extension " + filePath + " registered for ZwCAD " + version.ToString() + " lang " + lang);

                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                var a = e.Message;
                WriteInstallLog("Exception thrown when trying to register ZwCAD extension: " + a, true);
                return false;
            }
        }

        /// <summary>
        /// Removes the ProdLib subkey for every numeric ZwCAD version and language, then deletes
        /// prodlib4zwcad.cuix from the public DMD folder. The file step is reached only when the
        /// ZwCAD key exists, since the method returns false earlier otherwise.
        /// </summary>
        private static bool UnregisterZwCADExtensions()
        {
            try
            {
                RegistryKey zwRegKey1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZWSOFT\ZWCAD");

                if (zwRegKey1 == null)
                    return false;
                else
                {
                    foreach (var subKeyName in zwRegKey1.GetSubKeyNames())
                    {
                        int version = 0;
                        if (int.TryParse(subKeyName, out version))
                        {
                            RegistryKey bcKey1 = zwRegKey1.OpenSubKey(subKeyName);
                            if (bcKey1 != null)
                            {
                                foreach (var lang in bcKey1.GetSubKeyNames())
                                {
                                    RegistryKey key3 = bcKey1.OpenSubKey(lang);
                                    if (key3 != null)
                                    {
                                        RegistryKey key4 = key3.OpenSubKey("Applications", true);
                                    
                                        if (key4 != null && key4.OpenSubKey("ProdLib") != null)
                                        {
                                            key4.DeleteSubKeyTree("ProdLiB");
                                        }

                                    }
                                }
                                WriteInstallLog("ZwCAD extensions unregistered.");
                            }
                        }
                    }
                }

                var cfg = Path.Combine(ElreRia.Helpers.GetPublicDMDFolderPath(), "prodlib4zwcad.cuix");
                if (File.Exists(cfg))
                {
                    File.Delete(cfg);
                }

                return true;
            }
            catch (Exception e)
            {
                var a = e.Message;
                WriteInstallLog("Exception thrown when trying to unregister ZwCAD extension: " + a, true);
                return false;
            }
        }

        /// <summary>
        /// Resolves the folder that holds Tekla plugins for a version string such as "2023.0", and
        /// throws if that folder does not exist. Callers catch the exception, so a version that is
        /// not installed ends as a logged false.
        /// </summary>
        private static string GetTeklaPluginsDir(string version)
        {
            string plugindir = "";
            // The version is parsed with the invariant culture, so "2022.0" is 2022.0 on any
            // system locale. Versions above 2021 use the environment-based layout, while 2021.0
            // and older use the nt\bin\plugins layout.
            if (double.Parse(version, System.Globalization.CultureInfo.InvariantCulture) > 2021)
            {
                string basedir = getTeklaDir(version, true);
                plugindir = Path.Combine(basedir, version, "Environments", "common", "extensions");
                // When the EnvDir-based extensions folder is missing, it is created if the common
                // folder exists, and the MainDir-based path is then used for the rest of the
                // method.
                if (!Directory.Exists(plugindir))
                {
                    if (Directory.Exists(Path.Combine(basedir, version, "Environments", "common")))
                    {
                        Directory.CreateDirectory(plugindir);
                    }

                    plugindir = Path.Combine(getTeklaDir(version, false), version, "Environments", "common", "extensions");
                }
            }
            else
            {
                var basedir = getTeklaDir(version, false);
                // For older versions, a missing registry entry becomes an empty base, so the path
                // is relative and normally fails the existence check below.
                if (basedir == null) basedir = "";
                plugindir = Path.Combine(basedir, version, "nt", "bin", "plugins");
            }
            if (!Directory.Exists(plugindir))
            {
                throw new Exception("Tekla plugins directory doesn't exist: " + plugindir);
            }
            return plugindir;
        }

        /// <summary>
        /// Reads MainDir or EnvDir from the version's setup key under HKLM Tekla Structures. It
        /// returns null if any of the three keys is missing.
        /// </summary>
        private static string getTeklaDir(string version, bool envDir)
        {
            var reg = Registry.LocalMachine.OpenSubKey(@"Software\Trimble\Tekla Structures");
            if (reg == null) return null;
            var teklaKey = reg.OpenSubKey(version);
            if (teklaKey == null) return null;
            var key = teklaKey.OpenSubKey("setup");
            if (key == null) return null;
            var val = "MainDir";
            if (envDir) val = "EnvDir";
            return key.GetValue(val).ToString();
        }

        /// <summary>
        /// Versions above 2021 keep bitmaps under the EnvDir version folder. Older ones use
        /// ProgramData\Trimble\Tekla Structures\&lt;version&gt;\Bitmaps.
        /// </summary>
        private static string GetTeklaBitmapsDir(string version)
        {
            string bitmapdir = "";
            if (double.Parse(version, System.Globalization.CultureInfo.InvariantCulture) > 2021)
            {
                bitmapdir = PathCombine(getTeklaDir(version, true), version + "\\Bitmaps");
            }
            else
            {
                bitmapdir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Trimble", "Tekla Structures", version, "Bitmaps");
            }
            return bitmapdir;
        }

        /// <summary>
        /// Returns the toolbar bitmap names for the model plugin and the drawing plugin. Both are
        /// deleted on uninstall.
        /// </summary>
        private static string GetTeklaPluginBitmapName(bool modelPlugin)
        {
            if (modelPlugin) return "et_element_ProdLib.bmp";
            return "et_element_ProdLib Drawing.bmp";
        }

        /// <summary>
        /// Full paths of the subfolders of the SketchUp app-data folder whose names begin with
        /// "SketchUp", case-sensitively. Each one is taken as one installed version.
        /// </summary>
        private static List<string> GetSketchUpVersions()
        {
            var dirs = Directory.GetDirectories(ElreRia.Helpers.GetSketchupAppDataFolder()).ToList();
            var sketchUpDirs = dirs.Where(d => new DirectoryInfo(d).Name.StartsWith("SketchUp")).ToList();
            return sketchUpDirs;
        }

        /// <summary>
        /// Copies prodlib.rb from the program folder into the Plugins folder of every SketchUp
        /// version, replacing any existing copy and creating the folder when needed. Copy errors
        /// are dropped.
        /// </summary>
        private static bool InstallSketchUpExtension()
        {
            var rbPath = Path.Combine(ElreRia.Helpers.AssemblyDirectory, "prodlib.rb");
            var appData = GetSketchUpVersions();

            if (!appData.Any()) return false;

            foreach (string directory in appData)
            {
                var targetPath = new FileInfo(Path.Combine(directory, @"SketchUp\\Plugins\\prodlib.rb"));
                if (targetPath.Exists)
                    targetPath.Delete();
                Directory.CreateDirectory(targetPath.DirectoryName);
                try
                {
                    System.IO.File.Copy(rbPath, targetPath.FullName);
                }
                catch (Exception e)
                {

                }
            }
            // true means only that at least one version folder was found, not that every copy
            // succeeded.
            return true;
        }

        /// <summary>
        /// Deletes prodlib.rb from each version's SketchUp\Plugins folder. Returns true only if at
        /// least one file was actually deleted; a failed deletion is logged and the loop continues.
        /// </summary>
        private static bool UnInstallSketchUpExtensions()
        {
            var appData = GetSketchUpVersions();

            if (!appData.Any()) return false;

            bool uninstalled = false;
            foreach (string directory in appData)
            {
                var destPath = Path.Combine(directory, "SketchUp", "Plugins", "prodlib.rb");
                if (File.Exists(destPath))
                {

                    try
                    {
                        File.Delete(destPath);
                        uninstalled = true;
                    }
                    catch (Exception e)
                    {
                        WriteInstallLog("Failed to delete " + destPath + ": " + e.Message, true);
                    }
                }
            }
            return uninstalled;
        }

        /// <summary>
        /// Tries each listed Tekla version in turn. Each call catches its own errors, so a version
        /// that is not installed does not stop the ones after it.
        /// </summary>
        private static void UnInstallTeklaExtensions()
        {
            UnInstallTeklaExtension("2019.0");
            UnInstallTeklaExtension("2019.1");
            UnInstallTeklaExtension("2020.0");
            UnInstallTeklaExtension("2021.0");
            UnInstallTeklaExtension("2022.0");
            UnInstallTeklaExtension("2023.0");
            UnInstallTeklaExtension("2024.0");
        }

        /// <summary>
        /// Copies an ArchiCAD add-on file into a "ProdLib" folder inside the top-level add-on
        /// directory of the given version. That directory is found from the .apx files already
        /// shipped with ArchiCAD. Returns false when ArchiCAD or its .apx files cannot be found, or
        /// when the old copy cannot be deleted.
        /// </summary>
        private static bool InstallArchicadExtension(string filename, string targetversion)
        {
            // The 64-bit "open" command key is tried first. The DefaultIcon key is the fallback
            // lookup.
            var directory = getArchiCADInstallationFolder(targetversion);
            if (directory == null)
            {
                directory = getArchiCADInstallationFolderV23(targetversion);

            }

            if (directory != null)
            {
                var plnfiles = directory.GetFiles("*.apx", SearchOption.AllDirectories);
                if (plnfiles.Length == 0) return false;
                List<DirectoryInfo> directorylist = new List<DirectoryInfo>();
                foreach (FileInfo plnfile in plnfiles)
                {
                    // Climbs from each .apx file's folder until the parent is the install folder,
                    // then records the child directly under it. For example, with install folder
                    // C:\AC and file C:\AC\Add-Ons\Sub\x.apx, the walk passes Sub and Add-Ons, and
                    // "Add-Ons" is recorded. The walk stops after at most 101 steps.
                    DirectoryInfo parent = plnfile.Directory;
                    DirectoryInfo prev = parent;
                    int ctr = 0;
                    do
                    {
                        ctr++;
                        parent = parent.Parent;
                        if (parent.FullName == directory.FullName)
                        {
                            directorylist.Add(prev);
                            break;
                        }
                        prev = parent;
                    } while (ctr <= 100);
                }
                // Groups the top-level directories by name, one entry per .apx file. The group
                // order is decided by DirectoryListComparer, and the first directory of the first
                // group becomes the target.
                Dictionary<string, List<DirectoryInfo>> sortdict = new Dictionary<string, List<DirectoryInfo>>();
                foreach (DirectoryInfo directoryInfo in directorylist)
                {
                    if (!sortdict.ContainsKey(directoryInfo.Name))
                    {
                        sortdict.Add(directoryInfo.Name, new List<DirectoryInfo>());
                    }
                    sortdict[directoryInfo.Name].Add(directoryInfo);
                }
                List<List<DirectoryInfo>> sortlist = new List<List<DirectoryInfo>>();
                foreach (var kvp in sortdict)
                {
                    sortlist.Add(kvp.Value);
                }
                sortlist.Sort(new DirectoryListComparer());
                var ApsFile = Path.Combine(sortlist.First().First().FullName, "ProdLib");

                if (!Directory.Exists(ApsFile))
                {
                    Directory.CreateDirectory(ApsFile);
                }
                var targetfile = System.IO.Path.Combine(ApsFile, filename);
                // An existing copy is deleted before copying, because File.Copy without its
                // overwrite flag would throw. If the deletion fails, the user sees the message and
                // the method returns false.
                if (File.Exists(targetfile))
                {
                    try
                    {
                        File.Delete(targetfile);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return false;
                    }
                }

                // When the source file is missing beside the executable, nothing is copied, but
                // the method still returns true.
                var sourcefile = System.IO.Path.Combine(AssemblyDirectory, filename);
                if (File.Exists(sourcefile))
                {
                    System.IO.File.Copy(sourcefile, targetfile);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the add-on directory in the same way as InstallArchicadExtension and deletes only
        /// the named file from its ProdLib folder. The ProdLib folder itself is kept. Exceptions
        /// propagate to the caller.
        /// </summary>
        private static void UnInstallArchicadExtension(string filename, string targetversion)
        {
            var directory = getArchiCADInstallationFolder(targetversion);
            if (directory == null)
            {
                directory = getArchiCADInstallationFolderV23(targetversion);

            }

            if (directory != null)
            {
                var plnfiles = directory.GetFiles("*.apx", SearchOption.AllDirectories);
                if (plnfiles.Length == 0) return;
                List<DirectoryInfo> directorylist = new List<DirectoryInfo>();
                foreach (FileInfo plnfile in plnfiles)
                {
                    DirectoryInfo parent = plnfile.Directory;
                    DirectoryInfo prev = parent;
                    int ctr = 0;
                    do
                    {
                        ctr++;
                        parent = parent.Parent;
                        if (parent.FullName == directory.FullName)
                        {
                            directorylist.Add(prev);
                            break;
                        }
                        prev = parent;
                    } while (ctr <= 100);
                }
                Dictionary<string, List<DirectoryInfo>> sortdict = new Dictionary<string, List<DirectoryInfo>>();
                foreach (DirectoryInfo directoryInfo in directorylist)
                {
                    if (!sortdict.ContainsKey(directoryInfo.Name))
                    {
                        sortdict.Add(directoryInfo.Name, new List<DirectoryInfo>());
                    }
                    sortdict[directoryInfo.Name].Add(directoryInfo);
                }
                List<List<DirectoryInfo>> sortlist = new List<List<DirectoryInfo>>();
                foreach (var kvp in sortdict)
                {
                    sortlist.Add(kvp.Value);
                }
                sortlist.Sort(new DirectoryListComparer());
                var ApsFile = Path.Combine(sortlist.First().First().FullName, "ProdLib");

                if (!Directory.Exists(ApsFile))
                {
                    return;
                }
                var targetfile = System.IO.Path.Combine(ApsFile, filename);
                if (File.Exists(targetfile))
                {
                    File.Delete(targetfile);
                }
            }
        }

        /// <summary>
        /// Installs the Tekla extension for one version. 2024.0 in non-admin mode launches the
        /// .tsep package instead. Otherwise the method adjusts or copies the config file and then
        /// copies the model-plugin bitmap. isAdminMode is compared as the text "false".
        /// </summary>
        private static bool InstallTeklaExtension(string version, string isAdminMode = "true")
        {
            try
            {
                string teklaPluginsDir = GetTeklaPluginsDir(version);
                if (string.IsNullOrEmpty(teklaPluginsDir))
                {
                    return false;
                }
                var targetdir = Path.Combine(teklaPluginsDir, "ProdLib");

                var sourcedir = ElreRia.Helpers.AssemblyDirectory;
                // Only one file is handled: the runtime config of the Tekla host executable.
                string[] files = new[] { "ProdLibForTekla_2024_0.exe.config" };
                // If launching the package throws, execution falls through to the config and
                // bitmap steps below. A missing package produces an error box, but the launch is
                // still attempted.
                if (version == "2024.0" && isAdminMode == "false")
                {
                    try
                    {
                        string path = System.IO.Path.GetFullPath(Path.Combine(sourcedir, "ProdLibForTeklaExtension.tsep"));
                        if (!System.IO.File.Exists(path))
                        {
                            System.Windows.Forms.MessageBox.Show("Error: File not found at " + path);
                            System.Console.WriteLine("Error: File not found at " + path);
                        }

                        // Start the process
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = path,
                            UseShellExecute = true
                        });


                        return true;
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("An error occurred: " + e.Message);
                    }
                }
                try
                {
                    // Uses the machine-wide ProdLib key, or the per-user key when that is absent,
                    // and reads InstallationFolder as the folder that holds the config. If neither
                    // key exists, the resulting exception is dropped and only the bitmap step
                    // runs.
                    var registryDir = @"SOFTWARE\ProdLib\ProdLib";
                    var registryKey = Registry.LocalMachine.OpenSubKey(registryDir);
                    if (registryKey == null)
                    {
                        registryKey = Registry.CurrentUser.OpenSubKey(@"Software\ProdLib\ProdLib");
                    }
                    var hostAppFolderPath = registryKey.GetValue("InstallationValue") as string;
                    if (hostAppFolderPath == null)
                    {
                        hostAppFolderPath = registryKey.GetValue("InstallationFolder") as string;
                    }
                    hostAppFolderPath = hostAppFolderPath?.Trim('"');
                    hostAppFolderPath = registryKey.GetValue("InstallationFolder") as string;

                    if (!Directory.Exists(targetdir))
                    {
                        Directory.CreateDirectory(targetdir);
                    }
                    foreach (var f in files)
                    {
                        var sourcefile = Path.Combine(sourcedir, f);
                        var targetfile = Path.Combine(targetdir, f);
                        // The config file lives in the ProdLib installation folder, not in the
                        // Tekla plugins folder, so its target path is replaced here.
                        if (f.Contains("config"))
                        {
                            targetfile = Path.Combine(hostAppFolderPath, f);


                            if (File.Exists(targetfile))
                            {
                                string xmlContent = File.ReadAllText(targetfile);

                                // Use regular expression to find all codebase href attributes
                                System.Text.RegularExpressions.Regex codebaseRegex = new System.Text.RegularExpressions.Regex("<codebase\\s+href=\"([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                var matches = codebaseRegex.Matches(xmlContent);

                                string newDrive = ExtractDriveLetter(teklaPluginsDir);

                                foreach (System.Text.RegularExpressions.Match match in matches)
                                {
                                    if (match.Success)
                                    {
                                        string originalPath = match.Groups[1].Value;
                                        string existingDrive = ExtractDriveLetter(originalPath);

                                        if (!existingDrive.Equals(newDrive, StringComparison.OrdinalIgnoreCase))
                                        {
                                            string newPath = ReplaceDriveLetter(originalPath, newDrive);
                                            xmlContent = xmlContent.Replace(originalPath, newPath);
                                            Console.WriteLine($"Updated codebase href: {newPath}");
                                        }
                                    }
                                }
                                File.WriteAllText(targetfile, xmlContent);
                                // An existing config is edited in place and never replaced, so the
                                // delete-and-copy step below applies only when no config exists
                                // yet.
                                continue;
                            }

                        }
                        if (File.Exists(targetfile))
                        {
                            File.Delete(targetfile);
                        }
                        try
                        {
                            File.Copy(sourcefile, targetfile);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.ToString());
                        }
                    }
                }
                catch
                {

                }

                // The model-plugin bitmap is replaced in the version's Bitmaps folder. Any failure
                // here is caught by the outer handler, logged, and returned as false.
                var teklaBitmap = System.IO.Path.Combine(sourcedir, "tekla_model_plugin.bmp");
                var targetBitmap = Path.Combine(GetTeklaBitmapsDir(version), GetTeklaPluginBitmapName(true));
                if (System.IO.File.Exists(targetBitmap))
                    System.IO.File.Delete(targetBitmap);
                System.IO.File.Copy(teklaBitmap, targetBitmap);

                return true;
            }
            catch (Exception e)
            {
                var a = e.Message;
                WriteInstallLog("Exception thrown when installing Tekla extension: " + a, true);
                return false;
            }
        }

        static string ExtractDriveLetter(string path)
        {
            // Remove "file:///" and convert '/' to '\' for simplicity
            path = path.Replace("file:///", "").Replace('/', '\\');

            // Drive letters are always two characters long in Windows paths
            if (path.Length < 2 || path[1] != ':')
            {
                return string.Empty; // Not a valid drive letter
            }

            return path.Substring(0, 2);
        }

        static string ReplaceDriveLetter(string originalPath, string newDrive)
        {
            // Remove "file:///" and convert '/' to '\' for simplicity
            originalPath = originalPath.Replace("file:///", "").Replace('/', '\\');

            // Replace the drive letter
            string updatedPath = originalPath.Length >= 2 && originalPath[1] == ':'
                ? newDrive + originalPath.Substring(2)
                : originalPath;

            // Convert back to URI format
            return "file:///" + updatedPath.Replace('\\', '/');
        }


        /// <summary>
        /// Deletes the ProdLib plugin folder and both bitmaps for one Tekla version. Returns true
        /// only if the plugin folder existed and was deleted, and any failure is logged and
        /// returned as false.
        /// </summary>
        private static bool UnInstallTeklaExtension(string version)
        {
            try
            {
                var teklaPluginsDir = GetTeklaPluginsDir(version);
                if (string.IsNullOrEmpty(teklaPluginsDir))
                {
                    return false;
                }
                bool deleted = false;
                string targetdir = Path.Combine(teklaPluginsDir, "ProdLib");
                if (Directory.Exists(targetdir))
                {
                    Directory.Delete(targetdir, true);
                    deleted = true;
                }
                // The bitmaps are removed even when no plugin folder was found, so a partial
                // earlier install is still cleaned up.
                string targetBitmap = Path.Combine(GetTeklaBitmapsDir(version), GetTeklaPluginBitmapName(true));
                if (File.Exists(targetBitmap))
                    System.IO.File.Delete(targetBitmap);
                string targetDrawingBitmap = Path.Combine(GetTeklaBitmapsDir(version), GetTeklaPluginBitmapName(false));
                if (File.Exists(targetDrawingBitmap))
                    System.IO.File.Delete(targetDrawingBitmap);
                return deleted;
            }
            catch (Exception e)
            {
                var a = e.Message;
                WriteInstallLog("Exception thrown when uninstalling Tekla extension: " + a, true);
                return false;
            }
        }
        #endregion


        #region Handles Program Updates

        /// <summary>
        /// Updates the BuildUp supplier database only when its supplier folder exists. The result
        /// of UpdateSupplierDatabase is returned, and false also means that BuildUp is not
        /// installed.
        /// </summary>
        private static bool UpdateBuildUpIfInstalled()
        {
            //return in case of Buildup not installed
            if (!Directory.Exists(ElreRia.Helpers.GetSupplierFolderPath(ElreRia.SystemExtension.BuildUpSupplierGUID)))
            {
                return false;
            }
            var guid = ElreRia.SystemExtension.BuildUpSupplierGUID;
            var sup = "BuildUp";
            var updateclass = new SolriTia.ClientUI.UpdateManager();

            var status = updateclass.UpdateSupplierDatabase(guid, sup,true, false);
            return status;
        }

        /// <summary>
        /// The argument is passed on whole as the supplier identifier. The text after its first
        /// underscore is used as the display name, so "1234_Acme" gives "Acme", and a value without
        /// an underscore gives "Supplier".
        /// </summary>
        private static bool UpdateSupplier(string supplierGuid)
        {
            var sup = "Supplier";
            var separatorIndex = supplierGuid.IndexOf('_');
            if (separatorIndex > -1)
            {
                sup = supplierGuid.Substring(separatorIndex + 1);
            }

            var updateclass = new SolriTia.ClientUI.UpdateManager();
            var status = updateclass.UpdateSupplierDatabase(supplierGuid, sup, true, true);
            if (!status)
            {
                // A failed update is retried once after a five-second pause, with the last flag
                // false. The retry's result is returned as the final result.
                System.Threading.Thread.Sleep(5000); //If error, wait 5 seconds and redo
                return updateclass.UpdateSupplierDatabase(supplierGuid, sup, true, false);
            }
            return status;
        }


        #endregion


        #region Handle XML Files

        /// <summary>
        /// Creates the two XML files that the other steps expect: an empty installed-suppliers
        /// dataset and a user-settings dataset with one default Singles row. An existing file is
        /// never touched.
        /// </summary>
        public static void CheckXmlFiles()
        {
            //InstalledSuppliersDataset
            var path = ElreRia.Helpers.GetInstalledSuppliersDatasetPath();
            if (File.Exists(path) == false)
            {
                var dataset = new ElreRia.InstalledSuppliersDataset();
                dataset.WriteXml(path);
            }
            path = ElreRia.Helpers.GetUserSettingsDatasetPath();
            if (File.Exists(path) == false)
            {
                var dataset = new ElreRia.UserSettings();
                // The row values are passed by position, so their order must match the column
                // order of the Singles table.
                dataset.Singles.AddSinglesRow(true, true, false, "", "", "", true, true, true, true, false, ElreRia.Helpers.GetArchiCADSolriTiaFolderPath(),"");
                dataset.WriteXml(path);
            }
        }

        /// <summary>
        /// Fills in LogoFilePath for every installed supplier that lacks one. The value is a base64
        /// data URI of the supplier's logo image. Suppliers without a dataset file or logo file are
        /// logged and skipped.
        /// </summary>
        public static void PopulateInstalledSuppliersXMLWithBase64Logos()
        {
            string fullpath = ElreRia.Helpers.GetInstalledSuppliersDatasetPath();
            var installedSuppliersDataset = new ElreRia.InstalledSuppliersDataset();
            if (!File.Exists(fullpath))
            {
                WriteInstallLog("InstalledSuppliersData.xml not found (at " + fullpath + ")", true);
                return;
            }
            installedSuppliersDataset.SafeReadXml(fullpath, ReadXmlExtension.Mode.Overwrite);

            foreach (var supplier in installedSuppliersDataset.InstalledSuppliers)
            {
                // Only null or empty paths are filled, so running the method again leaves existing
                // logos alone.
                if (supplier.IsLogoFilePathNull() || supplier.LogoFilePath == "")
                {
                    var suppliersDataset = new ElreRia.SupplierDataset();
                    string filename = ElreRia.Helpers.GetSupplierDatasetPath(supplier.SupplierGUID);
                    if (!File.Exists(filename))
                    {
                        WriteInstallLog("Supplier dataset file for " + supplier.SupplierGUID + " not found. Skipping.", true);
                        continue;
                    }
                    else
                    {
                        suppliersDataset.SafeReadXml(filename, ReadXmlExtension.Mode.SuppliersDataset);

                        // The logo is taken from the first Supplier row of the supplier's own
                        // dataset. An empty table makes First throw, which ends the pass before
                        // anything is saved.
                        string fullfilelogopath =
                            ElreRia.Helpers.GetFullFilePathOnDisk(suppliersDataset,
                                suppliersDataset.Supplier.First().LogoImageFileGUID);
                        if (!File.Exists(fullfilelogopath))
                        {
                            WriteInstallLog("Supplier logo file path for " + supplier.SupplierGUID + " not found. Skipping.", true);
                            continue;
                        }

                        // The data URI has a space after the comma. For example, PNG bytes
                        // 89-50-4E-47 become "data:image/png;base64, iVBORw==".
                        string logoinfile =
                            "data:image/png;base64, " + Convert.ToBase64String(File.ReadAllBytes(fullfilelogopath));
                        supplier.LogoFilePath = logoinfile;
                        WriteInstallLog("Created logo file path entry for installed supplier.");
                    }
                }
            }
            // The dataset is written back even when no supplier changed.
            installedSuppliersDataset.WriteXml(fullpath);
            WriteInstallLog("Successfully(?) fixed installedsupplierdata.");

        }

        /// <summary>
        /// Writes the supplier names carried in an installer file name to install-suppliers.txt in
        /// the main data folder, one per line. FileMode.Create truncates any earlier list.
        /// </summary>
        public static void AddPredefinedSupplierFile(string installerFileName)
        {
            var filepath = ProdLib_Common.FileHelpers.PathCombine(ElreRia.Helpers.GetDataFolderPath(CommonHelpers.EDataFolder.MainDataFolder), "install-suppliers.txt");
            // The extension is dropped and the rest is split on '-'. The first part is ignored.
            // For example, "Setup-abc-def.exe" writes "abc" and "def", and "Setup-abc--def" also
            // writes only those two, because empty parts are skipped.
            var splitName = System.IO.Path.GetFileNameWithoutExtension(installerFileName).Split(new[] { '-' });

            // A name with no '-' is only logged, and the existing file is left untouched.
            if (splitName.Length < 2)
            {
                WriteInstallLog("Predefined supplier installer name invalid");
                return;
            }
            using (StreamWriter writer = new StreamWriter(File.Open(filepath, FileMode.Create)))
            {
                WriteInstallLog("Created predefined supplier file: " + filepath);
                for (int i = 1; i < splitName.Length; i++)
                {
                    if (splitName[i] == "")
                    {
                        continue;
                    }
                    writer.WriteLine(splitName[i]);
                    WriteInstallLog("Predefined supplier: " + splitName[i]);
                }
                
            }
        }


        #endregion


        #region ArchiCAD Extension Support
        /// <summary>
        /// Reads the shell open command of the 64-bit ArchiCAD project type for the version and
        /// returns the folder of the executable it names. Returns null when the key is missing or
        /// the value is empty or shorter than 10 characters.
        /// </summary>
        private static DirectoryInfo getArchiCADInstallationFolder(string version)
        {
            var regkey = Registry.ClassesRoot.OpenSubKey("ArchiCAD-64.pln." + version + @"\shell\open\command");
            if (regkey == null) return null;

            var apath = regkey.GetValue(null).ToString().Trim();
            if (string.IsNullOrEmpty(apath))
            {
                return null;
            }
            //if path length is shorter than probable location, nothing to do
            if (apath.Length < 10) return null;

            // The command is expected to start with a quoted path. The first character is dropped
            // and the text up to the next quote is kept, so "\"C:\AC\ArchiCAD.exe\" \"%1\"" gives
            // C:\AC\ArchiCAD.exe, whose folder is returned.
            apath = apath.Substring(1);

            var fileinfo = new FileInfo(apath.Substring(0, apath.IndexOf(("\""))));
            return fileinfo.Directory;
        }

        /// <summary>
        /// Fallback lookup through the DefaultIcon of the older project type. It uses the same null
        /// and length rules as the 64-bit lookup.
        /// </summary>
        private static DirectoryInfo getArchiCADInstallationFolderV23(string version)
        {
            var regkey = Registry.ClassesRoot.OpenSubKey("ArchiCAD.pln." + version + @"\DefaultIcon");

            if (regkey == null) return null;

            var apath = regkey.GetValue(null).ToString().Trim();
            if (string.IsNullOrEmpty(apath))
            {
                return null;
            }
            //if path length is shorter than probable location, nothing to do
            if (apath.Length < 10) return null;

            // The icon value is expected as "path,index". The text before the first comma is the
            // executable, so "C:\AC\ArchiCAD.exe,0" gives the folder C:\AC.
            var fileinfo = new FileInfo(apath.Substring(0, apath.IndexOf((","))));
            return fileinfo.Directory;
        }

        #endregion

    }
}
