/*
 * Resolves where the program's data lives on disk and reads supplier datasets. Paths start from
 * the data folder given by CommonHelpers. Per supplier, they fall back to custom library folders
 * listed in an installed-suppliers XML and to a shared template folder. Dataset queries take an
 * item's own sub-items, attachments, images or property values, then walk up the
 * ParentCategoryGUID chain, merging inherited rows and applying override rows. Server calls
 * resolve endpoints through GetWebAddress and transfer with FileDownloader. Several lookups write
 * normalized values back into the rows they read, and two static dictionaries cache per-supplier
 * flags for the process lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using ProdLib_Common;
using System.Reflection;
using System.Drawing;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using System.Collections;
using ProdLib_Common.ClientSettings;

namespace ElreRia
{
    public class Helpers
    {
        /// <summary>
        /// Selects which path GetMaterialsPath returns. Every member maps to a folder or file under
        /// the materials folder, and MaterialsFolder returns that folder itself.
        /// </summary>
        public enum MaterialsPaths { MaterialsDataset, MaterialsFolder, HatchPatternsFolder, SolriTiaPATFile, AppearanceFolder, BrandsFolder, CategoriesFolder, Config}
        /// <summary>
        /// Pages GetSolriTiaPageURL can resolve. Only the troubleshooting and privacy entries have
        /// columns read from the dataset; OnlineHelp reaches the default branch and yields the
        /// fallback address.
        /// </summary>
        public enum PageURLs { URLTroubleshooting, URLPrivacyPolicy, OnlineHelp};
        public enum IsParameterIEnableNullValuesEnum { ReadFromPropertyValue }
        /// <summary>
        /// Value 2 is the same number GetPropertyValuesWithInfo compares UIEditingMode against when
        /// it forces a property hidden.
        /// </summary>
        public enum PropertyUIEditingModeEnum { HiddenOrReadOnly = 2 }
        /// <summary>
        /// When true, GetSupplierFolderPath, GetSupplierDatasetPath, GetSupplierFilesPath and
        /// GetSupplierPageDefFile insert a workingfolder level below the supplier folder. It is
        /// process-wide static state, so setting it changes every later path lookup, not only the
        /// caller's.
        /// </summary>
        public static bool UseWorkingFolder = false;
        /// <summary>
        /// Switches GetAddressFile to the alternate test file name. GetWebAddress calls
        /// GetAddressFile only when Addresses.xml is missing, so an existing local file is used
        /// whatever this flag says.
        /// </summary>
        public static bool IsInTestMode = false;
        /// <summary>
        /// Read by GetCentrallizedCustomSupplierDatasetPath and MyLibSupplierDataGuidFromPath.
        /// GetSupplierDatasetPath and GetCustomSupplierDatasetPath write the same folder name as a
        /// literal, so changing this field alone does not move those lookups.
        /// </summary>
        public static string MyLibFTemplateFolderName = "SolriTia.MyLib.Files";
        /// <summary>
        /// Set through ForceMaterialsFilesLocation. When it is non-empty, GetMaterialsPath uses it
        /// as the materials folder and ignores its productionFolder argument; null or empty
        /// restores the data-folder default.
        /// </summary>
        private static string _forcedMaterialsFilesLocation = null;

        /// <summary>
        /// Fallback returned by GetSolriTiaPageURL in several cases: no dataset file exists, the
        /// dataset has no Singles row, the requested column is null, or the page has no column at
        /// all.
        /// </summary>
        private static string _defaultURL = "http://www.solritia.example";

        /// <summary>
        /// Lazily created cache for IsBuildUpEnabledSupplier, keyed by supplier GUID. It stores
        /// false results as well, so a configuration file added later is not seen until the process
        /// restarts.
        /// </summary>
        private static Dictionary<string, bool> _buildUpEnabledSuppliers = null;
        /// <summary>
        /// Lazily created cache for SupplierRequiresSigning. An entry is written for each non-empty
        /// GUID looked up, including false when the main dataset file or the supplier row is
        /// missing.
        /// </summary>
        private static Dictionary<string, bool> _supplierGuid2RequiresSigning = null;

        /// <summary>
        /// Endpoint keys for GetWebAddress, which looks up the child element of the addresses root
        /// named by member.ToString(). Renaming a member therefore changes the XML element it
        /// reads, and a member without a matching element yields an empty address.
        /// </summary>
        public enum WebMethods
        {
            ActivateUser,
            CheckForNewSoftwareVersion,
            GetDatabase,
            GetDatabaseVersions,
            GetFile,
            GetSupplierDatabase,
            GetSupplierEULARtf,
            RegisterUser,
            RequestAuthenticationCode,
            DownloadsAddress,
            RegisterDatabase,
            LoggerAPI,
            LoggerAPI2,
            GetDataUpdates,
            GetDatasetHash,
            GetLatestSoftwareVersions,
            GetLatestProdLibDatasetHash,
            DownloadWebPage,
            SoftwareUpdatesWebPath,
            StandaloneFileUpdaterWebPath,
            SolriTia,
            LOG_V2
        }

        /// <summary>
        /// Thrown by DownloadSupplierDatabaseCheckFilesNotLocked when a file referenced by the
        /// downloaded dataset cannot be opened for writing. Cause tells callers what kind of file
        /// was locked.
        /// </summary>
        public class DownloadSupplierDatabaseException : Exception
        {
            public enum ECause
            {
                LockedFile,
                LockedDllFile,
                Other,
                /// <summary>
                /// RestartSoftware is an alias with the same value as LockedDllFile. Comparing
                /// Cause against either name matches the same exceptions, and a switch cannot list
                /// both.
                /// </summary>
                RestartSoftware = LockedDllFile
            }

            public ECause Cause;

            public DownloadSupplierDatabaseException(string message, ECause cause = ECause.Other) : base(message)
            {
                Cause = cause;
            }
        }

        /// <summary>
        /// Win32 call used by FocusProcessWindow to bring another process's main window forward.
        /// SetLastError lets a failure code be read afterwards through Marshal.GetLastWin32Error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SwitchToThisWindow", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// Folder of the executing assembly, taken from its CodeBase URI converted to a local path.
        /// GetSupplierSmallLogoImage uses it as the location of the bundled fallback logo.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }
        }

        /// <summary>
        /// Format "N" yields 32 hexadecimal digits without hyphens or braces.
        /// </summary>
        public static string CreateGUID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Derives the assembly folder by unescaping the CodeBase URI path (so %20 becomes a space)
        /// and replacing forward slashes with the platform separator. GetClientSettingsDatasetPath
        /// builds on this result.
        /// </summary>
        public static string GetExecutingAssemblyFolder()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path).Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Starts a file, folder or URL through the shell so that its registered handler opens it.
        /// Returns an empty string on success and the exception message on failure, so callers test
        /// for "" rather than catching.
        /// </summary>
        public static string ShellExecute(string pathorurl)
        {
            Process process = new Process();
            try
            {
                process.StartInfo = new ProcessStartInfo(pathorurl);
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        #region Sub items, attachments, images and properties

        /// <summary>
        /// Collects the item's own sub-items first, then those of its parent category and that
        /// category's ancestors. GetInheritedSubItems skips any GUID already in the list, so each
        /// sub-item is listed once and the item's own row wins. A GUID that is not an item
        /// contributes only the rows parented directly to it.
        /// </summary>
        public static List<SupplierDataset.SubItemsRow> GetAllSubItems(SupplierDataset supplierdataset, string itemGUID, bool sortByIndex = true)
        {
            List<SupplierDataset.SubItemsRow> subitems = GetSubItems(supplierdataset, itemGUID);
            IEnumerable<SupplierDataset.ItemsRow> itemrows = supplierdataset.Items.Where(itemsrow => itemsrow.GUID == itemGUID);
            if (itemrows.Count() > 0)
            {
                SupplierDataset.ItemsRow itemrow = itemrows.First();
                if (!itemrow.IsParentCategoryGUIDNull())
                {
                    string categoryguid = itemrow.ParentCategoryGUID;
                    IEnumerable<SupplierDataset.CategoriesRow> catrows = supplierdataset.Categories.Where(catrow => catrow.GUID == categoryguid);
                    if (catrows.Count() > 0)
                    {
                        GetInheritedSubItems(supplierdataset, catrows.First(), subitems);
                    }
                }
            }
            if (sortByIndex)
            {
                // Sorting happens after merging, so own and inherited sub-items share one order.
                // Pass sortByIndex false to keep the own-then-inherited order instead.
                subitems.Sort(new SubItemIndexComparer());
            }
            return subitems;
        }

        /// <summary>
        /// Returns only rows whose ParentGUID equals itemGUID, in table order, with no inheritance.
        /// An unknown GUID gives an empty list rather than null.
        /// </summary>
        public static List<SupplierDataset.SubItemsRow> GetSubItems(SupplierDataset supplierdataset, string itemGUID)
        {
            List<SupplierDataset.SubItemsRow> subitems = new List<SupplierDataset.SubItemsRow>();
            IEnumerable<SupplierDataset.SubItemsRow> rows = supplierdataset.SubItems.Where(row => row.ParentGUID == itemGUID);
            if (rows.Count() > 0)
            {
                subitems.AddRange(rows);
            }
            return subitems;
        }

        /// <summary>
        /// GetSupplierFilesPath can fall back to the shared template folder when the supplier's
        /// Files folder is missing. In that case this reports whether a page definition exists in
        /// the template folder.
        /// </summary>
        public static bool HasPageDef(string supplierGUID)
        {
            return File.Exists(Path.Combine(GetSupplierFilesPath(supplierGUID), "pagedef.json"));
        }

        /// <summary>
        /// Reads the dataset as plain text and cuts out the first DatabaseDate element instead of
        /// loading the XML dataset. If the opening tag is missing, IndexOf returns -1 and the
        /// second IndexOf throws. The empty catch turns that into DateTime.MinValue, the same
        /// result as an unparseable date or an unreadable file.
        /// </summary>
        public static DateTime GetDatabaseDateFast(string supplierdatasetpath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(File.OpenRead(supplierdatasetpath)))
                {
                    string content = reader.ReadToEnd();
                    int start = content.IndexOf("<DatabaseDate>");
                    int end = content.IndexOf("</DatabaseDate>", start);
                    DateTime date;
                    // Substring starts at the opening tag, so Replace strips the tag before
                    // parsing. The invariant culture keeps the parse independent of the user's
                    // regional settings.
                    if (DateTime.TryParse(content.Substring(start, end - start).Replace("<DatabaseDate>", ""), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                    {
                        return date;
                    }
                }
            }
            catch
            {
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Extracts the first SupplierHyperlink element by text search, like GetDatabaseDateFast,
        /// and returns "" on a missing tag or a read error.
        /// </summary>
        public static string GetSupplierUrlFast(string supplierdatasetpath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(File.OpenRead(supplierdatasetpath)))
                {
                    string content = reader.ReadToEnd();
                    int start = content.IndexOf("<SupplierHyperlink>");
                    int end = content.IndexOf("</SupplierHyperlink>", start);
                    string hyperlink = content.Substring(start, end - start).Replace("<SupplierHyperlink>", "");
                    // The hyperlink text may hold parts separated by '|'. With no separator the
                    // whole text is returned; otherwise the second part is. For example,
                    // "Home|target" gives "target", and any third part is ignored.
                    string[] parts = hyperlink.Split('|');
                    if (parts.Length == 1)
                    {
                        return hyperlink;
                    }
                    return parts[1];
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Resolves index, quantity, material and unit name for each sub-item, applying overrides
        /// set on parentguid. Null index, quantity and name are written back as "" on the rows. A
        /// sub-item whose ItemGUID is not in Items gets an empty name and unit name.
        /// </summary>
        public static Dictionary<string, SubItemValues> GetSubItemsFinalValues(SupplierDataset supplierdataset, SolriTiaDataset solritiadataset, List<SupplierDataset.SubItemsRow> subitemrows, string parentguid)
        {
            // Keyed by sub-item row GUID, so Dictionary.Add throws ArgumentException if
            // subitemrows holds the same row or GUID twice.
            Dictionary<string, SubItemValues> values = new Dictionary<string, SubItemValues>();
            string parentcategoryoritemguid = parentguid;
            foreach (SupplierDataset.SubItemsRow row in subitemrows)
            {
                if (row.IsIndexNull())
                {
                    row.Index = "";
                }
                if (row.IsQuantityNull())
                {
                    row.Quantity = "";
                }
                string index = row.Index;
                string quantity = row.Quantity;
                string materialguid = "";
                // The material starts from the referenced item and is replaced only by a non-empty
                // override. An override row with empty fields therefore leaves the item's values
                // in place.
                SupplierDataset.ItemsRow itemrow = supplierdataset.Items.FindByGUID(row.ItemGUID);
                if (itemrow != null && !itemrow.IsMaterialGUIDNull())
                {
                    materialguid = itemrow.MaterialGUID;
                }
                // Overrides are matched on both the sub-item GUID and the parent passed in, so one
                // sub-item can carry different values under different items or categories. Only
                // the first matching row is used. Example: Quantity "2" with an override of "5"
                // yields "5", while an override of "" keeps "2".
                IEnumerable<SupplierDataset.OverriddenSubItemsRow> overriderows = supplierdataset.OverriddenSubItems.Where(overriderow => overriderow.SubItemGUID == row.GUID && overriderow.ParentCategoryOrItemGUID == parentcategoryoritemguid);
                if (overriderows.Count() > 0)
                {
                    SupplierDataset.OverriddenSubItemsRow overriderow = overriderows.First();
                    if (!overriderow.IsOverriddenIndexNull() && overriderow.OverriddenIndex != "")
                    {
                        index = overriderow.OverriddenIndex;
                    }
                    if (!overriderow.IsOverriddenQuantityNull() && overriderow.OverriddenQuantity != "")
                    {
                        quantity = overriderow.OverriddenQuantity;
                    }
                    if (!overriderow.IsOverriddenMaterialGUIDNull() && overriderow.OverriddenMaterialGUID != "")
                    {
                        materialguid = overriderow.OverriddenMaterialGUID;
                    }
                }
                if (itemrow != null && itemrow.IsNameNull())
                {
                    itemrow.Name = "";
                }
                string unitname = "";
                // Unit names come from the main dataset's Units table, not the supplier dataset.
                // An unknown UnitGUID leaves the unit name empty.
                if (itemrow != null && !itemrow.IsUnitGUIDNull() && itemrow.UnitGUID != "")
                {
                    SolriTiaDataset.UnitsRow unitrow = solritiadataset.Units.FindByGUID(itemrow.UnitGUID);
                    if (unitrow != null)
                    {
                        unitname = unitrow.Name;
                    }
                }
                values.Add(row.GUID, new SubItemValues(itemrow != null ? itemrow.Name : "", index, quantity, materialguid, unitname));
            }
            return values;
        }

        /// <summary>
        /// When mainSupplierGuid is given, itemGUID is passed by reference to
        /// SystemExtension.MapExternalGuid, which can replace it before lookup. The result then
        /// combines the item's own attachments with the attachments parented to each category on
        /// its chain.
        /// </summary>
        public static List<SupplierDataset.AttachmentsRow> GetAllAttachments(SupplierDataset supplierdataset, string itemGUID, string mainSupplierGuid)
        {
            if (mainSupplierGuid != null)
            {
                SystemExtension.MapExternalGuid(mainSupplierGuid, supplierdataset, ref itemGUID);
            }
            // C# does not allow a ref parameter inside a lambda, so the possibly remapped GUID is
            // copied into a local that the Where predicates can capture.
            string guid = itemGUID;
            List<SupplierDataset.AttachmentsRow> attachments = GetAttachments(supplierdataset, guid);
            IEnumerable<SupplierDataset.ItemsRow> itemrows = supplierdataset.Items.Where(itemsrow => itemsrow.GUID == guid);
            if (itemrows.Count() > 0)
            {
                SupplierDataset.ItemsRow itemrow = itemrows.First();
                if (!itemrow.IsParentCategoryGUIDNull())
                {
                    string categoryguid = itemrow.ParentCategoryGUID;
                    IEnumerable<SupplierDataset.CategoriesRow> catrows = supplierdataset.Categories.Where(catrow => catrow.GUID == categoryguid);
                    if (catrows.Count() > 0)
                    {
                        // Inherited attachments are appended without any de-duplication. Every
                        // attachment parented to a category on the chain is included, after the
                        // item's own.
                        GetInheritedAttachments(supplierdataset, catrows.First(), attachments);
                    }
                }
            }
            return attachments;
        }

        /// <summary>
        /// Same merge as the overload above but without GUID remapping; itemGUID is used exactly as
        /// given.
        /// </summary>
        public static List<SupplierDataset.AttachmentsRow> GetAllAttachments(SupplierDataset supplierdataset, string itemGUID)
        {
            List<SupplierDataset.AttachmentsRow> attachments = GetAttachments(supplierdataset, itemGUID);
            IEnumerable<SupplierDataset.ItemsRow> itemrows = supplierdataset.Items.Where(itemsrow => itemsrow.GUID == itemGUID);
            if (itemrows.Count() > 0)
            {
                SupplierDataset.ItemsRow itemrow = itemrows.First();
                if (!itemrow.IsParentCategoryGUIDNull())
                {
                    string categoryguid = itemrow.ParentCategoryGUID;
                    IEnumerable<SupplierDataset.CategoriesRow> catrows = supplierdataset.Categories.Where(catrow => catrow.GUID == categoryguid);
                    if (catrows.Count() > 0)
                    {
                        GetInheritedAttachments(supplierdataset, catrows.First(), attachments);
                    }
                }
            }
            return attachments;
        }

        /// <summary>
        /// Direct attachments only, matched on ParentGUID. An unknown GUID gives an empty list.
        /// </summary>
        public static List<SupplierDataset.AttachmentsRow> GetAttachments(SupplierDataset supplierdataset, string itemGUID)
        {
            List<SupplierDataset.AttachmentsRow> attachments = new List<SupplierDataset.AttachmentsRow>();
            IEnumerable<SupplierDataset.AttachmentsRow> rows = supplierdataset.Attachments.Where(row => row.ParentGUID == itemGUID);
            if (rows.Count() > 0)
            {
                attachments.AddRange(rows);
            }
            return attachments;
        }

        /// <summary>
        /// Appends the attachments of startcategoriesrow, then recurses to its parent category, so
        /// results run from the nearest category outward. The walk ends when the parent GUID does
        /// not resolve to a category row.
        /// </summary>
        public static void GetInheritedAttachments(SupplierDataset supplierdataset, SupplierDataset.CategoriesRow startcategoriesrow, List<SupplierDataset.AttachmentsRow> resultlist)
        {
            if (resultlist == null)
            {
                resultlist = new List<SupplierDataset.AttachmentsRow>();
            }
            foreach (SupplierDataset.AttachmentsRow attachment in supplierdataset.Attachments.Where(row => row.ParentGUID == startcategoriesrow.GUID))
            {
                resultlist.Add(attachment);
            }
            if (startcategoriesrow != null)
            {
                if (!startcategoriesrow.IsParentCategoryGUIDNull() || !string.IsNullOrEmpty(startcategoriesrow.ParentCategoryGUID))
                {
                    SupplierDataset.CategoriesRow parentrow = supplierdataset.Categories.FindByGUID(startcategoriesrow.ParentCategoryGUID);
                    if (parentrow != null)
                    {
                        GetInheritedAttachments(supplierdataset, parentrow, resultlist);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the same category chain as GetInheritedAttachments but keeps at most one image per
        /// language. An inherited image is added only if resultlist holds no image with the same
        /// Language; since callers put the item's own images first, nearer levels win. Example: the
        /// item has an "en" image and its category has "en" and "fi", so only the "fi" image is
        /// added.
        /// </summary>
        public static void GetInheritedProductImages(SupplierDataset supplierdataset, SupplierDataset.CategoriesRow startcategoriesrow, List<SupplierDataset.ProductImagesRow> resultlist)
        {
            if (resultlist == null)
            {
                resultlist = new List<SupplierDataset.ProductImagesRow>();
            }
            foreach (SupplierDataset.ProductImagesRow image in supplierdataset.ProductImages.Where(row => row.ParentGUID == startcategoriesrow.GUID))
            {
                // Null languages are written back as "" on the dataset rows so they can be
                // compared with ==. An image with no language therefore matches other
                // language-less images.
                if (image.IsLanguageNull())
                {
                    image.Language = "";
                }
                bool found = false;
                foreach (SupplierDataset.ProductImagesRow existing in resultlist)
                {
                    if (existing.IsLanguageNull())
                    {
                        existing.Language = "";
                    }
                    if (image.Language == existing.Language)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    resultlist.Add(image);
                }
            }
            if (startcategoriesrow != null)
            {
                if (!startcategoriesrow.IsParentCategoryGUIDNull() || !string.IsNullOrEmpty(startcategoriesrow.ParentCategoryGUID))
                {
                    SupplierDataset.CategoriesRow parentrow = supplierdataset.Categories.FindByGUID(startcategoriesrow.ParentCategoryGUID);
                    if (parentrow != null)
                    {
                        GetInheritedProductImages(supplierdataset, parentrow, resultlist);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the remapping overload with a null main supplier, so no GUID mapping happens.
        /// Attachments without a FileGUID, or whose file row is missing or unnamed, are skipped.
        /// The HashSet folds names that differ only by case into one entry.
        /// </summary>
        public static HashSet<string> GetAllFileNamesOfAttachmentsLowercase(SupplierDataset supplierdataset, string itemGuid)
        {
            HashSet<string> filenames = new HashSet<string>();
            foreach (SupplierDataset.AttachmentsRow attachment in GetAllAttachments(supplierdataset, itemGuid, null))
            {
                if (!attachment.IsFileGUIDNull() && !string.IsNullOrEmpty(attachment.FileGUID))
                {
                    SupplierDataset.FilesRow filerow = supplierdataset.Files.FindByGUID(attachment.FileGUID);
                    if (filerow != null && !filerow.IsFilenameNull() && !string.IsNullOrEmpty(filerow.Filename))
                    {
                        filenames.Add(filerow.Filename.ToLower());
                    }
                }
            }
            return filenames;
        }

        /// <summary>
        /// Pairs each property value of the item, own and inherited, with its final value.
        /// FinalValue starts as the row's own Value. It is replaced by the first override row whose
        /// ParentGUID is this item and whose PropertyGUID and Languages equal the value row's.
        /// </summary>
        public static List<PropertyValueWithFinalValue> GetAllItemPropertiesWithOverriddenValues(SupplierDataset supplierdataset, string itemGUID, string language)
        {
            List<PropertyValueWithFinalValue> values = new List<PropertyValueWithFinalValue>();
            foreach (SupplierDataset.PropertyValuesRow valuerow in GetAllItemProperties(supplierdataset, itemGUID, language))
            {
                PropertyValueWithFinalValue value = new PropertyValueWithFinalValue();
                value.PropertyValueRow = valuerow;
                if (!valuerow.IsValueNull())
                {
                    value.FinalValue = valuerow.Value;
                }
                List<SupplierDataset.OverriddenPropertyValuesRow> overriderows = new List<SupplierDataset.OverriddenPropertyValuesRow>();
                foreach (SupplierDataset.OverriddenPropertyValuesRow overriderow in supplierdataset.OverriddenPropertyValues)
                {
                    // Overrides are matched only against itemGUID, not against the categories a
                    // value was inherited from. Category-level overrides therefore do not change
                    // FinalValue here.
                    if (overriderow.ParentGUID == itemGUID && overriderow.PropertyGUID == valuerow.PropertyGUID && overriderow.Languages == valuerow.Languages)
                    {
                        overriderows.Add(overriderow);
                    }
                }
                if (overriderows.Count > 0)
                {
                    value.FinalValue = overriderows.First().Value;
                }
                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Starts from the item's own language-filtered values, then adds inherited values from the
        /// category chain. Overrides on the item flagged NotInheriting seed the set of property
        /// GUIDs that must not be inherited. If itemGUID is not an item, it is looked up as a
        /// category and the walk starts at that category.
        /// </summary>
        public static List<SupplierDataset.PropertyValuesRow> GetAllItemProperties(SupplierDataset supplierdataset, string itemGUID, string language)
        {
            List<SupplierDataset.PropertyValuesRow> properties = GetItemProperties(supplierdataset, itemGUID, language);
            HashSet<string> notInheritedProperties = new HashSet<string>();
            foreach (SupplierDataset.OverriddenPropertyValuesRow overriderow in supplierdataset.OverriddenPropertyValues.Where(row => row.ParentGUID == itemGUID && !row.IsNotInheritingNull() && row.NotInheriting))
            {
                notInheritedProperties.Add(overriderow.PropertyGUID);
            }
            SupplierDataset.ItemsRow itemrow = supplierdataset.Items.FindByGUID(itemGUID);
            if (itemrow != null)
            {
                if (!itemrow.IsParentCategoryGUIDNull())
                {
                    SupplierDataset.CategoriesRow catrow = supplierdataset.Categories.FindByGUID(itemrow.ParentCategoryGUID);
                    // If the item's direct parent category has DisablePropertyInheriting set,
                    // nothing is inherited, not even that category's values. Further up the chain,
                    // GetInheritedPropertyValues still adds a flagged category's values but stops
                    // the walk there.
                    if (catrow != null && (catrow.IsDisablePropertyInheritingNull() || !catrow.DisablePropertyInheriting))
                    {
                        GetInheritedPropertyValues(supplierdataset, catrow, notInheritedProperties, properties);
                    }
                }
            }
            else
            {
                SupplierDataset.CategoriesRow catrow = supplierdataset.Categories.FindByGUID(itemGUID);
                if (catrow != null)
                {
                    if (catrow.IsDisablePropertyInheritingNull() || !catrow.DisablePropertyInheriting)
                    {
                        GetInheritedPropertyValues(supplierdataset, catrow, notInheritedProperties, properties);
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// Direct product images only. Rows are returned in table order, and languages are not
        /// normalized here.
        /// </summary>
        public static List<SupplierDataset.ProductImagesRow> GetProductImages(SupplierDataset supplierdataset, string itemGUID)
        {
            List<SupplierDataset.ProductImagesRow> images = new List<SupplierDataset.ProductImagesRow>();
            IEnumerable<SupplierDataset.ProductImagesRow> rows = supplierdataset.ProductImages.Where(row => row.ParentGUID == itemGUID);
            if (rows.Count() > 0)
            {
                images.AddRange(rows);
            }
            return images;
        }

        /// <summary>
        /// Own images of the item, or of the category when itemGUID names a category, come first.
        /// GetInheritedProductImages then adds, from each level of the chain, one image per
        /// language not yet present.
        /// </summary>
        public static List<SupplierDataset.ProductImagesRow> GetAllProductImages(SupplierDataset supplierdataset, string itemGUID)
        {
            List<SupplierDataset.ProductImagesRow> images = GetProductImages(supplierdataset, itemGUID);
            IEnumerable<SupplierDataset.ItemsRow> itemrows = supplierdataset.Items.Where(itemsrow => itemsrow.GUID == itemGUID);
            if (itemrows.Count() > 0)
            {
                SupplierDataset.ItemsRow itemrow = itemrows.First();
                if (!itemrow.IsParentCategoryGUIDNull())
                {
                    string categoryguid = itemrow.ParentCategoryGUID;
                    IEnumerable<SupplierDataset.CategoriesRow> catrows = supplierdataset.Categories.Where(catrow => catrow.GUID == categoryguid);
                    if (catrows.Count() > 0)
                    {
                        GetInheritedProductImages(supplierdataset, catrows.First(), images);
                    }
                }
            }
            else
            {
                // When no item has this GUID, it is treated as a category. The inherited walk
                // starts at that same category, and the language check skips its own images, which
                // are already listed.
                IEnumerable<SupplierDataset.CategoriesRow> catrows = supplierdataset.Categories.Where(categoriesrow => categoriesrow.GUID == itemGUID);
                if (catrows.Count() > 0)
                {
                    GetInheritedProductImages(supplierdataset, catrows.First(), images);
                }
            }
            return images;
        }

        /// <summary>
        /// A value is kept when its Languages field is null, empty, or contains language as a
        /// substring. Example: Languages "en,fi" passes for "fi". An empty language argument passes
        /// every row, because every string contains "".
        /// </summary>
        public static List<SupplierDataset.PropertyValuesRow> GetItemProperties(SupplierDataset supplierdataset, string itemGUID, string language)
        {
            List<SupplierDataset.PropertyValuesRow> properties = new List<SupplierDataset.PropertyValuesRow>();
            IEnumerable<SupplierDataset.PropertyValuesRow> rows = supplierdataset.PropertyValues.Where(row => row.ParentGUID == itemGUID && (row.IsLanguagesNull() || row.Languages == "" || row.Languages.Contains(language)));
            if (rows.Count() > 0)
            {
                properties.AddRange(rows);
            }
            return properties;
        }

        /// <summary>
        /// Appends sub-items parented to startcategoriesrow whose GUID is not already in
        /// resultlist, then recurses to the parent category. A null start or an unresolvable parent
        /// ends the walk.
        /// </summary>
        public static void GetInheritedSubItems(SupplierDataset supplierdataset, SupplierDataset.CategoriesRow startcategoriesrow, List<SupplierDataset.SubItemsRow> resultlist)
        {
            if (resultlist == null)
            {
                resultlist = new List<SupplierDataset.SubItemsRow>();
            }
            if (startcategoriesrow == null)
            {
                return;
            }
            foreach (SupplierDataset.SubItemsRow subitem in supplierdataset.SubItems.Where(row => row.ParentGUID == startcategoriesrow.GUID))
            {
                bool found = false;
                foreach (SupplierDataset.SubItemsRow existing in resultlist)
                {
                    if (subitem.GUID == existing.GUID)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    resultlist.Add(subitem);
                }
            }
            if (!startcategoriesrow.IsParentCategoryGUIDNull() || !string.IsNullOrEmpty(startcategoriesrow.ParentCategoryGUID))
            {
                SupplierDataset.CategoriesRow parentrow = supplierdataset.Categories.FindByGUID(startcategoriesrow.ParentCategoryGUID);
                if (parentrow != null)
                {
                    GetInheritedSubItems(supplierdataset, parentrow, resultlist);
                }
            }
        }

        /// <summary>
        /// Recursive step of property inheritance. At each category it first adds that level's
        /// NotInheriting overrides to notInheritedProperties, so a block declared on a category
        /// also hides the property from every ancestor above it. Values flagged NotInheritable, or
        /// whose property is blocked, are skipped. The rest are added unless resultlist already
        /// holds the same PropertyGUID with the same Languages string.
        /// </summary>
        public static void GetInheritedPropertyValues(SupplierDataset supplierdataset, SupplierDataset.CategoriesRow startcategoriesrow, HashSet<string> notInheritedProperties, List<SupplierDataset.PropertyValuesRow> resultlist)
        {
            if (resultlist == null)
            {
                resultlist = new List<SupplierDataset.PropertyValuesRow>();
            }
            if (startcategoriesrow == null)
            {
                return;
            }
            if (notInheritedProperties != null)
            {
                foreach (SupplierDataset.OverriddenPropertyValuesRow overriderow in supplierdataset.OverriddenPropertyValues.Where(row => row.ParentGUID == startcategoriesrow.GUID && !row.IsNotInheritingNull() && row.NotInheriting))
                {
                    notInheritedProperties.Add(overriderow.PropertyGUID);
                }
            }
            foreach (SupplierDataset.PropertyValuesRow valuerow in supplierdataset.PropertyValues.Where(row => row.ParentGUID == startcategoriesrow.GUID))
            {
                if (!valuerow.IsNotInheritableNull() && valuerow.NotInheritable)
                {
                    continue;
                }
                if (notInheritedProperties != null && notInheritedProperties.Contains(valuerow.PropertyGUID))
                {
                    continue;
                }
                if (valuerow.IsLanguagesNull())
                {
                    valuerow.Languages = "";
                }
                bool found = false;
                foreach (SupplierDataset.PropertyValuesRow existing in resultlist)
                {
                    if (existing.IsLanguagesNull())
                    {
                        existing.Languages = "";
                    }
                    // A match needs both fields equal. Example: the item has P1 with "en", and the
                    // category has P1 with "en" and P1 with "fi"; only the "fi" value is added.
                    if (valuerow.PropertyGUID == existing.PropertyGUID && valuerow.Languages == existing.Languages)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    resultlist.Add(valuerow);
                }
            }
            // This category's values were already added above; the flag only stops the walk from
            // continuing to its parent.
            if (startcategoriesrow.IsDisablePropertyInheritingNull() || !startcategoriesrow.DisablePropertyInheriting)
            {
                if (!startcategoriesrow.IsParentCategoryGUIDNull() || !string.IsNullOrEmpty(startcategoriesrow.ParentCategoryGUID))
                {
                    SupplierDataset.CategoriesRow parentrow = supplierdataset.Categories.FindByGUID(startcategoriesrow.ParentCategoryGUID);
                    if (parentrow != null)
                    {
                        GetInheritedPropertyValues(supplierdataset, parentrow, notInheritedProperties, resultlist);
                    }
                }
            }
        }

        #endregion

        #region Data folder paths

        /// <summary>
        /// Thin wrapper over CommonHelpers.GetDataFolderPath. The default selects the main data
        /// folder, which the path methods below build on unless they name another base.
        /// </summary>
        public static string GetDataFolderPath(CommonHelpers.EDataFolder df = CommonHelpers.EDataFolder.SolriTia)
        {
            return CommonHelpers.GetDataFolderPath(df);
        }

        /// <summary>
        /// Returns the DMD folder only when product is exactly "DMD". Any other value, including
        /// null, selects the main data folder.
        /// </summary>
        public static string GetPublicDataFolderPath(string manufacturer, string product)
        {
            if (product == "SolriTia" || product != "DMD")
            {
                return GetDataFolderPath(CommonHelpers.EDataFolder.SolriTia);
            }
            return GetDataFolderPath(CommonHelpers.EDataFolder.DMD);
        }

        /// <summary>
        /// Per-user local application data folder, separate from the shared data folder. The user
        /// settings, library settings and profile file paths below are built on it.
        /// </summary>
        public static string GetUserLocalFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolriTia");
        }

        /// <summary>
        /// Returns the fixed folder under the user profile when it exists, otherwise an empty
        /// string that callers must check.
        /// </summary>
        public static string GetSolriTiaDropboxFolderPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Dropbox (SolriTia)");
            if (Directory.Exists(path))
            {
                return path;
            }
            return "";
        }

        public static string GetClassificationDatasetPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "ClassificationData.xml");
        }

        public static string GetClassificationDatasetEditPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "ClassificationData_Edit.xml");
        }

        public static string GetTagsDatasetPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "tags/Tags.xml");
        }

        public static string GetSolriTiaDatasetPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "SolriTiaData.xml");
        }

        public static string GetSolriTiaClassificationDataPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "ClassificationData.xml");
        }

        /// <summary>
        /// Builds on the profile folder found above and returns "" unless the combined folder
        /// exists.
        /// </summary>
        public static string GetClassificationImagesPath()
        {
            string path = Path.Combine(GetSolriTiaDropboxFolderPath(), "SolriTia Team Folder\\Yritys NN\\Ohjelmointi\\Classifications\\ClassificationImages");
            if (!Directory.Exists(path))
            {
                return "";
            }
            return path;
        }

        public static string GetUserConfigurationsPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "Configurations");
        }

        public static string GetSupplierConfigurationsPath(string supplierGUID)
        {
            return FileHelpers.PathCombine(GetSupplierFilesPath(supplierGUID), "Configurations");
        }

        public static string GetSolriTiaShapesFolderPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "Shapes");
        }

        /// <summary>
        /// Creates the temp subfolder on demand, so callers can write into the returned path at
        /// once.
        /// </summary>
        public static string GetSolriTiaTempFolder()
        {
            string path = FileHelpers.PathCombine(Path.GetTempPath(), "SolriTia");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Cleans up cache folders named Cachefolder_* in the temp folder. The folder given as
        /// currentCacheFolder gets "closed" written to its timeStamp.txt and is kept for now. Other
        /// cache folders are deleted when their stamp file is missing, when its first line contains
        /// "closed", or when it holds a time more than two days old. Deletion errors are ignored,
        /// and the folder stays.
        /// </summary>
        public static void DeleteChromiumCacheFolders(string currentCacheFolder)
        {
            string tempFolder = GetSolriTiaTempFolder();
            if (currentCacheFolder == "")
            {
                // parts[Length - 2] is the folder that holds the "SolriTia" temp folder, i.e. the
                // parent of Path.GetTempPath().
                string[] parts = tempFolder.Split(Path.DirectorySeparatorChar);
                try
                {
                    Guid guid;
                    // If that folder name parses as a GUID, the whole temp subfolder, with every
                    // cache folder in it, is removed at once and the per-folder pass is skipped. A
                    // failed delete is ignored, and the per-folder pass runs instead.
                    if (Guid.TryParse(parts[parts.Length - 2], out guid))
                    {
                        Directory.Delete(tempFolder, true);
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
            DirectoryInfo tempDirectory = new DirectoryInfo(tempFolder);
            foreach (DirectoryInfo cacheFolder in tempDirectory.GetDirectories("Cachefolder_*"))
            {
                string timeStampPath = FileHelpers.PathCombine(cacheFolder.FullName, "timeStamp.txt");
                // Marking the current folder closed lets a later call delete it through the
                // "closed" check below.
                if (cacheFolder.FullName == currentCacheFolder)
                {
                    using (StreamWriter writer = new StreamWriter(timeStampPath))
                    {
                        try
                        {
                            writer.WriteLine("closed");
                        }
                        catch
                        {
                        }
                    }
                    continue;
                }

                bool delete = false;
                if (File.Exists(timeStampPath))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(timeStampPath))
                        {
                            string line = reader.ReadLine();
                            if (line.Contains("closed"))
                            {
                                delete = true;
                            }
                            else
                            {
                                DateTime timeStamp;
                                // Example: a stamp time three days old is past the two-day cutoff,
                                // so the folder is deleted; one a day old keeps it. The time is
                                // parsed with the current culture.
                                if (line != null && DateTime.TryParse(line, out timeStamp) && timeStamp < DateTime.Now.AddDays(-2))
                                {
                                    delete = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    delete = true;
                }
                if (delete)
                {
                    try
                    {
                        Directory.Delete(cacheFolder.FullName, true);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Creates its subfolder on demand, just as GetSolriTiaTempFolder creates the parent.
        /// </summary>
        public static string GetSketchupTempFolder()
        {
            string path = FileHelpers.PathCombine(GetSolriTiaTempFolder(), "SketchUp");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string GetSketchupAppDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SketchUp");
        }

        public static string GetAddressesFilePath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "Addresses.xml");
        }

        public static string GetUserSettingsDatasetPath()
        {
            return FileHelpers.PathCombine(GetUserLocalFolderPath(), "Settings.xml");
        }

        public static string GetClientSettingsDatasetPath()
        {
            return FileHelpers.PathCombine(GetExecutingAssemblyFolder(), "ClientSettings.xml");
        }

        public static string GetLibrarySettingsDatasetPath()
        {
            return FileHelpers.PathCombine(GetUserLocalFolderPath(), "LibrarySettings.json");
        }

        /// <summary>
        /// Path of the supplier folder under Suppliers. It is neither created nor checked for
        /// existence.
        /// </summary>
        public static string GetSupplierFolderPath(string supplierGUID)
        {
            string path = FileHelpers.PathCombine(GetDataFolderPath(), "Suppliers\\" + supplierGUID);
            if (UseWorkingFolder)
            {
                path = FileHelpers.PathCombine(path, "workingfolder");
            }
            return path;
        }

        /// <summary>
        /// Creates the Users folder on first use.
        /// </summary>
        public static string GetUsersFolderPath()
        {
            string path = FileHelpers.PathCombine(GetDataFolderPath(), "Users");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// The default is SupplierData.xml in the supplier folder. Only when that file is missing
        /// does it consult the custom installed-suppliers list; a listed supplier gets the file
        /// under the row's custom library path, whether or not that file exists. If neither
        /// applies, the missing default path is returned.
        /// </summary>
        public static string GetSupplierDatasetPath(string supplierGUID)
        {
            string path = FileHelpers.PathCombine(GetDataFolderPath(), "Suppliers\\" + supplierGUID);
            if (UseWorkingFolder)
            {
                path = FileHelpers.PathCombine(path, "workingfolder");
            }
            path = FileHelpers.PathCombine(path, "SupplierData.xml");
            if (!File.Exists(path))
            {
                InstalledSuppliersDataset installedSuppliers = new InstalledSuppliersDataset();
                string installedSuppliersPath = GetCustomInstalledSuppliersDatasetPath(false);
                if (File.Exists(installedSuppliersPath))
                {
                    ReadXmlExtension.SafeReadXml(installedSuppliers, installedSuppliersPath, ReadXmlExtension.Mode.CREATE_CATCH_SILENT);
                    // SingleOrDefault throws InvalidOperationException if more than one row
                    // carries this SupplierGUID. Only SupplierGUID is compared here, not the row
                    // GUID.
                    InstalledSuppliersDataset.InstalledSuppliersRow supplierrow = installedSuppliers.InstalledSuppliers.SingleOrDefault(r => !r.IsSupplierGUIDNull() && r.SupplierGUID == supplierGUID);
                    if (supplierrow != null)
                    {
                        return Path.Combine(supplierrow.CustomLibraryPath, "SolriTia.MyLib.Files", "SupplierData.xml");
                    }
                }
            }
            return path;
        }

        public static string GetPublicSolritiaDataFolderPath()
        {
            return GetDataFolderPath(CommonHelpers.EDataFolder.SolriTia);
        }

        public static string GetPublicDMDFolderPath()
        {
            return GetDataFolderPath(CommonHelpers.EDataFolder.DMD);
        }

        public static string GetArchiCADSolriTiaFolderPath()
        {
            return Path.Combine(GetDataFolderPath(), "Archicad");
        }

        public static string GetInstalledSuppliersDatasetPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "InstalledSuppliersData.xml");
        }

        public static string GetCustomInstalledSuppliersDatasetPath(bool disable_central_storage_override = false)
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "CustomInstalledSuppliersData.xml");
        }

        /// <summary>
        /// Lookup order: first a custom-list row whose GUID or SupplierGUID equals supplierGUID,
        /// checked row by row; then the centralized list; then GetSupplierDatasetPath. The
        /// centralized list is consulted only when the local custom list file exists.
        /// </summary>
        public static string GetCustomSupplierDatasetPath(string supplierGUID)
        {
            string installedSuppliersPath = GetCustomInstalledSuppliersDatasetPath(true);
            if (File.Exists(installedSuppliersPath))
            {
                InstalledSuppliersDataset installedSuppliers = new InstalledSuppliersDataset();
                ReadXmlExtension.SafeReadXml(installedSuppliers, installedSuppliersPath, ReadXmlExtension.Mode.CREATE_CATCH_SILENT);
                foreach (InstalledSuppliersDataset.InstalledSuppliersRow supplierrow in installedSuppliers.InstalledSuppliers)
                {
                    if (supplierrow.GUID.Equals(supplierGUID))
                    {
                        return Path.Combine(supplierrow.CustomLibraryPath, "SolriTia.MyLib.Files", "SupplierData.xml");
                    }
                    if (!supplierrow.IsSupplierGUIDNull() && supplierrow.SupplierGUID.Equals(supplierGUID))
                    {
                        return Path.Combine(supplierrow.CustomLibraryPath, "SolriTia.MyLib.Files", "SupplierData.xml");
                    }
                }
                string centralizedPath = GetCentrallizedCustomSupplierDatasetPath(supplierGUID);
                if (!centralizedPath.Equals(""))
                {
                    return centralizedPath;
                }
            }
            return GetSupplierDatasetPath(supplierGUID);
        }

        /// <summary>
        /// Reads ClientSettings.xml next to the executable. Only when its first Singles row enables
        /// the centralized data path does it search the custom list in that folder, matching row
        /// GUID first and SupplierGUID second across all rows. Returns "" when the settings file,
        /// the list or a matching row is missing.
        /// </summary>
        public static string GetCentrallizedCustomSupplierDatasetPath(string supplierGUID)
        {
            ProdLib_Common.ClientSettings.ClientSettings clientSettings = new ProdLib_Common.ClientSettings.ClientSettings();
            string clientSettingsPath = GetClientSettingsDatasetPath();
            if (File.Exists(clientSettingsPath))
            {
                ReadXmlExtension.SafeReadXml(clientSettings, clientSettingsPath, ReadXmlExtension.Mode.CATCH_SILENT);
                if (clientSettings.Singles[0].UseCentralizedDataPath)
                {
                    string installedSuppliersPath = FileHelpers.PathCombine(clientSettings.Singles[0].CentralizedDataPath, "CustomInstalledSuppliersData.xml");
                    InstalledSuppliersDataset installedSuppliers = new InstalledSuppliersDataset();
                    if (File.Exists(installedSuppliersPath))
                    {
                        ReadXmlExtension.SafeReadXml(installedSuppliers, installedSuppliersPath, ReadXmlExtension.Mode.CATCH_SILENT);
                        InstalledSuppliersDataset.InstalledSuppliersRow supplierrow = installedSuppliers.InstalledSuppliers.FirstOrDefault(x => x.GUID.Equals(supplierGUID));
                        if (supplierrow != null)
                        {
                            return Path.Combine(supplierrow.CustomLibraryPath, MyLibFTemplateFolderName, "SupplierData.xml");
                        }
                        supplierrow = installedSuppliers.InstalledSuppliers.FirstOrDefault(x => !x.IsSupplierGUIDNull() && x.SupplierGUID.Equals(supplierGUID));
                        if (supplierrow != null)
                        {
                            return Path.Combine(supplierrow.CustomLibraryPath, MyLibFTemplateFolderName, "SupplierData.xml");
                        }
                    }
                }
            }
            return "";
        }

        public static string GetCustomSolriTiaDatasetPath(bool disable_central_storage_override = false)
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "CustomSolriTiaData.xml");
        }

        public static string GetCurrentSuppliersDatasetPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "CurrentSuppliersData.xml");
        }

        /// <summary>
        /// The default is the supplier's Files folder. When that folder does not exist and the
        /// supplier is listed in the custom installed-suppliers list, the shared template Files
        /// folder is returned instead. Otherwise the missing default path is returned.
        /// </summary>
        public static string GetSupplierFilesPath(string supplierGUID)
        {
            string path = FileHelpers.PathCombine(GetDataFolderPath(), "Suppliers\\" + supplierGUID);
            if (UseWorkingFolder)
            {
                path = FileHelpers.PathCombine(path, "workingfolder");
            }
            path = FileHelpers.PathCombine(path, "Files");
            if (!Directory.Exists(path))
            {
                string templateFiles = MyLibraryTemplateFiles(supplierGUID);
                if (templateFiles != "")
                {
                    return templateFiles;
                }
            }
            return path;
        }

        /// <summary>
        /// Always the pagedef.json path in the supplier's own Files folder, with no template
        /// fallback. It can therefore differ from the path HasPageDef checks.
        /// </summary>
        public static string GetSupplierPageDefFile(string supplierGUID, bool createIfMissing = false)
        {
            string path = FileHelpers.PathCombine(GetDataFolderPath(), "Suppliers\\" + supplierGUID);
            if (UseWorkingFolder)
            {
                path = FileHelpers.PathCombine(path, "workingfolder");
            }
            path = FileHelpers.PathCombine(path, "Files");
            return FileHelpers.PathCombine(path, "pagedef.json");
        }

        public static string GetSolriTiaTemplateEngineHTMLFilePath()
        {
            return Path.Combine(GetDataFolderPath(), "webUI", "template_engine.html");
        }

        public static string GetSolriTiaTemplateEnginePartialHTMLFilePath()
        {
            return Path.Combine(GetDataFolderPath(), "webUI", "template_engine_partial.html");
        }

        public static string GetSolriTiaTemplateEngineCSSFilePath()
        {
            return Path.Combine(GetDataFolderPath(), "webUI", "__newUI__.css");
        }

        public static string GetSolriTiaTemplateEngineUIHTMLFilePath()
        {
            return Path.Combine(GetDataFolderPath(), "webUI", "__newUI__.html");
        }

        public static string GetSolriTiaWebUIFolderPath()
        {
            return FileHelpers.PathCombine(GetDataFolderPath(), "webUI");
        }

        /// <summary>
        /// Reads the first Supplier row, so the dataset must contain one. The logo file GUID is
        /// resolved through GetFullFilePathOnDisk, which returns "" for an unknown file GUID.
        /// </summary>
        public static string GetSupplierLogoPath(SupplierDataset supplierdataset)
        {
            return GetFullFilePathOnDisk(supplierdataset, supplierdataset.Supplier[0].LogoImageFileGUID);
        }

        public static string GetSupplierSmallLogoPath(SupplierDataset supplierdataset)
        {
            return GetFullFilePathOnDisk(supplierdataset, supplierdataset.Supplier[0].SmallLogoImageFileGUID);
        }

        /// <summary>
        /// Fixed file name in the supplier's Files folder, unlike the dataset overload, which
        /// resolves a file row. The result is not checked for existence.
        /// </summary>
        public static string GetSupplierSmallLogoPath(string supplierGUID)
        {
            return Path.Combine(GetSupplierFilesPath(supplierGUID), "logo32.png");
        }

        /// <summary>
        /// Falls back to the bundled logo_32.png in the assembly folder when the supplier has no
        /// logo32.png. Returns null if loading fails. The Bitmap constructor draws the loaded image
        /// into a new bitmap that is returned.
        /// </summary>
        public static Image GetSupplierSmallLogoImage(string supplierGUID)
        {
            try
            {
                string logoPath = GetSupplierSmallLogoPath(supplierGUID);
                if (!File.Exists(logoPath))
                {
                    logoPath = FileHelpers.PathCombine(AssemblyDirectory, "logo_32.png");
                }
                return new Bitmap(Image.FromFile(logoPath));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Performs the same steps as GetSupplierSmallLogoImage.
        /// </summary>
        public static Image GetSupplierSmallLogoImage2(string supplierGUID)
        {
            try
            {
                string logoPath = GetSupplierSmallLogoPath(supplierGUID);
                if (!File.Exists(logoPath))
                {
                    logoPath = FileHelpers.PathCombine(AssemblyDirectory, "logo_32.png");
                }
                return new Bitmap(Image.FromFile(logoPath));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetSupplierIcoFilePath(SupplierDataset supplierdataset)
        {
            return GetFullFilePathOnDisk(supplierdataset, supplierdataset.Supplier[0].IcoFileGUID);
        }

        #endregion

        /// <summary>
        /// Process-wide override read by GetMaterialsPath. Pass null or empty to return to the
        /// data-folder location.
        /// </summary>
        public static void ForceMaterialsFilesLocation(string materialsFilesLocation)
        {
            _forcedMaterialsFilesLocation = materialsFilesLocation;
        }

        /// <summary>
        /// Picks the base folder: the forced location, or Materials or Materials_Edit under the
        /// data folder depending on productionFolder. It then appends the entry for type. Example:
        /// HatchPatternsFolder with productionFolder false gives the HatchPatterns folder under
        /// Materials_Edit. An enum value without a case gives "".
        /// </summary>
        public static string GetMaterialsPath(MaterialsPaths type, bool productionFolder = true)
        {
            string materialsFolder;
            if (!string.IsNullOrEmpty(_forcedMaterialsFilesLocation))
            {
                materialsFolder = _forcedMaterialsFilesLocation;
            }
            else
            {
                string folderName = productionFolder ? "Materials" : "Materials_Edit";
                materialsFolder = FileHelpers.PathCombine(GetDataFolderPath(), folderName);
            }
            string path = "";
            switch (type)
            {
                case MaterialsPaths.MaterialsFolder:
                    path = materialsFolder;
                    break;
                case MaterialsPaths.MaterialsDataset:
                    path = FileHelpers.PathCombine(materialsFolder, "MaterialsData.xml");
                    break;
                case MaterialsPaths.HatchPatternsFolder:
                    path = FileHelpers.PathCombine(materialsFolder, "HatchPatterns");
                    break;
                case MaterialsPaths.SolriTiaPATFile:
                    path = FileHelpers.PathCombine(materialsFolder, "HatchPatterns\\SolriTia.pat");
                    break;
                case MaterialsPaths.AppearanceFolder:
                    path = FileHelpers.PathCombine(materialsFolder, "Appearance");
                    break;
                case MaterialsPaths.BrandsFolder:
                    path = FileHelpers.PathCombine(materialsFolder, "Brands");
                    break;
                case MaterialsPaths.CategoriesFolder:
                    path = FileHelpers.PathCombine(materialsFolder, "Categories");
                    break;
                case MaterialsPaths.Config:
                    path = FileHelpers.PathCombine(materialsFolder, "Config");
                    break;
            }
            return path;
        }

        /// <summary>
        /// Looks the supplier up in the custom installed-suppliers list, by row GUID first and then
        /// by SupplierGUID. If it is listed and the shared template Files folder exists, that
        /// template folder is returned; it is the same path for every listed supplier. Otherwise
        /// returns "".
        /// </summary>
        public static string MyLibraryTemplateFiles(string supplierGUID)
        {
            string localPath = GetCustomInstalledSuppliersDatasetPath(true);
            string path = GetCustomInstalledSuppliersDatasetPath(false);
            InstalledSuppliersDataset localSuppliers = new InstalledSuppliersDataset();
            InstalledSuppliersDataset suppliers = new InstalledSuppliersDataset();
            ReadXmlExtension.SafeReadXml(localSuppliers, localPath, ReadXmlExtension.Mode.CREATE_CATCH_SILENT);
            ReadXmlExtension.SafeReadXml(suppliers, path, ReadXmlExtension.Mode.CREATE_CATCH_SILENT);
            InstalledSuppliersDataset.InstalledSuppliersRow supplierrow = localSuppliers.InstalledSuppliers.FirstOrDefault(x => x.GUID.Equals(supplierGUID));
            if (supplierrow == null)
            {
                supplierrow = localSuppliers.InstalledSuppliers.FirstOrDefault(x => !x.IsSupplierGUIDNull() && x.SupplierGUID.Equals(supplierGUID));
                if (supplierrow == null)
                {
                    supplierrow = suppliers.InstalledSuppliers.FirstOrDefault(x => x.GUID.Equals(supplierGUID));
                    if (supplierrow == null)
                    {
                        supplierrow = suppliers.InstalledSuppliers.FirstOrDefault(x => !x.IsSupplierGUIDNull() && x.SupplierGUID.Equals(supplierGUID));
                    }
                }
            }
            if (supplierrow != null)
            {
                string templateFiles = getMyLibTemplateFiles();
                if (Directory.Exists(templateFiles))
                {
                    return templateFiles;
                }
            }
            return "";
        }

        /// <summary>
        /// Matches only on SupplierGUID, not on row GUID. Returns the row's CustomLibraryPath when
        /// that directory exists, otherwise "".
        /// </summary>
        public static string getMyLibraryFilesPath(string supplierGUID)
        {
            string localPath = GetCustomInstalledSuppliersDatasetPath(true);
            string path = GetCustomInstalledSuppliersDatasetPath(false);
            InstalledSuppliersDataset localSuppliers = new InstalledSuppliersDataset();
            InstalledSuppliersDataset suppliers = new InstalledSuppliersDataset();
            ReadXmlExtension.SafeReadXml(localSuppliers, localPath, ReadXmlExtension.Mode.CREATE_CATCH_SILENT);
            ReadXmlExtension.SafeReadXml(suppliers, path, ReadXmlExtension.Mode.CREATE_CATCH_SILENT);
            InstalledSuppliersDataset.InstalledSuppliersRow supplierrow = localSuppliers.InstalledSuppliers.FirstOrDefault(x => !x.IsSupplierGUIDNull() && x.SupplierGUID.Equals(supplierGUID));
            if (supplierrow == null)
            {
                supplierrow = suppliers.InstalledSuppliers.FirstOrDefault(x => !x.IsSupplierGUIDNull() && x.SupplierGUID.Equals(supplierGUID));
            }
            if (supplierrow != null)
            {
                string libraryPath = supplierrow.CustomLibraryPath;
                if (Directory.Exists(libraryPath))
                {
                    return libraryPath;
                }
            }
            return "";
        }

        /// <summary>
        /// Reads SupplierData.xml from the template folder name under path and returns the GUID of
        /// its first Supplier row. A missing file or a failed read gives "".
        /// </summary>
        public static string MyLibSupplierDataGuidFromPath(string path)
        {
            string supplierDataPath = Path.Combine(path, MyLibFTemplateFolderName, "SupplierData.xml");
            if (File.Exists(supplierDataPath))
            {
                SupplierDataset supplierdataset = new SupplierDataset();
                if (ReadXmlExtension.SafeReadXml(supplierdataset, supplierDataPath, ReadXmlExtension.Mode.CATCH_SILENT))
                {
                    return supplierdataset.Supplier[0].GUID;
                }
                return "";
            }
            return "";
        }

        public static string GetUserDataFilePath()
        {
            return FileHelpers.PathCombine(GetUserLocalFolderPath(), "profile.json");
        }

        /// <summary>
        /// Maps property names to value rows, covering the item's own and inherited values. Own
        /// values come first, so the first row seen for a name is kept; later rows, including
        /// inherited duplicates and other language variants, are dropped. Values whose PropertyGUID
        /// has no Properties row are skipped.
        /// </summary>
        public static Dictionary<string, SupplierDataset.PropertyValuesRow> GetPropertyValuesByName(SupplierDataset supplierdataset, string itemguid, string language = "")
        {
            List<SupplierDataset.PropertyValuesRow> valuerows = GetAllItemProperties(supplierdataset, itemguid, language);
            Dictionary<string, SupplierDataset.PropertyValuesRow> valuesByName = new Dictionary<string, SupplierDataset.PropertyValuesRow>();
            foreach (SupplierDataset.PropertyValuesRow valuerow in valuerows)
            {
                IEnumerable<SupplierDataset.PropertiesRow> propertyrows = supplierdataset.Properties.Where(propertiesrow => propertiesrow.GUID == valuerow.PropertyGUID);
                if (propertyrows.Count() > 0)
                {
                    SupplierDataset.PropertiesRow propertyrow = propertyrows.First();
                    if (!valuesByName.ContainsKey(propertyrow.Name))
                    {
                        valuesByName.Add(propertyrow.Name, valuerow);
                    }
                }
            }
            return valuesByName;
        }

        /// <summary>
        /// Lightweight variant: own values of itemguid only, without inheritance, overrides, units
        /// or types. First throws if a value references a missing property. Add throws if two
        /// values share a property name, for example two language variants of one property.
        /// </summary>
        public static Dictionary<string, string> GetPropertyValuesWithInfoLight(SupplierDataset supplierdataset, SolriTiaDataset solritiadataset, string itemguid, string language)
        {
            List<SupplierDataset.PropertyValuesRow> valuerows = GetItemProperties(supplierdataset, itemguid, language);
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (SupplierDataset.PropertyValuesRow valuerow in valuerows)
            {
                string name = supplierdataset.Properties.Where(propertiesrow => propertiesrow.GUID == valuerow.PropertyGUID).Select(propertiesrow => propertiesrow.Name).First();
                string value = valuerow.Value;
                values.Add(name, value);
            }
            return values;
        }

        /// <summary>
        /// Builds display records for the item's properties, grouped by property type name. Each
        /// value row becomes a PropertyValueInfo combining the property definition, unit, type and
        /// first matching override. Groups are sorted internally and against each other by the
        /// comparers. When requested, external properties are appended as a last group after
        /// sorting.
        /// </summary>
        public static List<List<PropertyValueInfo>> GetPropertyValuesWithInfo(SupplierDataset supplierdataset, SolriTiaDataset solritiadataset, string itemguid, string language = "", string mainSupplierGUID = null, bool getExternalProperties = false)
        {
            List<SupplierDataset.PropertyValuesRow> valuerows = GetAllItemProperties(supplierdataset, itemguid, language);
            // Lookup tables keyed by GUID spare each value row a table scan. Add throws
            // ArgumentException if the main dataset holds two units or two property types with the
            // same GUID.
            Dictionary<string, SolriTiaDataset.UnitsRow> units = new Dictionary<string, SolriTiaDataset.UnitsRow>();
            foreach (SolriTiaDataset.UnitsRow unitrow in solritiadataset.Units)
            {
                units.Add(unitrow.GUID, unitrow);
            }
            Dictionary<string, SolriTiaDataset.PropertyTypesRow> propertytypes = new Dictionary<string, SolriTiaDataset.PropertyTypesRow>();
            foreach (SolriTiaDataset.PropertyTypesRow typerow in solritiadataset.PropertyTypes)
            {
                propertytypes.Add(typerow.GUID, typerow);
            }
            Dictionary<string, List<PropertyValueInfo>> infosByType = new Dictionary<string, List<PropertyValueInfo>>();
            foreach (SupplierDataset.PropertyValuesRow valuerow in valuerows)
            {
                // GetAllItemProperties filters only the item's own values by language, so this
                // repeats the filter to drop inherited values for other languages too. Example: an
                // inherited row with Languages "fi" is skipped when language is "en".
                if (!valuerow.IsLanguagesNull() && valuerow.Languages != "" && !valuerow.Languages.Contains(language))
                {
                    continue;
                }
                PropertyValueInfo info = new PropertyValueInfo();
                string propertytypename = "";
                IEnumerable<SupplierDataset.PropertiesRow> propertyrows = supplierdataset.Properties.Where(propertiesrow => propertiesrow.GUID == valuerow.PropertyGUID);
                if (propertyrows.Count() == 0)
                {
                    continue;
                }
                SupplierDataset.PropertiesRow propertyrow = propertyrows.First();
                info.PropertyGUID = propertyrow.GUID;
                info.PropertyName = propertyrow.Name;
                info.PropertyValueRow = new PropertyValuesRawData(valuerow);
                if (!valuerow.IsValueNull())
                {
                    info.FinalValue = valuerow.Value;
                    info.OverriddenValue = valuerow.Value;
                }
                // A null platform mask is written back as 0 on the row before the cast to the
                // CADSoftware enum.
                if (valuerow.IsCADPlatformsNull())
                {
                    valuerow.CADPlatforms = 0;
                }
                info.CADPlatforms = (ConstsAndEnums.CADSoftware)valuerow.CADPlatforms;
                if (!valuerow.IsValueListGUIDNull())
                {
                    info.ValueListGUID = valuerow.ValueListGUID;
                }
                if (!propertyrow.IsValueTypeGUIDNull())
                {
                    info.ValueTypeGUID = propertyrow.ValueTypeGUID;
                }
                // The four platform-specific names default differently when unset or empty: the
                // first two fall back to the generic PropertyName, and the other two fall back to
                // an empty string.
                if (!propertyrow.IsAutoCADPropertyNameNull() && propertyrow.AutoCADPropertyName != "")
                {
                    info.AutoCADPropertyName = propertyrow.AutoCADPropertyName;
                }
                else
                {
                    info.AutoCADPropertyName = info.PropertyName;
                }
                if (!propertyrow.IsRevitPropertyNameNull() && propertyrow.RevitPropertyName != "")
                {
                    info.RevitPropertyName = propertyrow.RevitPropertyName;
                }
                else
                {
                    info.RevitPropertyName = info.PropertyName;
                }
                if (!propertyrow.IsSketchUpPropertyNameNull() && propertyrow.SketchUpPropertyName != "")
                {
                    info.SketchUpPropertyName = propertyrow.SketchUpPropertyName;
                }
                else
                {
                    info.SketchUpPropertyName = "";
                }
                if (!propertyrow.IsTeklaPropertyNameNull() && propertyrow.TeklaPropertyName != "")
                {
                    info.TeklaPropertyName = propertyrow.TeklaPropertyName;
                }
                else
                {
                    info.TeklaPropertyName = "";
                }
                // Null Languages on override and value rows are normalized to "" in the dataset so
                // rows with no language compare equal. Only overrides attached directly to
                // itemguid are considered.
                List<SupplierDataset.OverriddenPropertyValuesRow> overriderows = new List<SupplierDataset.OverriddenPropertyValuesRow>();
                foreach (SupplierDataset.OverriddenPropertyValuesRow overriderow in supplierdataset.OverriddenPropertyValues)
                {
                    if (overriderow.IsLanguagesNull())
                    {
                        overriderow.Languages = "";
                    }
                    if (valuerow.IsLanguagesNull())
                    {
                        valuerow.Languages = "";
                    }
                    if (overriderow.ParentGUID == itemguid && overriderow.PropertyGUID == valuerow.PropertyGUID && overriderow.Languages == valuerow.Languages)
                    {
                        overriderows.Add(overriderow);
                    }
                }
                // HideProperty is set only from a matching override row. Without one, it keeps its
                // initial value unless the editing-mode check below sets it.
                info.IsValueOverridden = false;
                if (overriderows.Count > 0)
                {
                    SupplierDataset.OverriddenPropertyValuesRow overriderow = overriderows.First();
                    info.FinalValue = overriderow.Value;
                    info.OverriddenValue = info.FinalValue;
                    info.IsValueOverridden = true;
                    if (overriderow.IsHidePropertyNull())
                    {
                        info.HideProperty = false;
                    }
                    else
                    {
                        info.HideProperty = overriderow.HideProperty;
                    }
                }
                // UIEditingMode 2 hides the property, whether or not an override exists and
                // whatever the override says.
                if (!valuerow.IsUIEditingModeNull() && valuerow.UIEditingMode == 2)
                {
                    info.HideProperty = true;
                }
                if (!valuerow.IsUnitGUIDNull() && units.ContainsKey(valuerow.UnitGUID))
                {
                    info.UnitName = units[valuerow.UnitGUID].Name;
                    info.UnitGUID = valuerow.UnitGUID;
                    double factor;
                    // Replacing ',' with '.' lets "0,001" and "0.001" parse alike under the
                    // invariant culture. An unparseable factor is treated as 1.
                    if (!double.TryParse(units[valuerow.UnitGUID].Factor.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out factor))
                    {
                        factor = 1;
                    }
                    info.UnitFactor = factor;
                }
                // Values whose property has no known type go into the group keyed by "", which is
                // sorted like the others. PropertyIndex is set only when the type is known.
                if (!propertyrow.IsPropertyTypeGUIDNull() && propertytypes.ContainsKey(propertyrow.PropertyTypeGUID))
                {
                    propertytypename = propertytypes[propertyrow.PropertyTypeGUID].Name;
                    info.PropertyTypeName = propertytypename;
                    info.PropertyTypeGUID = propertyrow.PropertyTypeGUID;
                    info.PropertyTypeIndex = propertytypes[propertyrow.PropertyTypeGUID].Index;
                    if (!valuerow.IsIndexNull())
                    {
                        info.PropertyIndex = valuerow.Index;
                    }
                }
                if (!infosByType.ContainsKey(propertytypename))
                {
                    infosByType.Add(propertytypename, new List<PropertyValueInfo>());
                }
                if (!valuerow.IsBelongsToTableViewNull())
                {
                    info.BelongsToTableView = valuerow.BelongsToTableView;
                }
                else
                {
                    info.BelongsToTableView = false;
                }
                // OriginalValue is copied after overrides are applied, so it holds the overridden
                // value, not the row's raw Value. The raw row is kept in PropertyValueRow.
                info.OriginalValue = info.FinalValue;
                infosByType[propertytypename].Add(info);
            }
            List<List<PropertyValueInfo>> result = new List<List<PropertyValueInfo>>();
            foreach (List<PropertyValueInfo> infos in infosByType.Values)
            {
                infos.Sort(new PropertyValueInfoComparer());
                result.Add(infos);
            }
            result.Sort(new PropertyTypeIndexComparer());
            if (getExternalProperties)
            {
                // The null-conditional operator skips the call when SystemExtension.Get returns
                // null, leaving result without an external group.
                List<PropertyValueInfo> externalInfos = SystemExtension.Get(supplierdataset)?.SetSupplierContext(mainSupplierGUID).GetPropertyValues(itemguid);
                if (externalInfos != null)
                {
                    result.Add(externalInfos);
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves a file GUID to its path relative to the supplier's Files folder. It walks the
        /// folder chain upward, prefixing each parent name with a backslash. Example: file a.txt in
        /// folder Sub, whose parent is Top, gives Top\Sub\a.txt. An unknown file GUID gives "", and
        /// a file without a folder gives the bare file name. The walk stops at the first
        /// unresolvable parent.
        /// </summary>
        public static string GetRelativeFilePath(SupplierDataset supplierdataset, string fileguid)
        {
            SupplierDataset.FilesRow filerow = supplierdataset.Files.FindByGUID(fileguid);
            if (filerow == null)
            {
                return "";
            }
            SupplierDataset.FoldersRow folderrow = null;
            if (!filerow.IsFolderGUIDNull() && filerow.FolderGUID != "")
            {
                folderrow = supplierdataset.Folders.FindByGUID(filerow.FolderGUID);
            }
            if (folderrow != null)
            {
                string relativeFolder = folderrow.Name;
                SupplierDataset.FoldersRow parentrow = folderrow;
                while (parentrow != null && !parentrow.IsParentFolderGUIDNull() && parentrow.ParentFolderGUID != "")
                {
                    parentrow = supplierdataset.Folders.FindByGUID(parentrow.ParentFolderGUID);
                    if (parentrow != null)
                    {
                        relativeFolder = parentrow.Name + "\\" + relativeFolder;
                    }
                }
                return FileHelpers.PathCombine(relativeFolder, filerow.Filename);
            }
            return filerow.Filename;
        }

        /// <summary>
        /// Builds the absolute path of a file row. With a folder row, it joins the supplier's Files
        /// path with the relative folder chain. If nothing exists there, it tries the same relative
        /// path under the template folder's parent and then under the custom library path's parent.
        /// It returns the first file that exists, or else the default path even if that file is
        /// missing.
        /// </summary>
        public static string GetFullFilePathOnDisk(SupplierDataset supplierdataset, string fileguid)
        {
            SupplierDataset.FilesRow filerow = supplierdataset.Files.FindByGUID(fileguid);
            if (filerow == null)
            {
                return "";
            }
            SupplierDataset.FoldersRow folderrow = null;
            if (!filerow.IsFolderGUIDNull() && filerow.FolderGUID != "")
            {
                folderrow = supplierdataset.Folders.FindByGUID(filerow.FolderGUID);
            }
            // The supplier GUID comes from the dataset's first Supplier row, so the Files path
            // belongs to the dataset's own supplier.
            string supplierguid = supplierdataset.Supplier[0].GUID;
            string filesPath = GetSupplierFilesPath(supplierguid);
            if (folderrow != null)
            {
                string relativeFolder = folderrow.Name;
                SupplierDataset.FoldersRow parentrow = folderrow;
                while (parentrow != null && !parentrow.IsParentFolderGUIDNull() && parentrow.ParentFolderGUID != "")
                {
                    parentrow = supplierdataset.Folders.FindByGUID(parentrow.ParentFolderGUID);
                    if (parentrow != null)
                    {
                        relativeFolder = parentrow.Name + "\\" + relativeFolder;
                    }
                }
                string relativePath = FileHelpers.PathCombine(relativeFolder, filerow.Filename);
                if (!File.Exists(Path.Combine(filesPath, relativePath)))
                {
                    string templateFiles = getMyLibTemplateFiles();
                    if (!string.IsNullOrEmpty(templateFiles))
                    {
                        // FileInfo(...).Directory gives the parent of the named path. The relative
                        // path is therefore resolved one level above the template Files folder,
                        // not inside it.
                        FileInfo templateFile = new FileInfo(Path.Combine(new FileInfo(templateFiles).Directory.FullName, relativePath));
                        if (File.Exists(templateFile.FullName))
                        {
                            return templateFile.FullName;
                        }
                        string myLibraryPath = getMyLibraryFilesPath(supplierguid);
                        if (!string.IsNullOrEmpty(myLibraryPath))
                        {
                            FileInfo myLibraryFile = new FileInfo(Path.Combine(new FileInfo(myLibraryPath).Directory.FullName, relativePath));
                            if (File.Exists(myLibraryFile.FullName))
                            {
                                return myLibraryFile.FullName;
                            }
                        }
                    }
                }
                return FileHelpers.PathCombine(filesPath, relativePath);
            }
            // Without a resolvable folder row, a FolderGUID that names an existing directory is
            // used as an absolute folder. Otherwise the file is taken to sit directly in the Files
            // folder.
            if (!filerow.IsFolderGUIDNull() && Directory.Exists(filerow.FolderGUID))
            {
                return FileHelpers.PathCombine(filerow.FolderGUID, filerow.Filename);
            }
            return FileHelpers.PathCombine(filesPath, filerow.Filename);
        }

        /// <summary>
        /// Downloads the file from the GetFile endpoint, with supplier and file GUIDs as query
        /// parameters, only when fullpath does not exist yet. Returns true at once for an existing
        /// file and false when no endpoint is configured; otherwise it returns FileDownloader's
        /// result.
        /// </summary>
        public static bool checkAndDownload(string supplierguid, string fileguid, string fullpath)
        {
            if (!File.Exists(fullpath))
            {
                string address = GetWebAddress(WebMethods.GetFile);
                if (address == "")
                {
                    return false;
                }
                string url = address + "?supplierguid=" + supplierguid + "&fileguid=" + fileguid;
                return new FileDownloader(SolriTiaVersion.GetVersionString()).DownloadFile(url, fullpath, false, "", null, "");
            }
            return true;
        }

        /// <summary>
        /// Resolves a folder GUID to a path under the supplier's Files folder. An empty GUID gives
        /// the Files folder itself. For a nested folder, the ancestor chain is built from its
        /// parent upward and the folder's own name is appended; for example, C inside B inside A
        /// gives Files\A\B\C. A GUID with no folder row that is itself an existing directory is
        /// returned as is, and anything else gives "".
        /// </summary>
        public static string GetFullFolderPathOnDisk(SupplierDataset supplierdataset, string folderguid)
        {
            string filesPath = GetSupplierFilesPath(supplierdataset.Supplier[0].GUID);
            if (folderguid == "")
            {
                return filesPath;
            }
            SupplierDataset.FoldersRow folderrow = supplierdataset.Folders.FindByGUID(folderguid);
            if (folderrow != null)
            {
                SupplierDataset.FoldersRow parentrow = null;
                if (!folderrow.IsParentFolderGUIDNull() && folderrow.ParentFolderGUID != "")
                {
                    parentrow = supplierdataset.Folders.FindByGUID(folderrow.ParentFolderGUID);
                }
                if (parentrow != null)
                {
                    string relativeFolder = parentrow.Name;
                    SupplierDataset.FoldersRow ancestorrow = parentrow;
                    while (ancestorrow != null && !ancestorrow.IsParentFolderGUIDNull() && ancestorrow.ParentFolderGUID != "")
                    {
                        ancestorrow = supplierdataset.Folders.FindByGUID(ancestorrow.ParentFolderGUID);
                        if (ancestorrow != null)
                        {
                            relativeFolder = ancestorrow.Name + "\\" + relativeFolder;
                        }
                    }
                    if (filesPath.Contains(relativeFolder))
                    {
                        return relativeFolder;
                    }
                    return FileHelpers.PathCombine(FileHelpers.PathCombine(filesPath, relativeFolder), folderrow.Name);
                }
                return FileHelpers.PathCombine(filesPath, folderrow.Name);
            }
            if (Directory.Exists(folderguid))
            {
                return folderguid;
            }
            return "";
        }

        /// <summary>
        /// Removes attachment rows only; files and folders, on disk and in the Files table, stay.
        /// With recursiveRemoval, attachments of files in each subfolder are removed first, then
        /// those of the folder's own files. In either mode, GetAttachmentsFromFolder, which also
        /// descends into subfolders, supplies the final batch.
        /// </summary>
        public static void DeleteAttachmentsInFolder(SupplierDataset _supplierdataset, string folderGUID, bool recursiveRemoval = false)
        {
            if (recursiveRemoval)
            {
                // The file and folder queries are turned into lists before rows are removed, so no
                // table is enumerated while it changes.
                List<SupplierDataset.FilesRow> files = _supplierdataset.Files.Where(f => !f.IsFolderGUIDNull() && f.FolderGUID == folderGUID).ToList();
                foreach (SupplierDataset.FoldersRow subfolder in _supplierdataset.Folders.Where(foldersrow => !foldersrow.IsParentFolderGUIDNull() && foldersrow.ParentFolderGUID == folderGUID).ToList())
                {
                    DeleteAttachmentsInFolder(_supplierdataset, subfolder.GUID, true);
                }
                foreach (SupplierDataset.FilesRow file in files)
                {
                    DeleteAttachmentsOfFile(_supplierdataset, file.GUID);
                }
            }
            foreach (SupplierDataset.AttachmentsRow attachment in GetAttachmentsFromFolder(_supplierdataset, folderGUID, null))
            {
                _supplierdataset.Attachments.RemoveAttachmentsRow(attachment);
            }
        }

        /// <summary>
        /// Collects attachments whose FileGUID or ThumbnailImageFileGUID points to a file in the
        /// folder, then recurses into subfolders. Recursive calls build their own lists, and their
        /// results are appended, so addedattachments ends up with everything under the folder.
        /// </summary>
        public static List<SupplierDataset.AttachmentsRow> GetAttachmentsFromFolder(SupplierDataset _supplierdataset, string folderguid, List<SupplierDataset.AttachmentsRow> addedattachments = null)
        {
            addedattachments = addedattachments ?? new List<SupplierDataset.AttachmentsRow>();
            foreach (SupplierDataset.FilesRow file in _supplierdataset.Files.Where(f => f.FolderGUID == folderguid).ToList())
            {
                addedattachments.AddRange(GetAttachmentsFromFile(_supplierdataset, file.GUID));
            }
            foreach (SupplierDataset.FoldersRow subfolder in _supplierdataset.Folders.Where(f => f.ParentFolderGUID == folderguid).ToList())
            {
                addedattachments.AddRange(GetAttachmentsFromFolder(_supplierdataset, subfolder.GUID, null));
            }
            return addedattachments;
        }

        /// <summary>
        /// An attachment matches if the file is either its main file or its thumbnail image.
        /// </summary>
        public static List<SupplierDataset.AttachmentsRow> GetAttachmentsFromFile(SupplierDataset _supplierdataset, string fileguid)
        {
            return _supplierdataset.Attachments.Where(a => a.FileGUID == fileguid || a.ThumbnailImageFileGUID == fileguid).ToList();
        }

        /// <summary>
        /// Removes the attachment rows only; the file row and the file on disk stay in place.
        /// </summary>
        public static void DeleteAttachmentsOfFile(SupplierDataset _supplierdataset, string fileguid)
        {
            foreach (SupplierDataset.AttachmentsRow attachment in GetAttachmentsFromFile(_supplierdataset, fileguid))
            {
                _supplierdataset.Attachments.RemoveAttachmentsRow(attachment);
            }
        }

        /// <summary>
        /// Deletes a folder bottom-up: first its files, both row and disk, then each subfolder
        /// recursively, then its own row and directory. Subfolders are listed before anything is
        /// removed, so the recursion still finds them.
        /// </summary>
        public static void DeleteFolder(SupplierDataset _supplierdataset, string folderGUID, bool recursiveRemoval = false)
        {
            List<SupplierDataset.FoldersRow> subfolders = _supplierdataset.Folders.Where(foldersrow => !foldersrow.IsParentFolderGUIDNull() && foldersrow.ParentFolderGUID == folderGUID).ToList();
            foreach (SupplierDataset.FilesRow filerow in _supplierdataset.Files.Where(filesrow => filesrow.FolderGUID == folderGUID).ToList())
            {
                DeleteFile(_supplierdataset, filerow.GUID);
            }
            foreach (SupplierDataset.FoldersRow subfolder in subfolders)
            {
                DeleteFolder(_supplierdataset, subfolder.GUID, true);
            }
            // The disk path must be computed before the folder row is removed, because
            // GetFullFolderPathOnDisk needs the row to resolve the name.
            string folderPath = GetFullFolderPathOnDisk(_supplierdataset, folderGUID);
            _supplierdataset.Folders.RemoveFoldersRow(_supplierdataset.Folders.FindByGUID(folderGUID));
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
        }

        /// <summary>
        /// The disk path is resolved first, because GetFullFilePathOnDisk needs the file row. The
        /// path deleted is whichever one that method returns, including its fallback locations.
        /// Attachments pointing to the file are not removed here.
        /// </summary>
        public static void DeleteFile(SupplierDataset _supplierdataset, string fileguid)
        {
            string filePath = GetFullFilePathOnDisk(_supplierdataset, fileguid);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            SupplierDataset.FilesRow filerow = _supplierdataset.Files.FindByGUID(fileguid);
            if (filerow != null)
            {
                _supplierdataset.Files.RemoveFilesRow(filerow);
            }
        }

        /// <summary>
        /// Blocks the calling thread for sleepTime milliseconds, nine seconds by default, before
        /// searching. It then brings forward the first process with that name that has a main
        /// window; nothing happens if none is found.
        /// </summary>
        public static void FocusProcessWindow(string procName, int sleepTime = 9000)
        {
            System.Threading.Thread.Sleep(sleepTime);
            Process[] processes = Process.GetProcessesByName(procName);
            if (processes.Length != 0)
            {
                Process process = processes.FirstOrDefault(x => x.MainWindowHandle != IntPtr.Zero);
                if (process != null)
                {
                    SwitchToThisWindow(process.MainWindowHandle, true);
                }
            }
        }

        /// <summary>
        /// Tries to open the file with FileMode.Open and the default read/write access. An
        /// IOException, such as a sharing violation caused by another process holding the file,
        /// counts as locked. A missing file is reported as not locked.
        /// </summary>
        private static bool IsFileLockedForWriting(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open))
                    {
                        if (!stream.CanWrite)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The order matters. The endpoint is resolved, and the target dataset is checked for a
        /// write lock. The new dataset is downloaded to a _tmp_ copy next to it, and each file it
        /// references is checked for locks. Only then does the copy replace the live dataset, so a
        /// lock on any referenced file aborts before the live dataset changes.
        /// </summary>
        public static void DownloadSupplierDatabaseCheckFilesNotLocked(string supplierguid, bool useWorkingFolder, bool storeVersionOnServer, string userguid, object progressBar)
        {
            string address = GetWebAddress(WebMethods.GetDatabase);
            if (address == "")
            {
                throw new Exception("Library download URL is not valid");
            }
            string url = address + "?supplierguid=" + supplierguid;
            if (useWorkingFolder)
            {
                url += "&useworkingfolder=true";
            }
            string datasetPath = GetSupplierDatasetPath(supplierguid);
            // The reserved GUID "SolriTia" selects the main dataset instead of a supplier folder.
            if (supplierguid == "SolriTia")
            {
                datasetPath = GetSolriTiaDatasetPath();
            }
            if (IsFileLockedForWriting(datasetPath))
            {
                throw new Exception("Library metadata file is locked.");
            }
            // Example: a dataset at ...\SupplierData.xml is downloaded to
            // ...\_tmp_SupplierData.xml in the same folder.
            string tempPath = Path.Combine(Path.GetDirectoryName(datasetPath), "_tmp_" + Path.GetFileName(datasetPath));
            if (!new FileDownloader(SolriTiaVersion.GetVersionString()).DownloadFile(url, tempPath, storeVersionOnServer, userguid, progressBar, "") || !File.Exists(tempPath))
            {
                throw new Exception("Library metadata download was unsuccessful");
            }
            SupplierDataset downloaded = new SupplierDataset();
            ReadXmlExtension.SafeReadXml(downloaded, tempPath, ReadXmlExtension.Mode.CATCH_SILENT);
            foreach (SupplierDataset.FilesRow filerow in downloaded.Files)
            {
                // Paths come from the downloaded dataset, so the check covers the files the new
                // version will use, resolved with its own Supplier row and folder tree.
                string filePath = GetFullFilePathOnDisk(downloaded, filerow.GUID);
                if (IsFileLockedForWriting(filePath))
                {
                    DownloadSupplierDatabaseException.ECause cause = DownloadSupplierDatabaseException.ECause.LockedFile;
                    string extension = Path.GetExtension(filePath);
                    // .dll and .brx files get LockedDllFile, which callers can also read through
                    // its RestartSoftware alias.
                    if (extension == ".dll" || extension == ".brx")
                    {
                        cause = DownloadSupplierDatabaseException.ECause.LockedDllFile;
                    }
                    throw new DownloadSupplierDatabaseException("File " + Path.GetFileName(filePath) + " is locked.", cause);
                }
            }
            // Copy with overwrite replaces the live dataset only after all checks have passed; the
            // temporary file is removed afterward.
            File.Copy(tempPath, datasetPath, true);
            File.Delete(tempPath);
        }

        /// <summary>
        /// Unlike the checked variant, this downloads straight onto the dataset path with no lock
        /// checks. Returns false when no endpoint is configured. It returns true only if
        /// FileDownloader reports success and the file exists afterward.
        /// </summary>
        public static bool GetDatabaseFile(string supplierguid, string suppliername, bool useWorkingFolder = false, bool storeVersionOnServer = false, string userguid = "", object progressBar = null, string tempPath = "")
        {
            string address = GetWebAddress(WebMethods.GetDatabase);
            if (address == "")
            {
                return false;
            }
            string url = address + "?supplierguid=" + supplierguid;
            if (useWorkingFolder)
            {
                url += "&useworkingfolder=true";
            }
            string datasetPath = GetSupplierDatasetPath(supplierguid);
            if (supplierguid == "SolriTia")
            {
                datasetPath = GetSolriTiaDatasetPath();
            }
            return new FileDownloader(SolriTiaVersion.GetVersionString()).DownloadFile(url, datasetPath, storeVersionOnServer, userguid, progressBar, tempPath) && File.Exists(datasetPath);
        }

        public static string GetCommonDocumentsFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        }

        /// <summary>
        /// Returns the first resolved address of the fixed server host as text. It tries
        /// GetHostAddresses if GetHostEntry fails, and returns "" if both fail.
        /// </summary>
        public static string GetSolriTiaServerIP()
        {
            try
            {
                return System.Net.Dns.GetHostEntry("www.solritia.example").AddressList[0].ToString();
            }
            catch
            {
                try
                {
                    return System.Net.Dns.GetHostAddresses("www.solritia.example")[0].ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Fetches the addresses file over HTTPS from the fixed host into GetAddressesFilePath, and
        /// returns FileDownloader's result. IsInTestMode selects the alternate test file name.
        /// </summary>
        public static bool GetAddressFile()
        {
            string host = "www.solritia.example";
            string fileName = "Addresses.xml";
            if (IsInTestMode)
            {
                fileName = "Addressestest.xml";
            }
            string url = "https://" + host + "/" + fileName;
            string addressesFilePath = GetAddressesFilePath();
            return new FileDownloader(SolriTiaVersion.GetVersionString()).DownloadFileDirectly(url, addressesFilePath);
        }

        /// <summary>
        /// Reads the endpoint URL for method from the local addresses XML, downloading the file
        /// first only if it is missing. Returns "" when the download fails or when the addresses
        /// root or the child named after the enum member is absent. A malformed file makes Load
        /// throw to the caller.
        /// </summary>
        public static string GetWebAddress(WebMethods method)
        {
            string addressesFilePath = GetAddressesFilePath();
            if (!File.Exists(addressesFilePath) && !GetAddressFile())
            {
                return "";
            }

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // A null XmlResolver keeps Load from fetching external DTDs or entities referenced by
            // the file.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(addressesFilePath);
            System.Xml.XmlElement xmlElement = (System.Xml.XmlElement)xmlDoc.SelectSingleNode("addresses");
            if (xmlElement == null)
            {
                return "";
            }
            System.Xml.XmlElement xmlAddressElement = (System.Xml.XmlElement)xmlElement.SelectSingleNode(method.ToString());
            if (xmlAddressElement == null)
            {
                return "";
            }
            return xmlAddressElement.InnerText;
        }

        /// <summary>
        /// Uses the given dataset, or loads the main dataset from disk when none is given. The
        /// first Singles row holds the page columns, and any missing piece yields the default
        /// address.
        /// </summary>
        public static string GetSolriTiaPageURL(SolriTiaDataset solritiadataset, PageURLs pageurl)
        {
            if (solritiadataset == null)
            {
                string solriTiaDatasetPath = GetSolriTiaDatasetPath();
                if (File.Exists(solriTiaDatasetPath))
                {
                    solritiadataset = new SolriTiaDataset();
                    ReadXmlExtension.SafeReadXml(solritiadataset, solriTiaDatasetPath, ReadXmlExtension.Mode.CATCH_SILENT);
                }
                else
                {
                    return _defaultURL;
                }
            }

            if (solritiadataset.Singles.Count == 0)
            {
                return _defaultURL;
            }
            SolriTiaDataset.SinglesRow single = solritiadataset.Singles.First();
            switch (pageurl)
            {
                case PageURLs.URLTroubleshooting:
                    if (single.IsURLTroubleshootingNull()) return _defaultURL;
                    return single.URLTroubleshooting;

                case PageURLs.URLPrivacyPolicy:
                    if (single.IsURLPrivacyPolicyNull()) return _defaultURL;
                    return single.URLPrivacyPolicy;

                default:
                    return _defaultURL;


            }
        }

        #region Parameter helpers

        /// <summary>
        /// Example: "Width (mm)" becomes "Width__mm_", each space and parenthesis turned into one
        /// underscore.
        /// </summary>
        public static string ModifyParameterName(string parametername)
        {
            return parametername.Replace(" ", "_").Replace("(", "_").Replace(")", "_");
        }

        /// <summary>
        /// Replaces each listed punctuation character with one underscore, so the length is
        /// unchanged. Example: "A/B:C" becomes "A_B_C".
        /// </summary>
        public static string ModifyAutoCADBlockName(string blockname)
        {
            return blockname.Replace("/", "_").Replace("\\", "_").Replace("<", "_").Replace(">", "_").Replace("?", "_").Replace("\"", "_").Replace(":", "_").Replace(";", "_").Replace("*", "_").Replace("|", "_").Replace(",", "_").Replace("=", "_").Replace("'","_");
        }    

        #endregion

        /// <summary>
        /// Computes cross-section properties from the first matching attachment that produces 2D
        /// shapes, and writes them into the matching PropertyValueInfo entries in place. Returns ""
        /// on success or when no shapes were found. Otherwise it returns an error message from
        /// shape reading or about a missing attachment file.
        /// </summary>
        public static string SolveAreaProperties(SupplierDataset supplierdataset, Dictionary<string, PropertyValueInfo> allpropertyvalueinfos, List<SupplierDataset.AttachmentsRow> allattachments, string itemguid)
        {
            // Density stays 0 when the item has no material or the material has no density, which
            // makes every mass-per-length result 0.
            double density = 0;
            SupplierDataset.ItemsRow prdrow = supplierdataset.Items.FindByGUID(itemguid);
            if (prdrow == null)
            {
                return "item not found";
            }
            if (!prdrow.IsMaterialGUIDNull())
            {
                SupplierDataset.MaterialsRow materialrow = supplierdataset.Materials.FindByGUID(prdrow.MaterialGUID);
                if (materialrow != null)
                {
                    if (!materialrow.IsDensityNull())
                    {
                        density = materialrow.Density;
                    }
                }
            }  
            
            List<SupplierDataset.AttachmentsRow> profileorsketchattachments = new List<SupplierDataset.AttachmentsRow>();
            foreach (SupplierDataset.AttachmentsRow arow in allattachments)
            {
                // Only attachments with these two FileTypeGUID values are read for shapes; the
                // others are ignored.
                if (arow.FileTypeGUID == "Filetype_csharp" || arow.FileTypeGUID == "Filetype_vb")
                {
                    profileorsketchattachments.Add(arow);
                }
            }

            // Each property with a name and a non-null FinalValue is passed to the reader as a
            // variable, plus the item name under __ITEMNAME__. Add throws if two entries share a
            // PropertyName or if a property is itself named __ITEMNAME__.
            Dictionary<string, object> vardefine = new Dictionary<string, object>();
            foreach (PropertyValueInfo pr in allpropertyvalueinfos.Values)
            {
                if (pr.PropertyName != "" && pr.FinalValue != null)
                {
                    vardefine.Add(pr.PropertyName, pr.FinalValue);
                }
            }
            vardefine.Add("__ITEMNAME__", prdrow.Name);

            List<Shape2D> shapes = null;
            foreach (SupplierDataset.AttachmentsRow arow in profileorsketchattachments)
            {
                string attachmentpath = GetFullFilePathOnDisk(supplierdataset, arow.FileGUID);
                if (File.Exists(attachmentpath))
                {
                    // The signing requirement of the dataset's first supplier is passed to the
                    // reader. A missing Supplier row gives a null GUID, for which
                    // SupplierRequiresSigning returns false.
                    var requiresSigning = SupplierRequiresSigning(supplierdataset.Supplier.FirstOrDefault()?.GUID);
                    FileInfo fi = new FileInfo(attachmentpath);
                    string filename = Path.GetFileNameWithoutExtension(attachmentpath);
                    DirectoryInfo cpath = fi.Directory;
                    List<Shape2D> sh = null;
                    List<DrawingPrimitiveBase> dp = null;
                    string extrusion = "";

                    string retstr = CrossSection.ReadShapesAndDrawingPrimitives(filename, cpath.FullName, vardefine, false, true, null, requiresSigning, out sh, out dp, out extrusion);
                    // A non-empty message from reading stops the whole computation and is returned
                    // as is; later attachments are not tried.
                    if (retstr != "")
                    {
                        return retstr;
                    }
                    // The first attachment that yields at least one shape is used; attachments
                    // that yield none are passed over.
                    if (sh != null && sh.Count > 0)
                    {
                        shapes = sh;
                        break;
                    }
                }
                else
                {
                    return "File '" + attachmentpath + "' not found";
                }
            }

            if (shapes != null)
            {
                CrossSection cross = new CrossSection();
                cross.Shapes = shapes;
                cross.SolveAreaProperties(true, true, true);
                foreach (PropertyValueInfo pr in allpropertyvalueinfos.Values)
                {
                    // Names are matched exactly and case-sensitively, so "Iy" and "iy" receive
                    // different values. Properties with other names keep their FinalValue.
                    switch (pr.PropertyName)
                    {
                        case "A":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Area);
                            break;
                        case "Iy":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Iy);
                            break;
                        case "Iz":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Iz);
                            break;
                        case "iy":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.RadY);
                            break;
                        case "iz":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.RadZ);
                            break;
                        case "Iη":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.I1);
                            break;
                        case "Iζ":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.I2);
                            break;
                        case "iη":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Rad1);
                            break;
                        case "iζ":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Rad2);
                            break;
                        case "Ip":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Ip);
                            break;
                        case "Iyz":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Iyz);
                            break;
                        case "ey":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.CenterOfGravity.x);
                            break;
                        case "ez":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.CenterOfGravity.y);
                            break;
                        case "tan(α)":
                            pr.FinalValue = getValueWithDecimalPlaces(Math.Tan(cross.Theta));
                            break;
                        case "Wy":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Wy);
                            break;
                        case "Wz":
                            pr.FinalValue = getValueWithDecimalPlaces(cross.Wz);
                            break;
                    }
                    // This check runs after the switch and overrides any name match. Example: area
                    // 2000 and density 7850 give 2000 / 1000000 * 7850 = 15.7, written as "15.7".
                    if (pr.UnitGUID == "unit_kgperm")
                    {
                        pr.FinalValue = getValueWithDecimalPlaces((cross.Area / 1000000) * density);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Rounds by magnitude: under 10 to three decimals, under 100 to two, under 1000 to one,
        /// otherwise to a whole number; negative values take three decimals. Example: 3.14159
        /// becomes 3141.59, rounded to 3142, then 3.142, and 1234.6 gives 1235. Convert.ToInt64
        /// rounds halves to even, NaN and infinity give "", and ToString uses the current culture's
        /// decimal separator.
        /// </summary>
        private static string getValueWithDecimalPlaces(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return "";
            }
            if (value < 10)
            {
                double val = Convert.ToInt64(value * 1000) / 1000.0;
                return val.ToString();
            }
            if (value < 100)
            {
                double v = Convert.ToInt64(value * 100) / 100.0;
                return v.ToString();
            }
            if (value < 1000)
            {
                return (Convert.ToInt64(value * 10) / 10.0).ToString();
            }
            return Convert.ToInt64(value).ToString();
        }

        #region Get File and Folder paths

        /// <summary>
        /// Extracts each file entry of the archive into outFolder, recreating directories from
        /// entry names. A progress object implementing FormHackWrapperInterface is ticked once per
        /// entry, directories included. A cancel request closes it and throws. Entries whose
        /// resolved path falls outside the output folder are skipped.
        /// </summary>
        public static void ExtractZipFile(string archiveFilename, string outFolder, object progressBar)
        {
            FormHackWrapperInterface pbWhacko = progressBar as FormHackWrapperInterface;

            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilename);
                zf = new ZipFile(fs);
                // The separator is appended so the prefix test below cannot accept a sibling
                // folder whose name merely starts the same, such as out2 for out.
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(outFolder) ? "." : outFolder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }
                int counter = 0;
                foreach (ZipEntry zipEntry in zf)
                {
                    if (pbWhacko != null)
                    {
                        // counter is passed before it is incremented, so the first tick reports 0
                        // of zf.Count.
                        pbWhacko.tick(counter++, zf.Count, false, true);
                        if (pbWhacko.cancelled)
                        {
                            pbWhacko.close();
                            throw new Exception("Unzip Cancelled");
                        }
                    }
                    if (!zipEntry.IsFile)
                        continue; // Ignore directories
                    String entryFileName = zipEntry.Name;

                    // With an empty outFolder, Path.Combine yields the bare entry name, which
                    // resolves against the current directory, matching the "." base used above.
                    String fullZipToPath = Path.Combine(outFolder, entryFileName);
                    if (!Path.GetFullPath(fullZipToPath).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                        continue; // Ignore entries that would land outside the output folder

                    byte[] buffer = new byte[4096];

                    Stream zipStream = zf.GetInputStream(zipEntry);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // A root-level entry of an empty outFolder has no directory part, and
                    // CreateDirectory would throw on an empty string.
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks. This is just as fast as unpacking
                    // to a buffer the full size of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }
        #endregion

        /// <summary>
        /// Roaming application data folder, unlike GetUserLocalFolderPath, which uses local
        /// application data.
        /// </summary>
        public static string GetLogFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolriTia", "SolriTia", "logs");
        }

        /// <summary>
        /// Prefix for log file names; this flag keeps material logs and item logs apart.
        /// </summary>
        public static string GetLogFileNameBase(bool materials)
        {
            if (!materials)
            {
                return "LOG_ITEM";
            }
            return "LOG_MATERIAL";
        }

        /// <summary>
        /// Encodes the bundled template logo as a Base64 PNG string; the using block disposes the
        /// image after encoding. A missing file makes Image.FromFile throw to the caller.
        /// </summary>
        public static string MylibLogoAsString()
        {
            using (Image logo = Image.FromFile(Path.Combine(GetSolriTiaWebUIFolderPath(), "resources", "MyLibTemplateFiles", "Files", "logo32.png")))
            {
                return CommonHelpers.ImageToBase64String(logo, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// Shared template Files folder inside the web UI resources. It is the same for every
        /// supplier and is not checked for existence here.
        /// </summary>
        public static string getMyLibTemplateFiles()
        {
            return Path.Combine(GetSolriTiaWebUIFolderPath(), "resources", "MyLibTemplateFiles", "Files");
        }

        /// <summary>
        /// SingleOrDefault returns null when the row with this fixed GUID is absent and throws if
        /// it appears more than once.
        /// </summary>
        public static SolriTiaDataset.SuppliersRow MyLibSolriTiaData(SolriTiaDataset solritiadata)
        {
            return solritiadata.Suppliers.SingleOrDefault(x => x.GUID.Equals("SolriTia_MyLibrary"));
        }

        /// <summary>
        /// Keeps a .bak copy, overwriting any earlier one, before deleting the profile file.
        /// IOExceptions are swallowed, while other exception types reach the caller.
        /// </summary>
        public static void RemoveUserDataFile()
        {
            try
            {
                if (!File.Exists(GetUserDataFilePath()))
                {
                    return;
                }
                string backupPath = GetUserDataFilePath() + ".bak";
                File.Copy(GetUserDataFilePath(), backupPath, true);
                File.Delete(GetUserDataFilePath());
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Depth-first search for the first item under a category. Direct child items are checked
        /// first, in Index order. Only if there are none does it try each child category in Index
        /// order, returning the first item found. A category listed as its own child is skipped,
        /// and null is returned when the subtree holds no items.
        /// </summary>
        public static SupplierDataset.ItemsRow GetFirstChildItem(string categoryguid, SupplierDataset supplierdataset)
        {
            IOrderedEnumerable<SupplierDataset.ItemsRow> items = supplierdataset.Items.Where(i => i.ParentCategoryGUID == categoryguid).OrderBy(i => i.Index);
            if (items.Count() > 0)
            {
                return items.First();
            }
            IOrderedEnumerable<SupplierDataset.CategoriesRow> categories = supplierdataset.Categories.Where(c => c.ParentCategoryGUID == categoryguid).OrderBy(c => c.Index);
            if (categories.Count() > 0)
            {
                foreach (SupplierDataset.CategoriesRow category in categories)
                {
                    if (category.GUID != categoryguid)
                    {
                        SupplierDataset.ItemsRow item = GetFirstChildItem(category.GUID, supplierdataset);
                        if (item != null)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The fixed BuildUp supplier counts as enabled without a file check. Other suppliers are
        /// enabled when BuildUp\DefaultConfigurations.xml exists in their Files folder, which may
        /// be the template fallback. Results are cached per GUID; an exception gives false without
        /// caching.
        /// </summary>
        public static bool IsBuildUpEnabledSupplier(string supplierGuid)
        {
            if (supplierGuid == SystemExtension.BuildUpSupplierGUID)
            {
                return true;
            }
            try
            {
                if (_buildUpEnabledSuppliers == null)
                {
                    _buildUpEnabledSuppliers = new Dictionary<string, bool>();
                }
                if (_buildUpEnabledSuppliers.ContainsKey(supplierGuid))
                {
                    return _buildUpEnabledSuppliers[supplierGuid];
                }
                bool enabled = File.Exists(Path.Combine(GetSupplierFilesPath(supplierGuid), "BuildUp", "DefaultConfigurations.xml"));
                _buildUpEnabledSuppliers[supplierGuid] = enabled;
                return enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Picks the extension file for a CAD version from the BuildUp dataset's rows with that
        /// fixed name. Rows are sorted by SoftwareVersion, and the last one not above the requested
        /// version wins. Example: rows 2019, 2021 and 2023 with CADVersion "2022" pick 2021. An
        /// unparseable version counts as 2018, and null is returned when no row qualifies or
        /// anything fails.
        /// </summary>
        public static string GetBuildUpRevitExtensionPath(string CADVersion)
        {
            string extensionPath = null;
            try
            {
                decimal version = 2018m;
                try
                {
                    version = Convert.ToDecimal(CADVersion, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                }
                SupplierDataset buildUpDataset = new SupplierDataset();
                string datasetPath = GetSupplierDatasetPath(SystemExtension.BuildUpSupplierGUID);
                ReadXmlExtension.SafeReadXml(buildUpDataset, datasetPath, ReadXmlExtension.Mode.CATCH_SILENT);
                string fileguid = null;
                foreach (SupplierDataset.CADExtensionsRow extension in buildUpDataset.CADExtensions.Where(x => x.Name == "BuildUpExtensionForRevit").ToList().OrderBy(x => x.SoftwareVersion))
                {
                    if (!extension.IsSoftwareVersionNull() && extension.SoftwareVersion <= version)
                    {
                        fileguid = extension.FileGUID;
                    }
                }
                if (fileguid != null)
                {
                    extensionPath = GetFullFilePathOnDisk(buildUpDataset, fileguid);
                }
            }
            catch (Exception)
            {
            }
            return extensionPath;
        }

        /// <summary>
        /// After mapping an external GUID, reads CADPlatformsUpdateEnabled from the item row, or
        /// from a category row when no item matches, and tests bit value 4. Example: a mask of 5 (4
        /// + 1) gives true, and 3 gives false. A null mask or an unknown GUID gives false.
        /// </summary>
        public static bool IsRevitUpdateEnabledForItem(SupplierDataset dataset, string supplierGuid, string itemGuid)
        {
            SystemExtension.MapExternalGuid(supplierGuid, dataset, ref itemGuid);
            string guid = itemGuid;
            SupplierDataset.ItemsRow itemrow = dataset.Items.FirstOrDefault(x => x.GUID == guid);
            if (itemrow != null)
            {
                if (itemrow.IsCADPlatformsUpdateEnabledNull())
                {
                    return false;
                }
                return (itemrow.CADPlatformsUpdateEnabled & 4) != 0;
            }
            SupplierDataset.CategoriesRow catrow = dataset.Categories.FirstOrDefault(x => x.GUID == guid);
            if (catrow != null)
            {
                if (catrow.IsCADPlatformsUpdateEnabledNull())
                {
                    return false;
                }
                return (catrow.CADPlatformsUpdateEnabled & 4) != 0;
            }
            return false;
        }

        /// <summary>
        /// Reads InstalledPlatforms.txt in the supplier's data folder, without the working-folder
        /// level. Returns the first space-separated word of each line that does not end in "true";
        /// for example, "Platform false" adds "Platform". A missing or unreadable file gives an
        /// empty list.
        /// </summary>
        public static List<string> GetExcludedPlatforms(string supplierGUID)
        {
            List<string> excluded = new List<string>();
            try
            {
                string platformsPath = FileHelpers.PathCombine(GetDataFolderPath(), "Suppliers\\" + supplierGUID + "\\InstalledPlatforms.txt");
                if (File.Exists(platformsPath))
                {
                    foreach (string line in File.ReadLines(platformsPath))
                    {
                        if (!line.EndsWith("true"))
                        {
                            excluded.Add(line.Split(' ').First());
                        }
                    }
                }
            }
            catch
            {
            }
            return excluded;
        }

        /// <summary>
        /// Reads the RequiresSigning flag of the supplier row in the main dataset once per GUID and
        /// caches it. Null or empty GUIDs return false without caching, and a missing file or row
        /// caches false. Exceptions are swallowed and give false.
        /// </summary>
        public static bool SupplierRequiresSigning(string supplierGuid)
        {
            bool requiresSigning = false;
            try
            {
                if (!string.IsNullOrEmpty(supplierGuid))
                {
                    if (_supplierGuid2RequiresSigning == null)
                    {
                        _supplierGuid2RequiresSigning = new Dictionary<string, bool>();
                    }
                    if (!_supplierGuid2RequiresSigning.ContainsKey(supplierGuid))
                    {
                        string solriTiaDatasetPath = GetSolriTiaDatasetPath();
                        if (File.Exists(solriTiaDatasetPath))
                        {
                            SolriTiaDataset solritiadataset = new SolriTiaDataset();
                            ReadXmlExtension.SafeReadXml(solritiadataset, solriTiaDatasetPath, ReadXmlExtension.Mode.CATCH_SILENT);
                            SolriTiaDataset.SuppliersRow supplierrow = solritiadataset.Suppliers.FirstOrDefault(x => x.GUID == supplierGuid);
                            if (supplierrow != null)
                            {
                                requiresSigning = !supplierrow.IsRequiresSigningNull() && supplierrow.RequiresSigning;
                            }
                        }
                        _supplierGuid2RequiresSigning[supplierGuid] = requiresSigning;
                    }
                    else
                    {
                        requiresSigning = _supplierGuid2RequiresSigning[supplierGuid];
                    }
                }
            }
            catch (Exception)
            {
            }
            return requiresSigning;
        }

        /// <summary>
        /// Returns without checking when the supplier does not require signing. Otherwise, a
        /// verification failure from AuthenticodeTools is shown in a message box when verbose is
        /// true. It is then rethrown with throw;, which keeps the original stack trace, so callers
        /// must still handle it.
        /// </summary>
        public static void VerifyFileCertificate(string filePath, string supplierGuid, bool verbose = false)
        {
            try
            {
                if (!SupplierRequiresSigning(supplierGuid))
                {
                    return;
                }
                AuthenticodeTools.VerifyFileCertificate(filePath, false);
            }
            catch (Exception ex)
            {
                if (verbose)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                throw;
            }
        }
    }

}
