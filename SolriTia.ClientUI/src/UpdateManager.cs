/*
 * Keeps local data files, supplier libraries and the installed software in step with a web server.
 * Three static updaters each fetch a server manifest, compare the SHA-256 of each local file with
 * it, and download only missing or mismatched files; updateDataFiles runs them in order and stops
 * at the first failure. UpdateSupplierDatabase walks a supplier dataset's file rows, compares MD5
 * hashes, skips excluded platform formats, retries downloads, and finally marks the supplier in
 * the installed-suppliers XML. For software updates, GetSoftwareVersionFileFromServer caches a
 * version XML in the public data folder. GetSoftwareVersionFromFile reads that cache, and
 * DownloadAndInstallLatestSetup uses it to pick, download and launch a setup only after its
 * Authenticode check passes. IsInsideFolder checks every server-supplied path before anything is
 * written or launched.
 */
using ElreRia;
using DaldeVo;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using ProdLib_Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Net;
using SolriTia.UserManager;
using File = System.IO.File;
using Path = System.IO.Path;
using System.Collections;
using SolriTia.Logger;
using SolriTia.CADTools;
using log4net;
using SolriTia.UserManager.View;
using ProgressBar = SolriTia.UserManager.View.ProgressBar;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Instance state (cancel flag, downloader, host) is used only by the supplier update; the
    /// static updaters share just UPDATE_URL and the logger.
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// Reset to false at the start of every UpdateSupplierDatabase call and set to true only
        /// when the user cancels the progress bar. It stays true after the method returns false, so
        /// a caller can tell a cancel apart from other failures.
        /// </summary>
        public bool libraryUpdateCancelled = false;
        /// <summary>
        /// Replaced with a new downloader on every UpdateSupplierDatabase call, including the
        /// nested BuildUp call. DownloadAndInstallLatestSetup uses a local variable of the same
        /// name instead.
        /// </summary>
        private FileDownloader filedownloader;
        /// <summary>
        /// Set by the caller and read only to word the restart advice when locked files block a
        /// supplier download; Unknown gets the generic message.
        /// </summary>
        public ConstsAndEnums.CADSoftware runFrom = ConstsAndEnums.CADSoftware.Unknown;
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static initializer, so the address is resolved once per process; all three data-file
        /// updaters build their URLs from it.
        /// </summary>
        public static string UPDATE_URL = Helpers.GetWebAddress(Helpers.WebMethods.StandaloneFileUpdaterWebPath);

        #region Class that will reflect the server response when fetching file integrity information
        /// <summary>
        /// Server JSON for one file. path is backslash-separated, and its first segment is dropped
        /// when mapped to a local path. hash is compared as an exact string against lowercase hex
        /// SHA-256. The classifications updater receives this shape alone and reads only hash.
        /// </summary>
        class FileIntegrityInfo
        {
            public string path { get; set; }
            public string hash { get; set; }

             public FileIntegrityInfo()
        {
            
        }
           
        }

        /// <summary>
        /// Manifest for a set of files; the web UI and materials updaters iterate its files list.
        /// </summary>
        class FileCollectionIntegrityInfo
        {
            public string masterHash { get; set; }
            public List<FileIntegrityInfo> files { get; set; }

            public FileCollectionIntegrityInfo()
        {
            
        }
        
        }
        #endregion

        // Constructeur
        public UpdateManager()
        {
            // Sets the process-wide default proxy, so every later WebRequest and WebClient in the
            // process uses the configured proxy. Static methods called before any UpdateManager is
            // constructed use whatever default proxy was already in place.
            WebRequest.DefaultWebProxy = UserManagerHelpers.GetWebProxyFromSettings();
        }


        /// <summary>
        /// Brings the webUI files under the public data folder in line with the server manifest for
        /// the running version. Any exception (network, JSON, file I/O) abandons the remaining
        /// files, is logged, and yields false; files already written are kept.
        /// </summary>
        private static bool updateWebUIFolder()
        {
            string runningVersion = SolriTiaVersion.GetVersionString();
            WebClient client = new WebClient();

            SHA256 mySHA256 = SHA256.Create();

            // The running version goes in the query so the manifest matches this build.
            string url = UPDATE_URL + "/standalone_file_updater_version/getwebuifolderinfo.php?version=" + runningVersion;
            try
            {
                // Descargamos la información de los ficheros a actualizar.
                FileCollectionIntegrityInfo responseObject = JsonHelpers.Deserialize<FileCollectionIntegrityInfo>(client.DownloadString(url));

                // Comprobamos que todos los ficheros se encuentran físicamente y los actualizamos si fallan.
                string destPath = Helpers.GetPublicSolritiaDataFolderPath();
                // A missing webUI folder is treated as a fresh install: every file is downloaded
                // without hashing.
                if (Directory.Exists(Path.Combine(destPath, "webUI")))
                {
                    foreach (FileIntegrityInfo fileObject in responseObject.files)
                    {
                        bool requiresDownload = true;
                        // Splits only on backslashes and drops the first segment; for example
                        // "x\webUI\index.html" becomes "webUI\index.html" under destPath. A
                        // one-segment path yields an empty string, so filename equals destPath
                        // itself, and IsInsideFolder then rejects it because the root carries a
                        // trailing separator.
                        string url_relpath = String.Join(Path.DirectorySeparatorChar.ToString(), fileObject.path.Split('\\').Skip(1));
                        string filename = Path.Combine(destPath, url_relpath);

                        // Rejects manifest paths that resolve outside destPath, such as ".."
                        // segments or a rooted path, which Path.Combine returns unchanged.
                        if (!IsInsideFolder(destPath, filename))
                        {
                            _log.Warn("Skipping file outside of target folder: " + fileObject.path);
                            continue;
                        }

                        if (File.Exists(filename))
                        {
                            // Calculamos el HASH
                            FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open);

                            fs.Position = 0;
                            // One SHA256 instance is reused for every file in the loop;
                            // ComputeHash reads the stream from its current position to the end.
                            Byte[] hashValue = mySHA256.ComputeHash(fs);
                            fs.Close();

                            // Comparamos el HASH con el almacenado en la base de datos.
                            if (((System.BitConverter.ToString(hashValue).Replace("-", string.Empty)).ToLower()) == fileObject.hash)
                            {
                                requiresDownload = false;
                            }
                        }

                        // Si el fichero tiene problemas, descarguémoslo del servidor de nuevo.
                        if (requiresDownload)
                        {
                            // The server receives the full manifest path, first segment included,
                            // escaped as a single query value.
                            string downloadUrl = UPDATE_URL + "/standalone_file_updater_version/getfile.php?filepath=" + Uri.EscapeDataString(fileObject.path);
                            // Creates any missing parent folders; DownloadFile then overwrites an
                            // existing file in place.
                            Directory.CreateDirectory(Path.GetDirectoryName(filename));
                            client.DownloadFile(downloadUrl, filename);
                        }
                    }
                }
                else
                {
                    // Fresh-install branch: the same path mapping and folder check, but with no
                    // hashing.
                    foreach (FileIntegrityInfo fileObject in responseObject.files)
                    {
                        string downloadUrl = UPDATE_URL + "/standalone_file_updater_version/getfile.php?filepath=" + Uri.EscapeDataString(fileObject.path);
                        string url_relpath = String.Join(Path.DirectorySeparatorChar.ToString(), fileObject.path.Split('\\').Skip(1));
                        string filename = Path.Combine(destPath, url_relpath);

                        if (!IsInsideFolder(destPath, filename))
                        {
                            _log.Warn("Skipping file outside of target folder: " + fileObject.path);
                            continue;
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        client.DownloadFile(downloadUrl, filename);
                    }
                }
                // Reached once every listed file was either up to date, downloaded, or skipped as
                // outside the folder; skipped files still count as success.
                _log.Info("WebUI updated");
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Could not download version info: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Keeps ClassificationData.xml in the public data folder matching the server's single
        /// hash. Unlike the other two updaters, no version is sent. Any exception is logged and
        /// gives false.
        /// </summary>
        private static bool updateClassifications()
        {

            WebClient client = new WebClient();
            SHA256 mySHA256 = SHA256.Create();

            string url = UPDATE_URL + "/standalone_classifications_updater/getclassificationhash.php";

            try
            {
                // Descargamos la información de los ficheros a actualizar.
                UpdateManager.FileIntegrityInfo responseObject = JsonHelpers.Deserialize<UpdateManager.FileIntegrityInfo>(client.DownloadString(url));

                // Comprobamos que todos los ficheros se encuentran físicamente y los actualizamos si fallan.
                string destPath = Helpers.GetPublicSolritiaDataFolderPath();
                // Stays true when the file is missing, so a first run always downloads.
                bool requiresDownload = true;
                string filename = Path.Combine(destPath, "ClassificationData.xml");
                if (File.Exists(filename))
                {
                    // Calculamos el HASH
                    FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open);
                    fs.Position = 0;
                    Byte[] hashValue = mySHA256.ComputeHash(fs);
                    fs.Close();
                    // Same lowercase hex format as the manifest updaters, so the server hash must
                    // be lowercase to match.
                    string hash = ((System.BitConverter.ToString(hashValue).Replace("-", string.Empty)).ToLower());
                    // Comparamos el HASH con el almacenado en la base de datos.
                    if (hash == responseObject.hash)
                    {
                        requiresDownload = false;
                    }
                }

                // Si el fichero tiene problemas, descarguémoslo del servidor de nuevo.
                if (requiresDownload)
                {
                    // Fixed download address with no file parameter, because only one file is
                    // managed here.
                    string downloadUrl = UPDATE_URL + "/standalone_classifications_updater/getclassifications.php";
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                    client.DownloadFile(downloadUrl, filename);
                }
                _log.Info("Classifications updated");
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Could not download classifications: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Same manifest flow as the web UI updater, but for the materials files. Files resolve
        /// against the parent of the materials config folder, while the fresh-install test checks
        /// the config folder itself.
        /// </summary>
        private static bool updateMaterials()
        {
            string runningVersion = SolriTiaVersion.GetVersionString();
            string url = UPDATE_URL + "/standalone_materials_updater_version/getmaterialsinfo.php?version=" + runningVersion;
            // The escaped manifest path is appended to this base for each download.
            string downloadBaseURL = UPDATE_URL + "/standalone_materials_updater_version/getfile.php?filepath=";

            WebClient client = new WebClient();
            SHA256 mySHA256 = SHA256.Create();

            try
            {
                // Descargamos la información de los ficheros a actualizar.
                FileCollectionIntegrityInfo responseObject = JsonHelpers.Deserialize<FileCollectionIntegrityInfo>(client.DownloadString(url));

                // Comprobamos que todos los ficheros se encuentran físicamente y los actualizamos si fallan.
                string destPath = Helpers.GetMaterialsPath(Helpers.MaterialsPaths.Config, true);
                // Because files resolve against the parent, the first manifest segment left after
                // Skip(1) can name the config folder. For example, with config at C:\M\Cfg and
                // path "x\Cfg\a.xml", the result is C:\M\Cfg\a.xml.
                string basePath = Path.GetDirectoryName(destPath); 
                // If the config folder is absent, every listed file is downloaded without hashing.
                if (Directory.Exists(destPath))
                {
                    foreach (FileIntegrityInfo fileObject in responseObject.files)
                    {
                        bool requiresDownload = true;
                        string url_relpath = String.Join(Path.DirectorySeparatorChar.ToString(), fileObject.path.Split('\\').Skip(1));
                        string filename = Path.Combine(basePath, url_relpath);

                        if (!IsInsideFolder(basePath, filename))
                        {
                            _log.Warn("Skipping file outside of target folder: " + fileObject.path);
                            continue;
                        }

                        if (File.Exists(filename))
                        {
                            // Calculamos el HASH
                            FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open);

                            fs.Position = 0;
                            Byte[] hashValue = mySHA256.ComputeHash(fs);
                            fs.Close();

                            // Comparamos el HASH con el almacenado en la base de datos.
                            if (((System.BitConverter.ToString(hashValue).Replace("-", string.Empty)).ToLower()) == fileObject.hash)
                            {
                                requiresDownload = false;
                            }
                        }

                        // Si el fichero tiene problemas, descarguémoslo del servidor de nuevo.
                        if (requiresDownload)
                        {
                            string downloadUrl = downloadBaseURL + Uri.EscapeDataString(fileObject.path);
                            Directory.CreateDirectory(Path.GetDirectoryName(filename));
                            client.DownloadFile(downloadUrl, filename);
                        }
                    }
                }
                else
                {
                    foreach (FileIntegrityInfo fileObject in responseObject.files)
                    {
                        string downloadUrl = downloadBaseURL + Uri.EscapeDataString(fileObject.path);
                        string url_relpath = String.Join(Path.DirectorySeparatorChar.ToString(), fileObject.path.Split('\\').Skip(1));
                        string filename = Path.Combine(basePath, url_relpath);

                        if (!IsInsideFolder(basePath, filename))
                        {
                            _log.Warn("Skipping file outside of target folder: " + fileObject.path);
                            continue;
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        client.DownloadFile(downloadUrl, filename);
                    }
                }
                _log.Info("Materials updated");
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Error downloading materials " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Downloads a supplier's library files and registers the supplier as installed. It returns
        /// false if the install dialog is declined, files are locked, there is no web address, a
        /// file fails five download attempts, or any exception occurs, including a user cancel. It
        /// returns true only after the installed-suppliers file is written.
        /// </summary>
        public bool UpdateSupplierDatabase(string supplierguid, string suppliername, bool dependentUpdate = false, bool silentMode = false)
        {
            libraryUpdateCancelled = false;
            // A non-BuildUp supplier that carries BuildUp configuration first updates the BuildUp
            // library, and a failure there fails this call. The nested call passes the BuildUp
            // GUID, which this guard excludes, so recursion stops after one level.
            if (supplierguid != SystemExtension.BuildUpSupplierGUID && IsBuildUpEnabledSupplier(supplierguid))
            {
                if (!UpdateSupplierDatabase(SystemExtension.BuildUpSupplierGUID, "BuildUp", true, silentMode))
                    return false;
            }

            // Skipped on the nested BuildUp call, so the profile check runs only in the outer
            // call.
            if (!dependentUpdate)
            {
                ClientLogInController clUC = new ClientLogInController();

                // A failed profile check opens the library manager, but the update continues
                // either way.
                if (!clUC.checkUserProfile())
                {
                    clUC.OpenLibraryManager();
                }
            }

            ProgressBar pgBar = new ProgressBar();
            pgBar.setTopLabel("Updating library " + suppliername);
            filedownloader = new FileDownloader(SolriTiaVersion.GetVersionString());
            pgBar.text("Updating library metadata");

            string localSupplierFilePath = Helpers.GetSupplierDatasetPath(supplierguid);
            // No local supplier dataset means the library is not installed. The progress bar is
            // hidden while the install dialog is modal, and declining ends the update.
            if (!File.Exists(localSupplierFilePath))
            {
                pgBar.Hide();
                InstallSupplierDatabase install = new InstallSupplierDatabase(supplierguid);
                install.ShowDialog();
                pgBar.Show();
                pgBar.text("Updating library metadata");
                if (!install.UserAgreed)
                {
                    pgBar.close();
                    return false;
                }
            }
            try
            {
                bool useWorkingLocation = false;
                // Current-user value first, falling back to local-machine when the first read
                // returns the -1 default. Only the value 1 enables the working location. The
                // unboxing cast throws if the stored value is not an int, which the outer catch
                // turns into a failure.
                int workingfolder = (int)RegistryHelpers.ReadRegistryValue("hkey_current_user\\SOFTWARE\\SolriTia\\SolriTia", "download_workingfolder", -1);
                if (workingfolder == -1)
                    workingfolder = (int)RegistryHelpers.ReadRegistryValue("hkey_local_machine\\SOFTWARE\\SolriTia\\SolriTia", "download_workingfolder", -1);
                if (workingfolder == 1)
                    useWorkingLocation = true;

                try
                {
                    // Only DownloadSupplierDatabaseException is handled here and turned into a
                    // message; any other exception goes to the outer catch.
                    Helpers.DownloadSupplierDatabaseCheckFilesNotLocked(supplierguid, useWorkingLocation, false, null, pgBar);
                }
                catch (Helpers.DownloadSupplierDatabaseException ex)
                {
                    pgBar.Close();
                    string msg = ex.Message + "\n";
                    // Only the RestartSoftware cause adds advice; other causes show the exception
                    // message alone.
                    switch (ex.Cause)
                    {
                        case Helpers.DownloadSupplierDatabaseException.ECause.RestartSoftware:
                            // Names the host for the three listed hosts; any other value,
                            // including Unknown, gets the generic wording.
                            switch (runFrom)
                            {
                                case ConstsAndEnums.CADSoftware.AutoCAD:
                                case ConstsAndEnums.CADSoftware.SolriTiaStandalone:
                                case ConstsAndEnums.CADSoftware.Ignition:
                                    msg += "Close " + runFrom.ToString() + " and update the library from SolriTia Manager.";
                                    break;
                                default:
                                    msg += "Please close and update from SolriTia Manager.";
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    if (!silentMode)
                        System.Windows.MessageBox.Show(msg, "Update was unsuccessful", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                    return false;
                }

                // Used below only for files that already need downloading.
                List<string> excludedPlatforms = Helpers.GetExcludedPlatforms(supplierguid);
                pgBar.Show();
                pgBar.label("Downloading:", true);
                SupplierDataset supplierdataset = new SupplierDataset();
                // Read only after the lock check above succeeded, so each Files row drives one
                // local-versus-server comparison.
                supplierdataset.SafeReadXml(localSupplierFilePath, ReadXmlExtension.Mode.Silent);
                string accessUrl = Helpers.GetWebAddress(Helpers.WebMethods.DownloadWebPage);
                // An empty address is treated as no connection. This message is shown even in
                // silent mode.
                if (accessUrl == "")
                {
                    pgBar.close();
                    System.Windows.MessageBox.Show("Could not connect to SolriTia web server. Check your connection", "No connection", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }
                int currentFiles = 0;

                foreach (SupplierDataset.FilesRow row in supplierdataset.Files)
                {
                    bool needDownloading = false;

                    currentFiles++;
                    // Progress is updated before the cancel check. Cancel is only checked between
                    // files, so a download in progress is not interrupted.
                    pgBar.tick(currentFiles, supplierdataset.Files.Count, false, true);

                    if (pgBar.cancelled == true)
                    {
                        libraryUpdateCancelled = true;
                        pgBar.Close();
                        // Thrown so cancellation takes the outer catch path: the outer catch logs,
                        // closes the bar, shows an error naming the supplier and returns false,
                        // while libraryUpdateCancelled stays true.
                        throw new Exception("Update was cancelled by user");
                    }
                    string localFilePath = Helpers.GetFullFilePathOnDisk(supplierdataset, row.GUID);
                    if (!File.Exists(localFilePath))
                    {
                        needDownloading = true;
                    }
                    else
                    {
                        // Rows carry MD5, not the SHA-256 used by the data-file updaters.
                        // Comparison is an exact string, so letter case must match the dataset's
                        // format.
                        string localMD5 = FileHelpers.GetMD5HashFromFile(localFilePath);
                        if (row.MD5Hash != localMD5)
                        {
                            needDownloading = true;
                        }
                    }

                    if (needDownloading == true)
                    {
                        // Exclusion is considered only for files that would otherwise be
                        // downloaded; a file that is already current is left alone. The file type
                        // comes from the first attachment row with the same file GUID, and if
                        // there is no attachment or its type is empty, the download goes ahead.
                        if (excludedPlatforms.Count > 0)
                        {
                            string extension = supplierdataset.Attachments.FirstOrDefault(x => x.FileGUID.Equals(row.GUID))?.FileTypeGUID;

                            if (!string.IsNullOrEmpty(extension))
                            {
                                foreach (string excluded in excludedPlatforms)
                                {
                                    // Stops scanning once any exclusion has matched.
                                    if (!needDownloading)
                                        break;

                                    // Most tags match exact type ids, while one group matches by
                                    // prefix. For example, with excluded ["_pdfRow"] and type
                                    // "Filetype_pdf", needDownloading becomes false and the loop
                                    // breaks on the next pass.
                                    if (excluded == "_acadRow" && (extension == "Filetype_dwg" || extension == "Filetype_dxf"))
                                    {
                                        needDownloading = false;
                                    }

                                    if (excluded == "_revitRow" && (extension.StartsWith("Filetype_rfa") || extension.StartsWith("Filetype_rvt") || extension.StartsWith("Filetype_revit")))
                                    {
                                        needDownloading = false;
                                    }

                                    if (excluded == "_pdfRow" && (extension == "Filetype_pdf"))
                                    {
                                        needDownloading = false;
                                    }

                                    if (excluded == "_sketchupRow" && (extension == "Filetype_skp"))
                                    {
                                        needDownloading = false;
                                    }

                                    if (excluded == "_teklaRow" && (extension == "Filetype_teklaitemuel" || extension == "Filetype_teklaprofile" || extension == "Filetype_teklatsepinstaller"))
                                    {
                                        needDownloading = false;
                                    }
                                }
                            }
                        }

                    }

                    if (needDownloading)
                    {

                        // The GUIDs are appended without escaping.
                        string downloadURL = accessUrl + "?supplierguid=" + supplierguid + "&fileguid=" + row.GUID;
                        if (useWorkingLocation)
                            downloadURL += "&useworkingfolder=true";
                        bool success = false;
                        // Up to five immediate attempts with no delay; the first success stops the
                        // loop.
                        for (int i = 0; i < 5; i++)
                        {
                            success = filedownloader.DownloadFile(downloadURL, localFilePath, false);
                            if (success)
                                break;
                        }
                        // After five failures the method returns before the installed-suppliers
                        // file is touched. This message also shows in silent mode.
                        if (success == false)
                        {
                            pgBar.close();
                            System.Windows.MessageBox.Show("File download was unsuccessful", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            return false;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error downloading supplier database " + ex.Message);
                pgBar.close();

                Form form = new Form() { TopMost = true };
                MessageBox.Show(form, "Error downloading database: " + suppliername);
                return false;
            }

            // Runs outside the try block, so a failure reading or writing this file propagates to
            // the caller rather than returning false.
            string localInstallSupplierFilePath = Helpers.GetInstalledSuppliersDatasetPath();
            InstalledSuppliersDataset installedsupplierdataset = new InstalledSuppliersDataset();
            installedsupplierdataset.SafeReadXml(localInstallSupplierFilePath, ReadXmlExtension.Mode.Silent);
            bool found = false;
            foreach (var supplier in installedsupplierdataset.InstalledSuppliers)
            {

                // Rows without a supplier GUID are skipped; only the first matching row is
                // updated.
                if (supplier.IsSupplierGUIDNull())
                    continue;

                if (supplier.SupplierGUID == supplierguid)
                {
                    found = true;
                    supplier.IsNewUI = true;
                    break;
                }
            }
            if (!found)
            {
                // A supplier not yet listed gets a new row with a freshly created GUID.
                installedsupplierdataset.InstalledSuppliers.AddInstalledSuppliersRow(Helpers.CreateGUID(), supplierguid, 0, "", 0, true, "", "");
            }

            // Rewrites the whole installed-suppliers file, including the change made to an
            // existing row.
            installedsupplierdataset.WriteXml(localInstallSupplierFilePath);

            pgBar.close();
            return true;


        }

        /// <summary>
        /// True for BuildUp itself, or for any supplier whose files folder contains
        /// BuildUp\DefaultConfigurations.xml.
        /// </summary>
        public static bool IsBuildUpEnabledSupplier(string supplierGuid)
        {
            if (supplierGuid == SystemExtension.BuildUpSupplierGUID)
                return true;
            if (File.Exists(Path.Combine(Helpers.GetSupplierFilesPath(supplierGuid), "BuildUp", "DefaultConfigurations.xml")))
                return true;
            return false;
        }

        public static bool updateDataFiles()
        {
            // A testmode.txt file in the machine data folder skips all data updates and reports
            // success.
            if (File.Exists(FileHelpers.PathCombine(Helpers.GetDataFolderPath(CommonHelpers.EDataFolder.Machine), "testmode.txt")))
                return true;
            // The && operator short-circuits: classifications are not tried if the web UI update
            // fails, and materials are not tried if classifications fail.
            return updateWebUIFolder() && updateClassifications() && updateMaterials();
        }

        public static Version GetSoftwareVersionFromFile()
        {
            try
            {
                string localInfoFile = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "LatestSoftwareVersion.xml");
                if (File.Exists(localInfoFile))
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(localInfoFile);
                    string ver = xdoc.SelectSingleNode("versioninfo/latestversion/buildnumber").InnerText;
                    try
                    {
                        Version version = Version.Parse(ver);
                        return version;
                    }
                    catch
                    {
                    }
                    return new Version(0, 0);
                }
                return new Version(0, 0);
            }
            catch { return new Version(0, 0); }
        }

        /// <summary>
        /// Refreshes the cached version XML from the server folder for this OS bitness, overwriting
        /// the local copy. It returns false on an empty address, a failed download or any
        /// exception.
        /// </summary>
        public static bool GetSoftwareVersionFileFromServer()
        {
            try
            {
                string url = Helpers.GetWebAddress(Helpers.WebMethods.SoftwareUpdatesWebPath);

                if (url == "")
                    return false;

                string localInfoFile = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "LatestSoftwareVersion.xml");
                string folder = "solritia";
                if (!Environment.Is64BitOperatingSystem)
                    folder = "solritiax86";

                FileDownloader fd = new FileDownloader(SolriTiaVersion.GetVersionString());
                if (fd.DownloadFileDirectly((url + "/" + folder + "/versioninfo.xml"), localInfoFile))
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the server's build number is strictly greater than
        /// currentversion. The optional dialog is shown while checking and closed at the end.
        /// </summary>
        public static bool CheckForSoftwareUpdates(bool opendialog, Version currentversion)
        {
            CheckForUpdates chinfo = null;
            if (opendialog)
            {
                chinfo = new CheckForUpdates();
                chinfo.Show();
            }
            bool update = false;
            try
            {
                string url = Helpers.GetWebAddress(Helpers.WebMethods.SoftwareUpdatesWebPath);
                if (url == "")
                    return update;
                string localInfoFile = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "LatestSoftwareVersion.xml");
                FileDownloader fd = new FileDownloader(SolriTiaVersion.GetVersionString());
                // The download result is not checked; when it fails, whatever
                // LatestSoftwareVersion.xml is already on disk is compared instead.
                fd.DownloadFileDirectly((url + "/solritia/versioninfo.xml"), localInfoFile);

                if (File.Exists(localInfoFile))
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(localInfoFile);
                    string ver = xdoc.SelectSingleNode("versioninfo/latestversion/buildnumber").InnerText;
                    try
                    {
                        Version version = Version.Parse(ver);
                        Version v = currentversion;
                        // Version compares component by component, so 5.2.10 is greater than
                        // 5.2.9, unlike an ordinal string comparison. A missing node or unparsable
                        // text leaves update false.
                        if (version > v) update = true; // HIGHER THAN current version
                    }
                    catch
                    {
                    }

                }
            }
            catch (Exception)
            {
            }

            // Close update library infoform
            if (chinfo != null)
                chinfo.Close();
            return update;
        }

        /// <summary>
        /// Refreshes the version cache, then finds the deployment entry whose build number matches
        /// it and collects that entry's file list and launch file. It checks that every path stays
        /// inside temp\solritia\&lt;version&gt;, downloads the files, and launches the setup only
        /// if the file is large enough and passes the signature check. Each failure shows a message
        /// and returns.
        /// </summary>
        public void DownloadAndInstallLatestSetup()
        {
            DownloadingWindow dwWindow = new DownloadingWindow();
            dwWindow.Show();
            List<string> downloadFilePaths = null;
            string launchFile = "";
            string publicSolritiaFolder = "";
            string url = Helpers.GetWebAddress(Helpers.WebMethods.SoftwareUpdatesWebPath);
            if (url == "" || !GetSoftwareVersionFileFromServer())
            {
                MsgBox.Show("Could not update the software", "Connection problem", "Help online|" + Helpers.GetSolriTiaPageURL(null, Helpers.PageURLs.OnlineHelp));
                dwWindow.Close();
                return;
            }
            string version = GetSoftwareVersionFromFile().ToString();

            string folder = "solritia";
            if (!Environment.Is64BitOperatingSystem)
                folder = "solritiax86";
            try
            {
                HttpWebRequest req;
                HttpWebResponse response;
                req = (HttpWebRequest)WebRequest.Create(url + "/" + folder + "/deployments.xml");

                // One-minute timeout, in milliseconds.
                req.Timeout = 1000 * 60;
                response = (HttpWebResponse)req.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    System.IO.StreamReader srr = new System.IO.StreamReader(response.GetResponseStream());

                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(srr);

                    XmlElement xe = (XmlElement)xdoc.SelectSingleNode("solritia/deployments");

                    if (xe != null)
                    {
                        // Every matching deployment overwrites the earlier result, so the last
                        // match wins. A child without a buildnumber element throws, and the catch
                        // below logs it and ends the scan.
                        foreach (XmlNode nodes in xe.ChildNodes)
                        {
                            if (nodes.SelectSingleNode("buildnumber").InnerText == version)
                            {
                                XmlNode files = nodes.SelectSingleNode("files");
                                downloadFilePaths = new List<string>();
                                if (files != null)
                                {
                                    foreach (XmlNode file in files.ChildNodes)
                                    {
                                        downloadFilePaths.Add(file.InnerText);
                                    }
                                }
                                XmlNode lnc = nodes.SelectSingleNode("launch");
                                if (lnc != null)
                                    launchFile = lnc.InnerText;
                            }
                        }
                    }

                    response.Close();
                }
            }
            catch (Exception ex)
            {
                CommonHelpers.WriteLogLine(ex.Message);
            }
            // Both a file list (possibly empty) and a launch file are required to continue.
            if (downloadFilePaths == null || launchFile == "")
            {
                System.Windows.MessageBox.Show("Could not load the new version", "SolriTia", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                dwWindow.Close();
                return;
            }
            // The temp path is forced to end in a backslash before the per-version subfolder is
            // appended.
            publicSolritiaFolder = Path.GetTempPath();
            if (!publicSolritiaFolder.EndsWith("\\"))
                publicSolritiaFolder = publicSolritiaFolder + "\\";
            publicSolritiaFolder = publicSolritiaFolder + "solritia\\" + version;
            // Slashes are normalized before the check, so the validated path is the same string
            // later used for download and launch. One entry resolving outside the folder rejects
            // the whole update.
            if (!IsInsideFolder(publicSolritiaFolder, publicSolritiaFolder + "\\" + launchFile.Replace("/", "\\"))
                || downloadFilePaths.Any(fll => !IsInsideFolder(publicSolritiaFolder, (publicSolritiaFolder + "\\" + fll).Replace("/", "\\"))))
            {
                System.Windows.MessageBox.Show("Could not load the new version", "SolriTia", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                dwWindow.Close();
                return;
            }
            FileDownloader filedownloader = new FileDownloader(SolriTiaVersion.GetVersionString());
            // The status handler pumps window messages during the synchronous downloads below.
            filedownloader.OnFileDownloadStatusChanged += new FileDownloader.OnFileDownloadStatusEventHandler(filedownloader_OnFileDownloadStatusChanged);

            foreach (string fll in downloadFilePaths)
            {
                filedownloader.DownloadFileDirectly((url + "/" + folder + "/deployments/" + version + "/" + fll.Replace("\\", "/")), (publicSolritiaFolder + "\\" + fll).Replace("/", "\\"));
            }
            dwWindow.Close();
            // The quoted form is passed to Process.Start; the unquoted apath is used for the size
            // and signature checks.
            string path = "\"" + publicSolritiaFolder + "\\" + (launchFile.Replace("/", "\\")) + "\"";
            string apath = publicSolritiaFolder + "\\" + (launchFile.Replace("/", "\\"));
            try
            {
                FileInfo fi = new FileInfo(apath);
                // A launch file under 10 MiB (10,485,760 bytes) is refused. If reading its length
                // throws, for example because the file is missing, the catch moves on to the
                // signature check.
                if (fi.Length < (1024 * 1024 * 10))
                {
                    System.Windows.MessageBox.Show("Could not load the new version", "SolriTia", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }
            }
            catch { }
            // The setup is launched only when it carries a valid Authenticode signature.
            if (!IsSignedFile(apath))
            {
                System.Windows.MessageBox.Show("Could not load the new version", "SolriTia", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            Process.Start(path);
        }

        public void UpdateMyLibSupplierDatabase(string supplierGUID)
        {
            SolriTiaDataset dataset = new SolriTiaDataset();
            InstalledSuppliersDataset installedsuppliers = new InstalledSuppliersDataset();

            // Defaults to false when there is no client settings file.
            var centralizedDataPath = false;
            ProdLib_Common.ClientSettings.ClientSettings clientSettings = new ProdLib_Common.ClientSettings.ClientSettings();
            var clientSettingsPath = Helpers.GetClientSettingsDatasetPath();

            if (File.Exists(clientSettingsPath))
            {
                clientSettings.SafeReadXml(clientSettingsPath, ReadXmlExtension.Mode.Silent);
                // Reads the first Singles row; a settings file with no such row throws to the
                // caller.
                centralizedDataPath = clientSettings.Singles[0].UseCentralizedDataPath;
            }

            var path = Helpers.GetCustomInstalledSuppliersDatasetPath(true);
            // Only a custom installed-suppliers file, and only when the centralized data path is
            // off, leads to a library update; otherwise nothing happens.
            if (File.Exists(path) && !centralizedDataPath)
            {
                installedsuppliers.SafeReadXml(path, ReadXmlExtension.Mode.ForceSolriTiaCmn);

                var rows = installedsuppliers.InstalledSuppliers.Where(supplier => !supplier.IsSupplierGUIDNull() && supplier.SupplierGUID.Equals(supplierGUID));
                if (rows != null && rows.Any())
                {
                    // The first row matching the supplier GUID supplies the library folder passed
                    // to UpdateLibrary.
                    string CustomLibraryPath = rows.First().CustomLibraryPath;
                    var project = new MyLibrary.MyLib();
                    project.UpdateLibrary("", CustomLibraryPath, supplierGUID);


                    
                }
            }
        }

        /// <summary>
        /// Managed layout of the native file-info structure passed to WinVerifyTrust. cbStruct is
        /// computed from this layout, and the path is marshaled as a Unicode string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WinTrustData
        {
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public int dwUIChoice = 2; // WTD_UI_NONE
            public int fdwRevocationChecks = 0; // WTD_REVOKE_NONE
            public int dwUnionChoice = 1; // WTD_CHOICE_FILE
            public IntPtr pFile;
            public int dwStateAction = 0;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public int dwProvFlags = 0;
            public int dwUIContext = 0;
        }

        /// <summary>
        /// LPStruct marshals the Guid argument as a pointer to a GUID, as the native signature
        /// expects.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);

        /// <summary>
        /// True when Windows trusts the file's Authenticode signature (WINTRUST_ACTION_GENERIC_VERIFY_V2).
        /// </summary>
        private static bool IsSignedFile(string filePath)
        {
            // The file info is copied to unmanaged memory because WinTrustData holds it only as an
            // IntPtr. Only a return of 0 counts as signed; any nonzero status or a thrown P/Invoke
            // error gives false. The finally block releases the marshaled path string and then the
            // block itself, on every path.
            WinTrustFileInfo fileInfo = new WinTrustFileInfo { pcwszFilePath = filePath };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), new WinTrustData { pFile = pFile }) == 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }

        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            try
            {
                // The root gets exactly one trailing separator, so base "C:\d" does not accept
                // "C:\dx\f", and the base folder itself is rejected. An empty base means the
                // current drive root. For example, base "C:\d" with candidate "C:\d\..\e\f"
                // resolves to "C:\e\f", which gives false. Matching ignores case, and invalid path
                // characters make GetFullPath throw, which gives false.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? Path.DirectorySeparatorChar.ToString() : baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(candidate);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private void filedownloader_OnFileDownloadStatusChanged(object sender, FileDownloader.FileDownloadStatusEventArgs e)
        {
            // Processes pending window messages on each status change so open windows keep
            // repainting while downloads run synchronously.
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
