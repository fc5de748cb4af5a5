/*
 * Registers, refreshes and unregisters a user's folder as a library by keeping three XML datasets
 * in step: the folder's own supplier data, the installed-suppliers list and the supplier-name
 * list. AddMyLib and UpdateLibrary both rebuild the folder's supplier data from scratch through
 * writeSupplierData, which walks the folder tree recursively with addFolder, and then store the
 * list row and the name. RemoveMyLib drops the list row and the name row. Each dataset is read
 * fresh from disk, changed in memory and written back whole, so no state is kept between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ElreRia;
using ProdLib_Common;

namespace MyLibrary
{
    /// <summary>
    /// The reply of a library-manager request: a status and a message (a GUID, a text or a JSON string).
    /// </summary>
    public class ReturnMessage
    {
        /// <summary>
        /// Failures built by error carry the reason text in Message; the exception UpdateLibrary
        /// throws for a missing folder bypasses this type.
        /// </summary>
        public enum ResponseStatus { Success, Error }

        public ResponseStatus Status { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// "My libraries": a folder of the user's own files shown as a supplier library. The folder's
    /// sub-folders become categories and its files items with the file as attachment; the supplier
    /// data is written to the folder's SolriTia.MyLib.Files\SupplierData.xml, the library is listed in
    /// CustomInstalledSuppliersData.xml and named in CustomSolriTiaData.xml. Pages and pictures come
    /// from the shared template files (Helpers.getMyLibTemplateFiles).
    /// </summary>
    public class MyLib
    {
        private const string HtmlFolderName = "html";
        private const string HtmlFileName = "__newUI__.html";

        /// <summary>
        /// Lists the folder as a new library. The supplier GUID is the given one, else the one already
        /// written in the folder, else a new one. A folder that is listed already is refused. Message
        /// is the new list row's GUID.
        /// </summary>
        public ReturnMessage AddMyLib(string path, string name, bool useCentralizedDataPath, string supplierGUID, bool updateIfListed)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return error("Folder not found: " + path);
            // Normalising to a full path without a trailing separator makes the duplicate check
            // and the stored CustomLibraryPath comparable, so "C:\Libs\Mine\" and "C:\Libs\Mine"
            // count as one folder.
            string fullpath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);

            string listpath = Helpers.GetCustomInstalledSuppliersDatasetPath();
            InstalledSuppliersDataset installed = readInstalled(listpath);
            // Rows without a path are skipped, and samePath compares paths ignoring case.
            if (installed.InstalledSuppliers.Any(r => !r.IsCustomLibraryPathNull() && samePath(r.CustomLibraryPath, fullpath)))
                return error("This folder is already a library: " + fullpath);

            // This fallback order lets a folder that was a library before keep its supplier GUID,
            // so rowGUID produces the same row GUIDs as last time.
            if (string.IsNullOrEmpty(supplierGUID))
                supplierGUID = Helpers.MyLibSupplierDataGuidFromPath(fullpath);
            if (string.IsNullOrEmpty(supplierGUID))
                supplierGUID = Helpers.CreateGUID();
            if (string.IsNullOrEmpty(name))
                name = Path.GetFileName(fullpath);

            // The supplier data is written before the list row is added, so if writing it throws,
            // the list file is left unchanged.
            writeSupplierData(fullpath, supplierGUID, name);

            InstalledSuppliersDataset.InstalledSuppliersRow row = installed.InstalledSuppliers.NewInstalledSuppliersRow();
            // The list row gets its own GUID, separate from the supplier GUID; this is the one
            // returned, and UpdateLibrary and RemoveMyLib accept either.
            row.GUID = Helpers.CreateGUID();
            row.SupplierGUID = supplierGUID;
            row.CustomLibraryPath = fullpath;
            row.IsNewUI = true;
            installed.InstalledSuppliers.Rows.Add(row);
            // The list's folder is created on first use, because readInstalled returns an empty
            // dataset when the file does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(listpath));
            installed.WriteXml(listpath);

            setSupplierName(Helpers.GetCustomSolriTiaDatasetPath(), supplierGUID, name);
            return new ReturnMessage() { Status = ReturnMessage.ResponseStatus.Success, Message = row.GUID };
        }

        /// <summary>
        /// Reads the library's folder again and rewrites its supplier data. guid is the list row's GUID
        /// or the supplier's; an empty name keeps the name the library has. A folder that does not exist
        /// throws DirectoryNotFoundException.
        /// </summary>
        public ReturnMessage UpdateLibrary(string name, string path, string guid)
        {
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("Library folder not found: " + path);
            string fullpath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);

            string listpath = Helpers.GetCustomInstalledSuppliersDatasetPath();
            InstalledSuppliersDataset installed = readInstalled(listpath);
            // The first row whose own GUID or supplier GUID equals guid is used; if none matches,
            // guid itself is taken as the supplier GUID, so an unlisted folder is still rewritten.
            InstalledSuppliersDataset.InstalledSuppliersRow listed = installed.InstalledSuppliers.FirstOrDefault(r => r.GUID == guid || (!r.IsSupplierGUIDNull() && r.SupplierGUID == guid));
            string supplierGUID = listed != null ? listed.SupplierGUID : guid;

            if (string.IsNullOrEmpty(name))
                name = currentName(fullpath, supplierGUID);

            writeSupplierData(fullpath, supplierGUID, name);

            // The list file is rewritten only when the stored path is missing or differs from the
            // normalised one (an exact, case-sensitive comparison), for example after the folder
            // has moved.
            if (listed != null && (listed.IsCustomLibraryPathNull() || listed.CustomLibraryPath != fullpath))
            {
                listed.CustomLibraryPath = fullpath;
                installed.WriteXml(listpath);
            }
            setSupplierName(Helpers.GetCustomSolriTiaDatasetPath(), supplierGUID, name);
            return new ReturnMessage() { Status = ReturnMessage.ResponseStatus.Success, Message = supplierGUID };
        }

        /// <summary>
        /// Takes the library off the lists (guid is the list row's GUID or the supplier's); the folder
        /// and its files stay as they are.
        /// </summary>
        public ReturnMessage RemoveMyLib(string guid)
        {
            string listpath = Helpers.GetCustomInstalledSuppliersDatasetPath();
            InstalledSuppliersDataset installed = readInstalled(listpath);
            InstalledSuppliersDataset.InstalledSuppliersRow listed = installed.InstalledSuppliers.FirstOrDefault(r => r.GUID == guid || (!r.IsSupplierGUIDNull() && r.SupplierGUID == guid));
            if (listed == null)
                return error("Library not found: " + guid);

            // The supplier GUID is read from the row before the row is removed, and is then used
            // to find the name row.
            string supplierGUID = listed.SupplierGUID;
            installed.InstalledSuppliers.Rows.Remove(listed);
            installed.WriteXml(listpath);

            string supplierspath = Helpers.GetCustomSolriTiaDatasetPath();
            // A missing name file means there is no name row to remove, so nothing is written.
            if (File.Exists(supplierspath))
            {
                SolriTiaDataset suppliers = new SolriTiaDataset();
                suppliers.SafeReadXml(supplierspath, ReadXmlExtension.Mode.CATCH_SILENT);
                SolriTiaDataset.SuppliersRow supplier = suppliers.Suppliers.FirstOrDefault(s => s.GUID == supplierGUID);
                if (supplier != null)
                {
                    suppliers.Suppliers.Rows.Remove(supplier);
                    suppliers.WriteXml(supplierspath);
                }
            }
            return new ReturnMessage() { Status = ReturnMessage.ResponseStatus.Success, Message = supplierGUID };
        }

        private static ReturnMessage error(string message)
        {
            return new ReturnMessage() { Status = ReturnMessage.ResponseStatus.Error, Message = message };
        }

        private static bool samePath(string a, string b)
        {
            // Only a is trimmed, because callers pass b already normalised while a comes from a
            // stored row.
            return string.Equals(a.TrimEnd(Path.DirectorySeparatorChar), b, StringComparison.OrdinalIgnoreCase);
        }

        private static InstalledSuppliersDataset readInstalled(string listpath)
        {
            InstalledSuppliersDataset installed = new InstalledSuppliersDataset();
            if (File.Exists(listpath))
                installed.SafeReadXml(listpath, ReadXmlExtension.Mode.CATCH_SILENT);
            return installed;
        }

        /// <summary>
        /// Adds the name row if the GUID is not present and renames it otherwise, then writes the
        /// whole name file back.
        /// </summary>
        private static void setSupplierName(string supplierspath, string supplierGUID, string name)
        {
            SolriTiaDataset suppliers = new SolriTiaDataset();
            if (File.Exists(supplierspath))
                suppliers.SafeReadXml(supplierspath, ReadXmlExtension.Mode.CATCH_SILENT);
            SolriTiaDataset.SuppliersRow supplier = suppliers.Suppliers.FirstOrDefault(s => s.GUID == supplierGUID);
            if (supplier == null)
            {
                supplier = suppliers.Suppliers.NewSuppliersRow();
                supplier.GUID = supplierGUID;
                supplier.Name = name;
                suppliers.Suppliers.Rows.Add(supplier);
            }
            else
            {
                supplier.Name = name;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(supplierspath));
            suppliers.WriteXml(supplierspath);
        }

        private static string supplierDataPath(string libraryPath)
        {
            // The data lives in a sub-folder of the library; addFolder skips that sub-folder, so
            // it never appears as a category.
            return Path.Combine(libraryPath, Helpers.MyLibFTemplateFolderName, "SupplierData.xml");
        }

        private static string currentName(string libraryPath, string supplierGUID)
        {
            SupplierDataset current = new SupplierDataset();
            string datapath = supplierDataPath(libraryPath);
            // The stored name is kept only when it belongs to this supplier GUID and is not empty;
            // otherwise the folder's own name is used.
            if (File.Exists(datapath) && current.SafeReadXml(datapath, ReadXmlExtension.Mode.CATCH_SILENT))
            {
                SupplierDataset.SupplierRow supplier = current.Supplier.FirstOrDefault(s => s.GUID == supplierGUID);
                if (supplier != null && !supplier.IsNameNull() && supplier.Name != "")
                    return supplier.Name;
            }
            return Path.GetFileName(libraryPath);
        }

        /// <summary>
        /// A row's GUID is made from the supplier and the file's place in the folder, so it stays the
        /// same each time the folder is read again.
        /// </summary>
        private static string rowGUID(string supplierGUID, string relativePath)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Backslashes become slashes, so "Mine\Sub\a.pdf" and "Mine/Sub/a.pdf" hash alike,
                // and "|" separates the GUID from the path. MD5's 16 bytes fill a Guid exactly,
                // and "N" prints it as 32 hex digits without hyphens.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(supplierGUID + "|" + relativePath.Replace('\\', '/')))).ToString("N");
            }
        }

        private static void writeSupplierData(string libraryPath, string supplierGUID, string name)
        {
            SupplierDataset ds = new SupplierDataset();

            // The page: the template's html\__newUI__.html, found through the template Files folder.
            SupplierDataset.FoldersRow htmlfolder = ds.Folders.NewFoldersRow();
            // The ":" prefix keeps the page rows' hash inputs apart from folder paths, which begin
            // with the library folder's name.
            htmlfolder.GUID = rowGUID(supplierGUID, ":" + HtmlFolderName);
            htmlfolder.Name = HtmlFolderName;
            ds.Folders.Rows.Add(htmlfolder);
            SupplierDataset.FilesRow htmlfile = ds.Files.NewFilesRow();
            htmlfile.GUID = rowGUID(supplierGUID, ":" + HtmlFolderName + "/" + HtmlFileName);
            htmlfile.Filename = HtmlFileName;
            htmlfile.FolderGUID = htmlfolder.GUID;
            ds.Files.Rows.Add(htmlfile);

            SupplierDataset.SupplierRow supplier = ds.Supplier.NewSupplierRow();
            supplier.GUID = supplierGUID;
            supplier.Name = name;
            // The supplier points at the page file row, which has no MD5Hash, unlike the rows made
            // for files in the folder.
            supplier.HTMLFileGUID = htmlfile.GUID;
            ds.Supplier.Rows.Add(supplier);

            // The library folder itself is the top folder and category, so the files' relative paths
            // start with its name (Helpers.GetFullFilePathOnDisk looks them up beside the library).
            string rootname = Path.GetFileName(libraryPath);
            // The root is added with no parent folder, no parent category and index 0; every other
            // folder and category hangs below it.
            addFolder(ds, supplierGUID, libraryPath, rootname, null, null, 0);

            string datapath = supplierDataPath(libraryPath);
            Directory.CreateDirectory(Path.GetDirectoryName(datapath));
            // The file is rewritten whole, so items whose files have left the folder drop out,
            // while unchanged files keep their GUIDs.
            ds.WriteXml(datapath);
        }

        /// <summary>
        /// Recursive: each call adds one folder row and one category row for folderPath, then its
        /// files, then calls itself for each kept sub-folder. index is the category's position
        /// among its siblings.
        /// </summary>
        private static void addFolder(SupplierDataset ds, string supplierGUID, string folderPath, string relativePath, string parentFolderGUID, string parentCategoryGUID, int index)
        {
            SupplierDataset.FoldersRow folder = ds.Folders.NewFoldersRow();
            folder.GUID = rowGUID(supplierGUID, relativePath);
            folder.Name = Path.GetFileName(folderPath);
            if (parentFolderGUID != null)
                folder.ParentFolderGUID = parentFolderGUID;
            ds.Folders.Rows.Add(folder);

            SupplierDataset.CategoriesRow category = ds.Categories.NewCategoriesRow();
            // The "category:", "item:" and "attachment:" prefixes give each row type built from
            // the same path its own GUID.
            category.GUID = rowGUID(supplierGUID, "category:" + relativePath);
            category.Name = folder.Name;
            category.Index = index;
            if (parentCategoryGUID != null)
                category.ParentCategoryGUID = parentCategoryGUID;
            ds.Categories.Rows.Add(category);

            int itemindex = 0;
            // Sorting by name, ignoring case, gives items a stable Index, so "a.pdf" and "B.dwg"
            // get 0 and 1. Dot-files are skipped before itemindex grows, so they leave no gap.
            foreach (string file in Directory.GetFiles(folderPath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                string filename = Path.GetFileName(file);
                if (filename.StartsWith("."))
                    continue;
                string filerelative = relativePath + "/" + filename;

                SupplierDataset.FilesRow filerow = ds.Files.NewFilesRow();
                filerow.GUID = rowGUID(supplierGUID, filerelative);
                filerow.Filename = filename;
                filerow.FolderGUID = folder.GUID;
                // Each file's content is read here to record its hash, so a full rebuild reads
                // every file in the tree.
                filerow.MD5Hash = FileHelpers.GetMD5HashFromFile(file);
                ds.Files.Rows.Add(filerow);

                SupplierDataset.ItemsRow item = ds.Items.NewItemsRow();
                item.GUID = rowGUID(supplierGUID, "item:" + filerelative);
                item.Name = Path.GetFileNameWithoutExtension(filename);
                item.ParentCategoryGUID = category.GUID;
                item.Index = itemindex;
                ds.Items.Rows.Add(item);

                SupplierDataset.AttachmentsRow attachment = ds.Attachments.NewAttachmentsRow();
                attachment.GUID = rowGUID(supplierGUID, "attachment:" + filerelative);
                attachment.ParentGUID = item.GUID;
                attachment.FileGUID = filerow.GUID;
                // The type is built from the lower-cased extension: "Plan.PDF" gives
                // "Filetype_pdf", and a file with no extension gives "Filetype_".
                attachment.FileTypeGUID = "Filetype_" + Path.GetExtension(filename).TrimStart('.').ToLowerInvariant();
                attachment.Index = 0;
                ds.Attachments.Rows.Add(attachment);
                itemindex++;
            }

            int subindex = 0;
            foreach (string sub in Directory.GetDirectories(folderPath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                string subname = Path.GetFileName(sub);
                // The data folder and dot-folders are skipped, and subindex grows only for folders
                // that are kept, so sibling categories are numbered 0, 1, 2 without gaps.
                if (subname == Helpers.MyLibFTemplateFolderName || subname.StartsWith("."))
                    continue;
                addFolder(ds, supplierGUID, sub, relativePath + "/" + subname, folder.GUID, category.GUID, subindex++);
            }
        }
    }
}
