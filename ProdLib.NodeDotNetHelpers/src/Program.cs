/*
 * Runs as a one-shot console helper: it takes an action name and an optional JSON payload from the
 * command line, carries out that action on custom libraries or on data folder settings, and writes
 * one JSON ReturnMessage to standard output. Main cuts the JSON text out of the raw command line,
 * deserializes it into MyLibData, then dispatches on the action name. Create, update and remove
 * hand off to the MyLib helper, while GetMyLibs merges the local supplier datasets with the
 * centralized ones when those are enabled. Exceptions thrown during dispatch are reported as an
 * Error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProdLibHelpers = ElreRia.Helpers;
using MyLibHelpers = MyLibrary.MyLib;
using CommonHelpers = ProdLib_Common.CommonHelpers;
using ElreRia;
using ProdLib_Common;
using System.Runtime.Remoting.Messaging;

namespace SolriTia.NodeDotNetHelpers
{
    static class Program
    {
        /// <summary>
        /// Set only by getMyLibs, which replaces both on each call with the datasets read while the
        /// central storage override is disabled; no other method here reads them.
        /// </summary>
        private static InstalledSuppliersDataset installeddataset;
        private static SolriTiaDataset prodlibdataset;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Mono rebuilds Environment.CommandLine, quoting an argument that holds spaces and escaping its
            // quotes; there the arguments joined with spaces give the line as the caller wrote it.
            String commandline = Type.GetType("Mono.Runtime") != null ? String.Join(" ", Environment.GetCommandLineArgs()) : Environment.CommandLine;
            // The parsed arguments are used only to count them and to pick the action. The payload
            // is cut from the raw command line instead, which keeps any spaces inside it intact.
            String[] args = Environment.GetCommandLineArgs();

            // At a minimum, we need 2 args: exe and command
            if (args.Length < 2)
            {
                // Fewer than two arguments means no action was given, so a usage Error is printed
                // and nothing else runs.
                Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(new MyLibrary.ReturnMessage()
            {
                Status = MyLibrary.ReturnMessage.ResponseStatus.Error,
                Message = "Usage: ProdLib.NodeDotNetHelpers.exe Action [jsonData]"
            }));
                return;
            }

            String cmd = args[1].Trim(); // first arg is a command

            // First, let's extract everything after the first command (after " command ")
            String searchString = " " + cmd + " ";
            int cmdWithSpacesLen = searchString.Length;
            // This is the position just past the first " action " in the command line. For app.exe
            // CreateMyLib {...}, the search text " CreateMyLib " (13 chars) is found at index 7,
            // so the payload starts at 20. If the text is not found, IndexOf gives -1 and the
            // start becomes 12.
            int jsonDataStartIndex = commandline.IndexOf(searchString) + cmdWithSpacesLen;
            String jsonData = "";

            // With only the action given, jsonData stays empty. Otherwise everything after the
            // action is taken and trimmed of whitespace, then of leading and trailing double
            // quotes, so a payload the caller wrapped in quotes reaches the deserializer without
            // them.
            if (args.Length > 2)
            {
                // if we have all the necessary 3 arguments, we can extract the rest
                jsonData = commandline.Substring(jsonDataStartIndex).Trim().Trim(new char[] { '"' });
            }

            try
            {
                // Second, since we have set our data, let's just execute the commands - it's easier and more reliable this way!
                // Note: we are NOT using function Main's signature and arguments here, we're simply using it as a normal console app
                MyLibData mylibdata = ProdLib_Common.JsonHelpers.Deserialize<MyLibData>(jsonData);

                // Action names are matched exactly and case-sensitively after trimming. An unknown
                // name prints nothing at all.
                switch (cmd)
                {
                    case "CheckXmlFiles":
                        // Prints nothing when the reads succeed; output appears only if an
                        // exception reaches the catch.
                        CheckXmlFiles();
                        break;

                    case "CreateMyLib":
                        MyLibrary.ReturnMessage result = createMyLib(mylibdata.path, mylibdata.name);
                        Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(result));
                        break;

                    case "UpdateMyLib":
                        // Arguments go in as path, name, guid, and updateMyLib reorders them for
                        // UpdateLibrary.
                        Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(updateMyLib(mylibdata.path, mylibdata.name, mylibdata.guid)));
                        break;

                    case "RemoveMyLib":
                        Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(removeMyLib(mylibdata.guid)));
                        break;

                    case "GetMyLibs": // this is a GET request, so we don't need to specify any parameters
                        // getMyLibs returns the library list already serialized, so the Message
                        // holds a JSON string nested inside the outer JSON. Non-empty text is sent
                        // with Success, and empty text with Error.
                        String error = getMyLibs();
                        if (error != "")
                        {
                            Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(new MyLibrary.ReturnMessage()
                            {
                                Status = MyLibrary.ReturnMessage.ResponseStatus.Success,
                                Message = error
                            }));
                        }
                        else
                        {
                            Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(new MyLibrary.ReturnMessage()
                            {
                                Status = MyLibrary.ReturnMessage.ResponseStatus.Error,
                                Message = error
                            }));
                        }
                        break;

                    case "GetProdLibDirectoryInfo":
                        String prodlibdatapath = ProdLibHelpers.GetDataFolderPath(CommonHelpers.EDataFolder.ProductionLibrary);
                        String localprodlibdatapath = ProdLibHelpers.GetDataFolderPath(CommonHelpers.EDataFolder.ProductionLibrary);
                        Dictionary<String, String> data = new Dictionary<string, string>
                        {
                            ["prodlibdatapath"] = prodlibdatapath,
                            ["isusecentralizeddatastorage"] = (isUseCentralizedStorage() ? "true" : "false"),
                            ["localprodlibdatapath"] = localprodlibdatapath,
                        };
                        // The dictionary is serialized on its own and placed as a string in
                        // Message, so a caller must parse Message a second time to read the three
                        // keys. The centralized flag is sent as the text true or false.
                        String result_dictionary = ProdLib_Common.JsonHelpers.Serialize(data);
                        Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(new MyLibrary.ReturnMessage()
                        {
                            Status = MyLibrary.ReturnMessage.ResponseStatus.Success,
                            Message = result_dictionary
                        }));
                        break;
                    default:
                        // no command, do nothing...
                        break;
                }

            }
            catch (Exception ex)
            {
                // Only ex.Message is returned here, whereas the update, create and remove helpers
                // return the full exception text including the stack trace.
                Console.WriteLine(ProdLib_Common.JsonHelpers.Serialize(new MyLibrary.ReturnMessage()
                {
                    Status = MyLibrary.ReturnMessage.ResponseStatus.Error,
                    Message = ex.Message
                }));
            }
        }

        /// <summary>
        /// Shape of the JSON payload for every action and of each entry listed by GetMyLibs.
        /// Property names are lowercase to match the JSON keys, and isCentralized is only set when
        /// listing.
        /// </summary>
        private class MyLibData
        {
            public String guid { get; set; }
            public String name { get; set; }
            public String path { get; set; }
            public Boolean isCentralized { get; set; }
        }

        /// <summary>
        /// Loads the installed-suppliers dataset, its custom copy and the custom SolriTia dataset
        /// in turn, then discards them. Its effect is whatever reading these files does, and any
        /// exception surfaces in Main's catch. The custom paths are requested with the central
        /// storage override disabled.
        /// </summary>
        private static void CheckXmlFiles()
        {
            String filepath = ProdLibHelpers.GetInstalledSuppliersDatasetPath();
            String customfilepath = ProdLibHelpers.GetCustomInstalledSuppliersDatasetPath(disable_central_storage_override: true);
            String custom2filepath = ProdLibHelpers.GetCustomSolriTiaDatasetPath(disable_central_storage_override: true);

            InstalledSuppliersDataset isds = new InstalledSuppliersDataset();
            isds.SafeReadXml(filepath, ReadXmlExtension.Mode.RespectEnvironment);

            isds = new InstalledSuppliersDataset();
            isds.SafeReadXml(customfilepath, ReadXmlExtension.Mode.RespectEnvironment);

            SolriTiaDataset pds = new SolriTiaDataset();
            pds.SafeReadXml(custom2filepath, ReadXmlExtension.Mode.RespectEnvironment);
        }

        /// <summary>
        /// Returns true only when the client settings file exists, has at least one Singles row,
        /// and the first row has UseCentralizedDataPath set to true and a non-null
        /// CentralizedDataPath. A missing file or an empty table gives false.
        /// </summary>
        private static Boolean isUseCentralizedStorage()
        {
            String filename = ProdLibHelpers.GetClientSettingsDatasetPath();

            ProdLib_Common.ClientSettings.ClientSettings clientsettings = new ProdLib_Common.ClientSettings.ClientSettings();
            if (System.IO.File.Exists(filename))
            {
                clientsettings.SafeReadXml(filename, ReadXmlExtension.Mode.Enterprise);
                if (clientsettings.Singles.Count > 0)
                {
                    var single = (from c in clientsettings.Singles select c).First();
                    if (!single.IsUseCentralizedDataPathNull() && single.UseCentralizedDataPath)
                        if (!single.IsCentralizedDataPathNull())
                        {
                            return true;
                        }
                }
            }
            return false;
    }

        /// <summary>
        /// Builds the list in two passes. The first reads the custom datasets with the central
        /// storage override disabled. It adds each installed supplier whose SupplierGUID matches a
        /// supplier row, marked not centralized, and leaves unmatched rows out.
        /// </summary>
        private static String getMyLibs()
        {
            String customfilepath = ProdLibHelpers.GetCustomInstalledSuppliersDatasetPath(disable_central_storage_override: true);
            String custom2filepath = ProdLibHelpers.GetCustomSolriTiaDatasetPath(disable_central_storage_override: true);

            installeddataset = new InstalledSuppliersDataset();
            prodlibdataset = new SolriTiaDataset();

            installeddataset.SafeReadXml(customfilepath, ReadXmlExtension.Mode.RespectEnvironment);
            prodlibdataset.SafeReadXml(custom2filepath, ReadXmlExtension.Mode.RespectEnvironment);

            List<MyLibData> list = new List<MyLibData>();
            foreach (var row in installeddataset.InstalledSuppliers)
            {
                SolriTiaDataset.SuppliersRow supplier = row.IsSupplierGUIDNull() ? null : prodlibdataset.Suppliers.FindByGUID(row.SupplierGUID);
                if (supplier != null)
                {
                    MyLibData data = new MyLibData()
                    {
                        guid = row.GUID,
                        name = supplier.Name,
                        path = row.CustomLibraryPath,
                        isCentralized = false
                    };
                    list.Add(data);
                }
                else
                {
                    MyLibHelpers lib = new MyLibHelpers();
                }
            }

            // start of: Centralized User Database FIlter
            //      Get Centralized User Database Path and Filter element
            String clientsettingsfilepath = ElreRia.Helpers.GetClientSettingsDatasetPath();
            ProdLib_Common.ClientSettings.ClientSettings clientsettings = new ProdLib_Common.ClientSettings.ClientSettings();

            // The second pass runs only when the client settings file exists and its first Singles
            // row has UseCentralizedDataPath true. Unlike isUseCentralizedStorage, it does not
            // require a CentralizedDataPath.
            if (System.IO.File.Exists(clientsettingsfilepath))
            {
                clientsettings.SafeReadXml(clientsettingsfilepath, ReadXmlExtension.Mode.Enterprise);
                if (clientsettings.Singles.Count > 0 
                    && clientsettings.Singles[0].UseCentralizedDataPath)
                {
                    // Same path lookups as the first pass but with the override allowed, and every
                    // entry from this pass is marked centralized.
                    String customfilepath2 = ProdLibHelpers.GetCustomInstalledSuppliersDatasetPath(disable_central_storage_override:false);
                    String custom2filepath2 = ProdLibHelpers.GetCustomSolriTiaDatasetPath(disable_central_storage_override: false);
                    InstalledSuppliersDataset installeddataset2 = new InstalledSuppliersDataset();
                    SolriTiaDataset prodlibdataset2 = new SolriTiaDataset();
                    installeddataset2.SafeReadXml(customfilepath2, ReadXmlExtension.Mode.RespectEnvironment);
                    prodlibdataset2.SafeReadXml(custom2filepath2, ReadXmlExtension.Mode.RespectEnvironment);

                    //      Go through libraries in installeddataset
                    foreach (var row in installeddataset2.InstalledSuppliers)
                    {
                        SolriTiaDataset.SuppliersRow supplier = row.IsSupplierGUIDNull() ? null : prodlibdataset2.Suppliers.FindByGUID(row.SupplierGUID);
                        if (supplier != null)
                        {
                            MyLibData data = new MyLibData()
                            {
                                guid = row.GUID,
                                name = supplier.Name,
                                path = row.CustomLibraryPath,
                                isCentralized = true,
                            };
                            list.Add(data);
                        }
                        else
                        {
                            // A row with no matching supplier is passed to UpdateLibrary with its
                            // SupplierGUID as both name and guid. If that call does not throw, the
                            // row is listed with the SupplierGUID as its name. The returned
                            // ReturnMessage is not inspected, and a row whose call throws is
                            // silently omitted.
                            MyLibHelpers lib = new MyLibHelpers();
                            try
                            {
                                lib.UpdateLibrary(row.SupplierGUID, row.CustomLibraryPath, row.SupplierGUID);
                                MyLibData data = new MyLibData()
                                {
                                    guid = row.GUID,
                                    name = row.SupplierGUID, // this is then, in technical terms, a custom supplier NAME
                                    path = row.CustomLibraryPath,
                                    isCentralized = true,
                                };
                                list.Add(data);
                            } catch(Exception) // fallback, ignore
                            {

                            }
                        }
                    }
                }
            }

            // Serialized here rather than returned as a list, so Main can embed it as the Message
            // string.
            return ProdLib_Common.JsonHelpers.Serialize(list);
        }

        private static MyLibrary.ReturnMessage updateMyLib(String path, String name, String guid)
        {
            MyLibHelpers lib = new MyLibHelpers();
            try
            {
                // UpdateLibrary takes name before path, the reverse of this method's parameters.
                return lib.UpdateLibrary(name, path, guid);
            }
            catch (Exception e)
            {
                // Any exception becomes an Error message carrying e.ToString(), which includes the
                // exception type and stack trace. createMyLib and removeMyLib do the same.
                return new MyLibrary.ReturnMessage()
                {
                    Status = MyLibrary.ReturnMessage.ResponseStatus.Error,
                    Message = (e.ToString())
                };
            }
        }

        private static MyLibrary.ReturnMessage createMyLib(String path, String name)
        {
            MyLibHelpers lib = new MyLibHelpers();
            try
            {
                // The trailing arguments are fixed as false, an empty string and false, whatever
                // the payload holds; its isCentralized value is not passed on.
                return lib.AddMyLib(path, name, false, "", false);
            }
            catch (Exception e)
            {
                return new MyLibrary.ReturnMessage()
                {
                    Status = MyLibrary.ReturnMessage.ResponseStatus.Error,
                    Message = (e.ToString())
                };
            }
        }

        private static MyLibrary.ReturnMessage removeMyLib(String mylibguid)
        {
            MyLibHelpers lib = new MyLibHelpers();
            try
            {
                // Only the guid from the payload is used here; path and name are ignored.
                return lib.RemoveMyLib(mylibguid);
            }
            catch (Exception e)
            {
                return new MyLibrary.ReturnMessage()
                {
                    Status = MyLibrary.ReturnMessage.ResponseStatus.Error,
                    Message = (e.ToString())
                };
            }
        }
    }
}
