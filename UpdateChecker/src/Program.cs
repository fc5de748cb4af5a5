using System;
using System.IO;
using System.Net;
using System.Reflection;

using SolriTia.ClientUI;
using SolriTia.UserManager;

using ProdLib_Common;
using ElreRia;

using log4net;


namespace UpdateChecker
{
    static class Program
    {
        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        [STAThread]
        public static void Main(string[] args)
        {

            _log.Info("Checking for updates...");
            Console.WriteLine("Main started");
            try
            {
                // Set before any branch so every later web request goes through the configured
                // proxy.
                WebRequest.DefaultWebProxy = (IWebProxy)UserManagerHelpers.GetWebProxyFromSettings();

                if (args.Length > 0)
                {
                    //first argument is what type of update to run
                    string updatetype = args[0].ToLower();

                    // Matching ignores case because the argument is lowered first. An unknown
                    // argument, or no argument, does nothing and prints no result.
                    if (updatetype == "libraries")
                    {
                        getLibraryVersionsFile();
                    }
                    else if (updatetype == "software")
                    {
                        getSoftwareVersionFile();
                    }
                    else if (updatetype == "datafiles")
                    {
                        updateDataFiles();
                    }
                }

            }
            catch (Exception ex)
            {
                // Only failures from proxy setup or argument handling reach here; each update
                // routine catches its own errors.
                _log.Error("Failed to update files: " + ex.Message);
                Console.WriteLine("Failed to update files: " + ex.Message);
            }

        }




        private static void getSoftwareVersionFile()
        {
            try
            {
                string webaddress = Helpers.GetWebAddress(Helpers.WebMethods.GetLatestSoftwareVersions);
                // An empty address means the check is skipped silently and no file is written.
                if (webaddress == "")
                    return;

                string savepath = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "LatestSoftwareVersion.xml");

                string key = "prodlib";
                // A 32-bit operating system gets its version info from a separate server folder.
                if (!Environment.Is64BitOperatingSystem)
                    key = "prodlibx86";

                FileDownloader fd = new FileDownloader(SolriTiaVersion.GetVersionString());
                fd.DownloadFileDirectly(webaddress + "/" + key + "/versioninfo.xml", savepath);
            }
            catch { }
        }



        private static void getLibraryVersionsFile()
        {
            bool startedinworkingfolder = false;
            try
            {
                // must be called before any ProdLib functionality to make sure we have up to date address files
                Helpers.GetAddressFile();


                //first figure out which folder to use
                int flag = (int)RegistryHelpers.ReadRegistryValue("hkey_current_user\\SOFTWARE\\ProdLib\\ProdLib", "download_workingfolder", -1);
                //check if it's not set in the currentuser, then check localmachine
                if (flag == -1)
                {
                    // The current-user value wins; the machine-wide value is read only when the
                    // current user has none. Only a value of 1 means the working folder is used.
                    flag = (int)RegistryHelpers.ReadRegistryValue("hkey_local_machine\\SOFTWARE\\ProdLib\\ProdLib", "download_workingfolder", -1);
                }



                if (flag == 1)
                    startedinworkingfolder = true;



                string currentUser = UserManagerHelpers.GetCurrentUser();

                //if the current user isn't the default user then get the ptstandard file from the user tmp folder, otherwise get it from ProdLib
                bool usetempfolder = !UserManagerHelpers.IsDefaultUser();


                bool updateDS = false;

                string p = Helpers.GetSolriTiaDatasetPath();
                // A missing dataset is always downloaded, with no hash request to the server.
                if (!File.Exists(p))
                {
                    updateDS = true;
                }
                else
                {
                    //first check if the dataset file has the same md5hash as on the server
                    string serverhash = FileDownloader.DownloadFileContentAsString(Helpers.GetWebAddress(Helpers.WebMethods.GetLatestProdLibDatasetHash));
                    string md5hash = FileHelpers.GetMD5HashFromFile(p);
                    // Any difference, including an empty or failed hash reply, forces a fresh
                    // download.
                    if (serverhash != md5hash)
                        updateDS = true;
                }

                if (updateDS)
                {
                    // Up to five download attempts; the loop stops at the first copy that reads
                    // without an exception. If all five fail, the last downloaded file is left in
                    // place and nothing reports it.
                    for (int x = 0; x < 5; x++)
                    {
                        Helpers.GetDatabaseFile("SolriTia", "ProdLib", startedinworkingfolder, usetempfolder, currentUser, null, "");

                        //Now make sure the tables file as no errors in it. sometimes the network is just not good enough, which causes errors
                        SolriTiaDataset tmp = new SolriTiaDataset();
                        try
                        {
                            tmp.SafeReadXml(p);
                            break;
                        }
                        catch
                        {
                        }
                    }
                }


            }
            catch
            {
            }

            // Runs even when the dataset check or download threw, because the outer catch swallows
            // every failure above.
            updateDataFiles();
        }






        private static void updateDataFiles()
        {
            try
            {
                // The result is printed so the calling program can read it from standard output.
                Console.Write(UpdateManager.updateDataFiles().ToString());
            }
            catch (Exception ex)
            {
                Console.Write("Failed: " + ex.Message);
            }
        }

    }
}
