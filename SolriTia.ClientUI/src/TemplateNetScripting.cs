/*
 * Bridges an HTML supplier-library page and the desktop client. It reads a supplier's in-memory
 * datasets and returns items, categories, properties and attachment alternatives to the page as
 * JSON. Page actions become ActionInformation messages queued for the owning window.
 * setSupplierGUID, or SupplierScope for one call, must run first, because it loads the datasets,
 * web root and owner window GUID that the other methods read. getSupplierItem, getSupplierCategory
 * and CreateAlternatives overwrite the shared _propertyValuesWithInfos, and
 * GetModifiedPropertyValues then merges it with the user's edits. CreateAlternatives filters
 * attachments, builds and orders Alternative entries, and feeds the list that the poll methods
 * serialize.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ElreRia;
using System.IO;
using System.Security;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using Image = System.Drawing.Image;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using MyLibrary;
using System.Web.Script.Serialization;
using ProdLib.TemplateEngine.Models;
using SolriTia.CADTools;
using ProdLib_Common;
using static ElreRia.Alternative;
using System.Threading.Tasks;

namespace SolriTia.ClientUI
{
    public class TemplateNetScripting
    {
        Random rand = new Random();
        public static double WindowLeft = 0;
        public static double WindowTop = 0;
        public static double WindowWidth = 0;
        public static double WindowHeight = 0;
        /// <summary>
        /// Instance GUID of the supplier window that receives every queued ActionInformation. It
        /// stays null until setSupplierGUID finds a window, so any message queued before then
        /// carries null as its target.
        /// </summary>
        private string _ownerWindowGUID;
        /// <summary>
        /// Host CAD product. It decides which attachments are active, which count as insertable and
        /// which CreateAlternatives pushes to the back. It starts as Unknown when the parameterless
        /// constructor is used.
        /// </summary>
        private ConstsAndEnums.CADSoftware _cadSoftware = ConstsAndEnums.CADSoftware.Unknown;
        /// <summary>
        /// Host version. filterAttachmentsByRules compares it with each attachment's
        /// SoftwareVersion, and the support table compares it with 2018 for Bricscad use of Revit
        /// files.
        /// </summary>
        private decimal _softwareVersion;
        private ElreRia.CADData _caddata;
        private ElreRia.SupplierDataset _supplierdataset;
        private ElreRia.SolriTiaDataset _prodlibdataset;
        private ElreRia.LibrarySettings _librarysettingsdataset;
        private ElreRia.UserSettings _usersettings;
        /// <summary>
        /// Keyed first by item GUID, then by the name that Helpers.ModifyParameterName produces.
        /// Values found here override stored values in GetModifiedPropertyValues and choose the
        /// options of multi-property dropdowns.
        /// </summary>
        private ElreRia.PropertyValues _usereditedpropertyvalues;
        /// <summary>
        /// One serializer is reused for JSON in both directions. MaxJsonLength is set above the
        /// serializer's default, so large category or item payloads pass its length check.
        /// </summary>
        private JavaScriptSerializer js = new JavaScriptSerializer() { MaxJsonLength = 86753090 };
        /// <summary>
        /// Current supplier, used by most lookups and folder paths. setSupplierGUID changes it
        /// together with the datasets, setSimpleSupplierGUID changes only this value, and
        /// SupplierScope changes it for the length of a using block.
        /// </summary>
        private string supplierGUID = null;
        private string nodeGUID = null;
        /// <summary>
        /// Folder on disk that holds the supplier's front-page HTML file. setSupplierGUID sets it,
        /// and it reaches the page as webrootFolder.
        /// </summary>
        private string supplierWebRoot = null;
        private string prodlibDataFolder = Helpers.GetPublicSolritiaDataFolderPath();
        private string selectedModule = null;
        private string moduleCellValue = null;
        /// <summary>
        /// JSON text of the last TemplatePageDefinition given to setPartialPageDefinition. It is
        /// null until the first call.
        /// </summary>
        private string partialPageDefinition = null;
        /// <summary>
        /// Kept apart from supplierGUID. setSupplierGUID and SupplierScope change only
        /// supplierGUID, while the attachment lookups in getSupplierItem2 and getSupplierCategory2
        /// read this field.
        /// </summary>
        private string _supplierGUID = null;
        public bool alternativesReady = false;
        public Dictionary<string, string> supplierCategoriesPropValInfos = null;
        public bool updateMode = false;
        /// <summary>
        /// The poll methods return data only while this id equals alternativeResponseId. With both
        /// at 3 the page gets JSON; with request 4 and response 3 it gets an empty string.
        /// </summary>
        public int alternativeRequestId = -1;
        public int alternativeResponseId = -1;
        /// <summary>
        /// The poll, open and insert methods read this list by position. getCategoryAllAlternatives
        /// appends to it under _alternativesLock.
        /// </summary>
        public List<Alternative> alternatives = new List<Alternative>();
        public enum BoolRequestStatus { True, False, Awaiting, Undefined };
        public BoolRequestStatus libraryUpdateAvailable = BoolRequestStatus.Undefined;
        public BoolRequestStatus softwareUpdateAvailable = BoolRequestStatus.Undefined;
        /// <summary>
        /// JSON cache filled by serializeObj, holding one serialized CategoryTemplate per category
        /// GUID.
        /// </summary>
        public Dictionary<string, string> supplierCategories = new Dictionary<string, string>();
        /// <summary>
        /// Category templates keyed by GUID. getCatChildItemsWithProp pages through their
        /// ChildItems and PropertyValueInfos by position.
        /// </summary>
        public Dictionary<string, CategoryTemplate> supplierCategory = new Dictionary<string, CategoryTemplate>();
        public PropertyValues UserEditedPropertyValues = new PropertyValues();
        /// <summary>
        /// When true, CreateAlternatives replaces each dmd alternative with a single loading
        /// placeholder instead of expanding its generated files.
        /// </summary>
        private bool DMDNotInitialized = false;
        /// <summary>
        /// Property values grouped by property type, for whichever item or category was loaded
        /// last. GetModifiedPropertyValues reads it, so it must be filled for the right GUID before
        /// that call.
        /// </summary>
        public List<List<PropertyValueInfo>> _propertyValuesWithInfos;
        /// <summary>
        /// Guards the appends from worker tasks to alternatives in getCategoryAllAlternatives and
        /// to the ats list in CreateCategoryAllAlternatives.
        /// </summary>
        private readonly object _alternativesLock = new object();

        /// <summary>
        /// Always reports true, so the page can branch on it.
        /// </summary>
        public bool isNewUI()
        {
            return true;
        }

        /// <summary>
        /// Stores the host data and user settings. The supplier dataset, prodlib dataset and owner
        /// window stay null until setSupplierGUID or the dataset setters run, so dataset-reading
        /// methods must not be called before then.
        /// </summary>
        public TemplateNetScripting(ElreRia.CADData caddata, ElreRia.LibrarySettings librarysettingsdataset, ElreRia.PropertyValues usereditedpropertyvalues, ConstsAndEnums.CADSoftware cadSoftware, decimal softwareVersion, ElreRia.UserSettings usersettings)
        {
            this._caddata = caddata;
            this._librarysettingsdataset = librarysettingsdataset;
            this._usereditedpropertyvalues = usereditedpropertyvalues;
            this._cadSoftware = cadSoftware;
            this._softwareVersion = softwareVersion;
            this._usersettings = usersettings;

            this._ownerWindowGUID = null;
            this._supplierdataset = null;
            this._prodlibdataset = null;
        }

        /// <summary>
        /// Leaves every field at its initializer: _cadSoftware is Unknown, and the user settings
        /// and user-edited values are null.
        /// </summary>
        public TemplateNetScripting()
        {
        }

        /// <summary>
        /// Looks the GUID up as an item first and as a category second. A row whose UsingTemplates
        /// is null falls through to the next lookup. No GUID, no matching row, or only null flags
        /// give false.
        /// </summary>
        public bool usingTemplate(string guid="")
        {
            if (string.IsNullOrEmpty(guid)) guid = getSelectedItemGUID();
            if (!string.IsNullOrEmpty(guid))
            {
                var itemsrow = this._supplierdataset.Items.FindByGUID(guid);
                if (itemsrow != null && !itemsrow.IsUsingTemplatesNull())
                {
                    return itemsrow.UsingTemplates;
                }
                var catsrow = this._supplierdataset.Categories.FindByGUID(guid);
                if (catsrow != null && !catsrow.IsUsingTemplatesNull())
                {
                    return catsrow.UsingTemplates;
                }
            }

            return false;
        }

        /// <summary>
        /// SupplierScope switches to the given supplier and restores the previous one when the
        /// using block ends. The result is null when no window is open for the current supplier.
        /// </summary>
        public string getSelectedItemGUID(string supplierGUID_ = null)
        {
            using(new SupplierScope(this, supplierGUID_))
            { 
                var supplierwindow = MainWindow.GetSupplierWindow(this.supplierGUID);
                if (supplierwindow != null) return supplierwindow.SelectedItemGUID;
            }

            return null;
        }

        /// <summary>
        /// Collects the items of every category and runs CreateAlternatives for each one in its own
        /// task, appending the results to alternatives. The lock covers the whole
        /// CreateAlternatives call, not just the append, because that call overwrites
        /// _propertyValuesWithInfos and the window's SelectedItemGUID. As a result, the tasks do
        /// their work one at a time.
        /// </summary>
        public async Task getCategoryAllAlternatives()
        {
            var tasks = new List<Task>();
            var allAlts = new List<Alternative>();
            var itemList = new List<SupplierDataset.ItemsRow>();
            // Items are gathered category by category in Categories order. An item whose parent
            // GUID matches no category is not included.
            _supplierdataset.Categories.ToList().ForEach(y => itemList.AddRange(_supplierdataset.Items.Where(x => x.ParentCategoryGUID.Equals(y.GUID)).ToList()));
            // The chunk size is a quarter of the item count: 10 items give size 2 and five chunks.
            // With fewer than 4 items the size is 0, which SplitList raises to 1. Each item still
            // gets its own task, so chunking does not change the task count.
            foreach (var ilist in SplitList<SupplierDataset.ItemsRow>(itemList, Convert.ToInt32(itemList.Count / 4)))
            {
                foreach (var item in ilist)
                {
                    // Uses the supplierGUID field, so setSupplierGUID must have run. If no window
                    // exists, CreateAlternatives returns null, AddRange throws inside the task,
                    // and the exception surfaces at Task.WhenAll.
                    tasks.Add(Task.Run(() => { lock (_alternativesLock) { alternatives.AddRange(CreateAlternatives(this.supplierGUID, item.GUID, false, false)); } }));
                }
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Builds alternatives for the direct child items of one category into a new list and
        /// leaves the alternatives field untouched. Above 100 items the work is split into chunks
        /// of about a quarter, one task each. At 100 items or fewer it runs inline on the calling
        /// thread.
        /// </summary>
        public async Task<List<Alternative>> CreateCategoryAllAlternatives(string supplierGUID, string itemOrCatGUID)
        {
            var itemList = _supplierdataset.Items.Where(x => x.ParentCategoryGUID.Equals(itemOrCatGUID));
            List<Task> tasks = new List<Task>();
            var ats = new List<Alternative>();
            if (itemList.Count() > 100)
            {
                // Example: 101 items give size 25 and chunks of 25, 25, 25, 25 and 1, so five
                // tasks. The lock wraps each CreateAlternatives call, so those calls still run one
                // at a time across tasks.
                var sList = SplitList<SupplierDataset.ItemsRow>(itemList.ToList(), Convert.ToInt32(itemList.ToList().Count / 4));
                foreach (var itemlist in sList)
                {
                    tasks.Add(Task.Run(() => { foreach (var item in itemlist) { lock (_alternativesLock) { ats.AddRange(CreateAlternatives(supplierGUID, item.GUID, false, false)); } } }));
                }
                await Task.WhenAll(tasks);
            }
            else
            {
                foreach (var item in itemList)
                {
                    ats.AddRange(CreateAlternatives(supplierGUID, item.GUID, false, false));
                }
            }

            return ats;
        }

        /// <summary>
        /// Cuts the list into consecutive slices of the given size, with the last slice possibly
        /// shorter. Example: 10 items with size 4 give slices of 4, 4 and 2. Sizes below 1 become
        /// 1, and an empty list gives no slices. GetRange copies each slice into a new list.
        /// </summary>
        public static List<List<T>> SplitList<T>(List<T> me, int size = 50)
        {
            if (size < 1) size = 1;
            var list = new List<List<T>>();
            for (int i = 0; i < me.Count; i += size)
                list.Add(me.GetRange(i, Math.Min(size, me.Count - i)));
            return list;
        }

        /// <summary>
        /// Queues an open request for the alternative at this position in the alternatives list,
        /// and the owning window does the actual opening. Positions at or past the end of the list
        /// are ignored.
        /// </summary>
        public void openAttachment(int index)
        {
            if (index >= alternatives.Count) return;
            Alternative alt = alternatives[index];
            ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.TriggerOpenAttachment, alt));
        }

        /// <summary>
        /// Works like openAttachment but queues the insert action. The index refers to the
        /// alternatives list as it stands now, so the page must have received that same list.
        /// </summary>
        public void insertAttachment(int index)
        {
            if (index >= alternatives.Count) return;
            Alternative alt = alternatives[index];
            ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.TriggerInsertAttachment, alt));
        }

        /// <summary>
        /// Copies the list before serializing, so later changes to alternatives do not disturb the
        /// JSON being written. While the ids differ, the page gets an empty string and polls again.
        /// </summary>
        public string pollAlternatives()
        {
            if (alternativeRequestId == alternativeResponseId)
            {
                var ats = new List<Alternative>(alternatives);
                return JsonHelpers.Serialize<List<Alternative>>(ats);
            }
            return "";
        }

        /// <summary>
        /// Keeps the alternatives whose ItemGUID is a direct child item of parentCategoryGUID,
        /// grouped in child-item order, then applies the same id check as pollAlternatives. A fresh
        /// snapshot of alternatives is taken for each item, and null entries are skipped.
        /// </summary>
        public string pollAlternativesFilterByCategory(string parentCategoryGUID)
        {
            var itemList = _supplierdataset.Items.Where(x => x.ParentCategoryGUID.Equals(parentCategoryGUID));
            var alts = new List<Alternative>();
            if (alternatives.Count > 0)
            {
                foreach (var item in itemList)
                {
                    lock (alts)
                    {
                        alts.AddRange(new List<Alternative>(alternatives).Where(x => x != null && x.ItemGUID.Equals(item.GUID)));
                    }
                }
            }

            if (alternativeRequestId == alternativeResponseId)
            {
                return JsonHelpers.Serialize<List<Alternative>>(alts);
            }
            return "";
        }

        /// <summary>
        /// The module name and cell value are plain strings stored for the page to read back
        /// through getSelectedModule and getModuleCellValue.
        /// </summary>
        public void setModule(string module)
        {
            selectedModule = module;
        }
        public void setModuleCell(string cell)
        {
            moduleCellValue = cell;
        }
        public string getModuleCellValue()
        {
            return moduleCellValue;
        }
        public string getSelectedModule()
        {
            return selectedModule;
        }

        /// <summary>
        /// Replaces the dataset without touching supplierGUID, the web root or the owner window
        /// GUID, unlike setSupplierGUID.
        /// </summary>
        public void setSupplierDataset(ElreRia.SupplierDataset supplierdataset)
        {
            this._supplierdataset = supplierdataset;
        }
        public void setProdLibDataset(ElreRia.SolriTiaDataset prodLibDataset)
        {
            this._prodlibdataset = prodLibDataset;
        }
        /// <summary>
        /// Changes only the GUID. The datasets, web root and owner window keep their values, so
        /// afterwards they may belong to a different supplier than supplierGUID names.
        /// </summary>
        public void setSimpleSupplierGUID(string GUID)
        {
            supplierGUID = GUID;
        }
        /// <summary>
        /// Adds a JSON string to supplierCategories for each supplierCategory entry whose key is
        /// not there yet. Keys already present keep their old string even if the template has
        /// changed.
        /// </summary>
        void serializeObj()
        {
            foreach(var kp in supplierCategory)
            {
                if(!supplierCategories.ContainsKey(kp.Key))
                {
                    supplierCategories.Add(kp.Key, js.Serialize(kp.Value));
                }
            }
        }
        /// <summary>
        /// Does nothing when the GUID is already current or no supplier window exists for it.
        /// Otherwise it takes both datasets and the window's instance GUID from that window. It
        /// then derives the web root from the folder of the supplier's front-page HTML file.
        /// </summary>
        public void setSupplierGUID(string GUID)
        {
            if (this.supplierGUID == GUID) return;
            SupplierWindow sw = MainWindow.GetSupplierWindow(GUID);
            if (sw == null) return;
            this.supplierGUID = GUID;
            this._prodlibdataset = sw._prodlibdataset;
            this._supplierdataset = sw._supplierdataset;
            this._ownerWindowGUID = sw.InstanceGUID;
            // Needs a Supplier row for this GUID and a Files row for its HTMLFileGUID. Without
            // them this line throws, after the fields above have already been switched.
            string htmlfileguid = this._supplierdataset.Files.FindByGUID(_supplierdataset.Supplier.FindByGUID(this.supplierGUID).HTMLFileGUID).FolderGUID;
            this.supplierWebRoot = Helpers.GetFullFolderPathOnDisk(_supplierdataset, htmlfileguid);
        }

        public void StartGenerating()
        {
        }

        public void setNodeGUID(string GUID)
        {
            this.nodeGUID = GUID;
        }

        /// <summary>
        /// Casts the argument to string, so a value of any other type throws InvalidCastException.
        /// The text comes from MainWindow.getLocalizedText.
        /// </summary>
        public string getTranslatedText(object nativeword)
        {
            MainWindow.getLocalizedText((string)nativeword);

            return MainWindow.getLocalizedText((string)nativeword);
        }

        /// <summary>
        /// Builds the supplierProperties JSON for the supplier page. Name and link prefer the
        /// prodlib Suppliers row; contact details come from the supplier dataset. The page list may
        /// be prefixed with build-up pages. Throws when no supplier GUID has been set.
        /// </summary>
        public string getSupplierProperties()
        {
            if (this.supplierGUID == null) throw new Exception("Supplier GUID was never passed to the browser object.");
            // Takes the first Supplier row instead of looking it up by GUID, so the supplier
            // dataset is expected to hold this one supplier.
            var supplier = _supplierdataset.Supplier.First();
            var webSupplier = _prodlibdataset.Suppliers.FindByGUID(this.supplierGUID);
            var allpages = _supplierdataset.Pages;

            // One entry per page of the dataset, with name, index and resolved HTML and image
            // paths. The fifth argument is null here, and the build-up pages below pass
            // buildUpGUID in that slot.
            var allwebpages = _supplierdataset.Pages.Select(p => new supplierPageProperties(
                p.Name,
                p.Index,
                Helpers.GetFullFilePathOnDisk(_supplierdataset, p.HTMLFileGUID),
                Helpers.GetFullFilePathOnDisk(_supplierdataset, p.ImageFileGUID),
                null,
                p.PlainBrowserInstance,
                p.PlainInstanceUrl,
                false)).ToList();

            supplierProperties imp = new supplierProperties();
            var allgroups = _supplierdataset.Groups.Select(g => g.Name).ToList();
            imp.supplierGUID = this.supplierGUID;
            // Falls back to the dataset's own name, and to '#' for the link, when the prodlib
            // dataset has no row for this supplier or that row has no hyperlink.
            imp.name = webSupplier == null ? supplier.Name : webSupplier.Name;
            imp.website = webSupplier == null ? "#" : webSupplier.IsSupplierHyperlinkNull() ? "#" : webSupplier.SupplierHyperlink;
            imp.pages = allwebpages;
            imp.overrideInfoPage = false;
            // With no override page, the contact fields are filled, with nulls becoming empty
            // strings. With an override page, only overridingPagePath is set and the contact
            // fields keep their default values.
            if (supplier.IsOverriddeInfoPageNull() || supplier.OverriddeInfoPage == "") {
                imp.companyName = supplier.IsCompanyNameNull() ? "" : supplier.CompanyName;
                imp.longDescription = webSupplier == null ? "" : webSupplier.IsLongDescriptionNull() ? "" : webSupplier.LongDescription;
                imp.address = supplier.IsAddressNull() ? "" : supplier.Address;
                imp.fax = supplier.IsFaxNull() ? "" : supplier.Fax;
                imp.phone = supplier.IsTelephoneNull()? "" : supplier.Telephone;
                imp.email = supplier.IsEmailNull()? "" : supplier.Email;
                imp.contactPerson = supplier.IsContactPersonNull()? "" : supplier.ContactPerson;
                imp.facebook = supplier.IsFacebookLinkNull()? "" : supplier.FacebookLink;
                imp.linkedIn = supplier.IsLinkedinLinkNull()? "" : supplier.LinkedinLink;
                imp.twitter = supplier.IsTwitterLinkNull()? "" : supplier.TwitterLink;
                imp.youtube = supplier.IsYoutubeLinkNull()? "" : supplier.YoutubeLink;
            } else {
                imp.overrideInfoPage = true;
                var fileName = Helpers.GetFullFilePathOnDisk(_supplierdataset, supplier.OverriddeInfoPage);
                // Keeps just the file name by splitting on both kinds of slash. A path ending in
                // pages/sub\info.html gives info.html.
                var split = fileName.Split('/').Last().Split('\\');
                var updatedUrl = split.Last();
                imp.overridingPagePath = updatedUrl;
            }

            imp.webrootFolder = this.supplierWebRoot;
            imp.frontpage = Helpers.GetFullFilePathOnDisk(_supplierdataset, supplier.HTMLFileGUID);
            imp.logoPath = Helpers.GetFullFilePathOnDisk(_supplierdataset, supplier.LogoImageFileGUID);
            // The filter label defaults to 'Filter' when the supplier sets none. The full list of
            // group names is passed for both list arguments.
            imp.groupFilter = new groupFilter(supplier.IsFilteringOFFTextNull()? "Filter" : supplier.FilteringOFFText, "Show all", allgroups, allgroups);
            // Takes the 15 newest version notes for this supplier, with their dates converted to
            // local time and short date form.
            imp.versionHistory = _supplierdataset.VersionHistory
                .Where(v => v.SupplierGUID == this.supplierGUID)
                .OrderByDescending(v => v.Date)
                .Select(v => new versionNoteProperties(v.Date.ToLocalTime().ToShortDateString(), v.Note))
                .Take(Convert.ToInt32(15)).ToList();
            // The tutorial is shown when the first user-settings row holds null or true. An empty
            // Singles table makes this index throw.
            imp.showTutorial = _usersettings.Singles[0].IsShowTutorialNull() || _usersettings.Singles[0].ShowTutorial;

            // When a window for the 'Supplier_BuildUp' supplier is open and the current supplier
            // is a different one, the page list is rebuilt in three parts. First comes a
            // 'BuildUps' entry at index 1, then the build-up pages shifted by 2, then this
            // supplier's own pages shifted by 3. Example: build-up page Index 0 lands at 2, and
            // own page Index 0 lands at 3.
            string buildUpGUID = "Supplier_BuildUp";
            if (supplierGUID != buildUpGUID)
            {
                SupplierWindow sw = MainWindow.GetSupplierWindow(buildUpGUID);

                if (sw != null)
                {
                    imp.pages = new List<supplierPageProperties>();
                    int i = 1;
                  
                    var bpage = new supplierPageProperties("BuildUps", i++, "", "", buildUpGUID, false, "", true);
                    imp.pages.Add(bpage);
                    foreach (var p in sw._supplierdataset.Pages)
                    {
                        var webp = new supplierPageProperties(
                            p.Name,
                            p.Index + i,
                            Helpers.GetFullFilePathOnDisk(sw._supplierdataset, p.HTMLFileGUID),
                            Helpers.GetFullFilePathOnDisk(sw._supplierdataset, p.ImageFileGUID),
                            buildUpGUID,
                            false,
                            "",
                            false);
                        imp.pages.Add(webp);
                        // The BuildUps entry takes its icon from the first build-up page that has
                        // a non-empty icon path.
                        if (string.IsNullOrEmpty(bpage.iconPath))
                        {
                            bpage.iconPath = webp.iconPath;
                        }
                    }
                    // Raises the offset from 2 to 3 for this supplier's own pages.
                    i++;
                    foreach (var p in allwebpages)
                    {
                        // Changes the index on the same objects already built in allwebpages, so
                        // that list holds the shifted values afterwards.
                        p.index = p.index + i;
                        imp.pages.Add(p);
                    }
                }
            }

            return JsonHelpers.Serialize<supplierProperties>(imp);
        }

        /// <summary>
        /// Turns one item's property values into PropertyValueInfo objects grouped by property type
        /// name. Each info starts with the row's value, takes an item-level override when one
        /// exists, and gains CAD-specific names, unit, type and visibility. Groups are sorted
        /// internally and against each other, and external values, when requested, are added last.
        /// </summary>
        public static List<List<PropertyValueInfo>> GetPropertyValuesWithInfo(ElreRia.SupplierDataset supplierdataset, ElreRia.SolriTiaDataset prodlibdataset, string itemguid, string language, bool getExternalProperties = false)
        {
            var propertyvalueRows = Helpers.GetAllItemProperties(supplierdataset, itemguid, language);

            Dictionary<string, ElreRia.SolriTiaDataset.UnitsRow> allunits = new Dictionary<string, ElreRia.SolriTiaDataset.UnitsRow>();
            // Both lookups are keyed by GUID. Dictionary.Add throws if two Units rows or two
            // PropertyTypes rows share a GUID.
            foreach (var unit in prodlibdataset.Units) allunits.Add(unit.GUID, unit);
            Dictionary<string, ElreRia.SolriTiaDataset.PropertyTypesRow> allproptypes = new Dictionary<string, ElreRia.SolriTiaDataset.PropertyTypesRow>();
            foreach (var proptype in prodlibdataset.PropertyTypes) allproptypes.Add(proptype.GUID, proptype);

            Dictionary<string, List<PropertyValueInfo>> temp = new Dictionary<string, List<PropertyValueInfo>>();
            foreach (var valuerow in propertyvalueRows)
            {
                PropertyValueInfo propertyvalueinfo = new PropertyValueInfo();
                string propertytype = "";
                // A value whose property GUID matches no Properties row is skipped and produces no
                // entry.
                var propertychosen = supplierdataset.Properties.Cast<ElreRia.SupplierDataset.PropertiesRow>().Where(propertiesrow => propertiesrow.GUID == valuerow.PropertyGUID);
                if (propertychosen.Count() > 0)
                {
                    ElreRia.SupplierDataset.PropertiesRow propertyrow = propertychosen.First();
                    propertyvalueinfo.PropertyGUID = propertyrow.GUID;
                    propertyvalueinfo.PropertyName = propertyrow.Name;
                    propertyvalueinfo.PropertyValueRow = new PropertyValuesRawData(valuerow);
                    // FinalValue and OverriddenValue both start as the stored value. A null value
                    // leaves both at their defaults.
                    if (!valuerow.IsValueNull()) propertyvalueinfo.FinalValue = valuerow.Value;
                    if (!valuerow.IsValueNull()) propertyvalueinfo.OverriddenValue = valuerow.Value;

                    // A null CADPlatforms is written back into the dataset row as 0, so the row
                    // itself changes.
                    if (valuerow.IsCADPlatformsNull()) valuerow.CADPlatforms = 0;
                    propertyvalueinfo.CADPlatforms = (ConstsAndEnums.CADSoftware)valuerow.CADPlatforms;
                    if (!valuerow.IsValueListGUIDNull()) propertyvalueinfo.ValueListGUID = valuerow.ValueListGUID;
                    if (!propertyrow.IsValueTypeGUIDNull()) propertyvalueinfo.ValueTypeGUID = propertyrow.ValueTypeGUID;



                    // The AutoCAD and Revit names fall back to the property name when null or
                    // empty. The Tekla and SketchUp names below fall back to an empty string
                    // instead.
                    if (!propertyrow.IsAutoCADPropertyNameNull() && propertyrow.AutoCADPropertyName != "")
                    {
                        propertyvalueinfo.AutoCADPropertyName = propertyrow.AutoCADPropertyName;
                    }
                    else
                    {
                        propertyvalueinfo.AutoCADPropertyName = propertyvalueinfo.PropertyName;
                    }

                    if (!propertyrow.IsRevitPropertyNameNull() && propertyrow.RevitPropertyName != "")
                        propertyvalueinfo.RevitPropertyName = propertyrow.RevitPropertyName;
                    else
                        propertyvalueinfo.RevitPropertyName = propertyvalueinfo.PropertyName;

                    if (!propertyrow.IsTeklaPropertyNameNull() && propertyrow.TeklaPropertyName != "")
                        propertyvalueinfo.TeklaPropertyName = propertyrow.TeklaPropertyName;
                    else
                        propertyvalueinfo.TeklaPropertyName = "";

                    if(!propertyrow.IsSketchUpPropertyNameNull() && propertyrow.SketchUpPropertyName != "")
                        propertyvalueinfo.SketchUpPropertyName = propertyrow.SketchUpPropertyName;
                    else
                        propertyvalueinfo.SketchUpPropertyName = "";

                    // Only overrides stored directly on this item count. When several match, the
                    // first one wins.
                    List<ElreRia.SupplierDataset.OverriddenPropertyValuesRow> overridden = new List<ElreRia.SupplierDataset.OverriddenPropertyValuesRow>();
                    foreach (ElreRia.SupplierDataset.OverriddenPropertyValuesRow orvr in supplierdataset.OverriddenPropertyValues)
                    {
                        if (orvr.ParentGUID == itemguid && orvr.PropertyGUID == valuerow.PropertyGUID) overridden.Add(orvr);
                    }

                    propertyvalueinfo.IsValueOverridden = false;
                    if (overridden.Count() > 0)
                    {
                        ElreRia.SupplierDataset.OverriddenPropertyValuesRow ovr = overridden.First();
                        propertyvalueinfo.FinalValue = ovr.Value;
                        propertyvalueinfo.OverriddenValue = propertyvalueinfo.FinalValue;
                        propertyvalueinfo.IsValueOverridden = true;
                        if (ovr.IsHidePropertyNull()) propertyvalueinfo.HideProperty = false;
                        else propertyvalueinfo.HideProperty = ovr.HideProperty;
                    }

                    // HiddenOrReadOnly editing mode forces HideProperty to true. It is checked
                    // after the override, so it wins over an override that says not hidden.
                    if (!valuerow.IsUIEditingModeNull())
                    {
                        if (valuerow.UIEditingMode == (int)ElreRia.Helpers.PropertyUIEditingModeEnum.HiddenOrReadOnly) propertyvalueinfo.HideProperty = true;
                    }


                    if (!valuerow.IsUnitGUIDNull() && allunits.ContainsKey(valuerow.UnitGUID))
                    {
                        propertyvalueinfo.UnitName = allunits[valuerow.UnitGUID].Name;
                        propertyvalueinfo.UnitGUID = valuerow.UnitGUID;
                        var unitFactor = 1.0;
                        // Commas become dots before an invariant-culture parse, so '0,001' reads
                        // as 0.001. If parsing fails, TryParse sets unitFactor to 0, not to the
                        // 1.0 it started with.
                        double.TryParse(allunits[valuerow.UnitGUID].Factor.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out unitFactor);
                        propertyvalueinfo.UnitFactor = unitFactor;
                    }

                    // A property without a known type leaves propertytype empty, so its info lands
                    // in the group keyed by the empty string. PropertyIndex is only set in the
                    // typed case.
                    if (!propertyrow.IsPropertyTypeGUIDNull() && allproptypes.ContainsKey(propertyrow.PropertyTypeGUID))
                    {
                        propertytype = allproptypes[propertyrow.PropertyTypeGUID].Name;
                        propertyvalueinfo.PropertyTypeName = propertytype;
                        propertyvalueinfo.PropertyTypeGUID = propertyrow.PropertyTypeGUID;
                        propertyvalueinfo.PropertyTypeIndex = allproptypes[propertyrow.PropertyTypeGUID].Index;
                        if(!valuerow.IsIndexNull())propertyvalueinfo.PropertyIndex = valuerow.Index;
                    }

                    if (!temp.ContainsKey(propertytype)) temp.Add(propertytype, new List<PropertyValueInfo>());

                    if (!valuerow.IsBelongsToTableViewNull())
                    {
                        propertyvalueinfo.BelongsToTableView = valuerow.BelongsToTableView;
                    }
                    else
                    {
                        propertyvalueinfo.BelongsToTableView = false;
                    }

                    // OriginalValue is taken after overrides are applied, so it holds the
                    // overridden value, not the raw row value. GetModifiedPropertyValues parses
                    // multi-property options from it.
                    propertyvalueinfo.OriginalValue = propertyvalueinfo.FinalValue;
                    temp[propertytype].Add(propertyvalueinfo);
                }
            }
            List<List<PropertyValueInfo>> tempp = new List<List<PropertyValueInfo>>();
            // Sorting happens within each group first; the group order then comes from
            // PropertyTypeIndexComparer, not from the order in which types were first seen.
            foreach (List<PropertyValueInfo> mina in temp.Values)
            {
                mina.Sort(new PropertyValueInfoComparer());
                tempp.Add(mina);
            }

            tempp.Sort(new PropertyTypeIndexComparer());
            // External values form one extra group, added after sorting so it comes last. It is
            // left out when no extension exists or the extension returns null.
            if (getExternalProperties)
            {
                var externalProps = SystemExtension.Get(supplierdataset)?.GetPropertyValues(itemguid);
                if (externalProps != null)
                    tempp.Add(externalProps);
            }

            return tempp;
        }

        /// <summary>
        /// Null becomes an empty string, and other values become text through ToString. The
        /// property name must be a string or the cast throws. The change is only queued for the
        /// owner window, not applied here.
        /// </summary>
        public void setPropertyValue(object propertyname, object value)
        {
            if (value == null) value = "";

            string _propertyname = (string)propertyname;
            string _value = value.ToString();
            ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.SetPropertyValue_FromHTMLPage, _propertyname, _value, ""));
        }

        public string getProdlibDataFolder()
        {
            return prodlibDataFolder;
        }

        public string getGivenNodeGUID()
        {
            return this.nodeGUID;
        }

        /// <summary>
        /// Returns the raw JSON of the supplier's page definition file. It returns an empty string
        /// when there is no path or the file is empty. A path to a file that does not exist makes
        /// File.ReadAllText throw.
        /// </summary>
        public string getPageDefinition()
        {
            string deffilepath = Helpers.GetSupplierPageDefFile(this.supplierGUID);
            if (!string.IsNullOrEmpty(deffilepath))
            {
                string jsondef = File.ReadAllText(deffilepath);
                if (!string.IsNullOrEmpty(jsondef))
                {
                    return jsondef;
                }
                else
                {
                    return "";
                }
            }
            else
                return "";

        }
        /// <summary>
        /// Returns null when the definition file is missing or the parsed template has no page
        /// definitions. An empty file gives an empty list.
        /// </summary>
        public List<TemplatePageDefinition> getPageDefinitionAsTPD()
        {
            string deffilepath = Helpers.GetSupplierPageDefFile(this.supplierGUID);
            if (!string.IsNullOrEmpty(deffilepath) && System.IO.File.Exists(deffilepath))
            {
                string jsondef = File.ReadAllText(deffilepath);
                if (!string.IsNullOrEmpty(jsondef))
                {
                    LibraryTemplate lib = js.Deserialize<ProdLib.TemplateEngine.Models.LibraryTemplate>(jsondef);
                    if(lib.TemplatePageDefinition != null)
                    {
                        return lib.TemplatePageDefinition;
                    }
                }
                else
                {
                    return new List<TemplatePageDefinition>();
                }
            }

            return null;
        }

        /// <summary>
        /// Never returns null: a missing or empty file gives a new, empty LibraryTemplate.
        /// </summary>
        public LibraryTemplate getPageDefinitionAsLT()
        {
            string deffilepath = Helpers.GetSupplierPageDefFile(this.supplierGUID);
            if (!string.IsNullOrEmpty(deffilepath) && System.IO.File.Exists(deffilepath))
            {
                string jsondef = File.ReadAllText(deffilepath);
                if (!string.IsNullOrEmpty(jsondef))
                    return js.Deserialize<ProdLib.TemplateEngine.Models.LibraryTemplate>(jsondef);
                else
                    return new LibraryTemplate();
            }
            else
                return new LibraryTemplate();
        }

        public string getSupplierGUID()
        {
            return this.supplierGUID;
        }

        /// <summary>
        /// Stores the definition as JSON text, so getPartialPageDefinition can hand the page a
        /// string.
        /// </summary>
        public void setPartialPageDefinition(TemplatePageDefinition pagedef)
        {
            this.partialPageDefinition = js.Serialize(pagedef);
        }

        /// <summary>
        /// Queues a selection by position, with the index sent as text for the owner window to
        /// resolve.
        /// </summary>
        public void selectItemWithIndex(int index)
        {
            ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.SelectItemByIndex_FromHTMLPage, index.ToString(), "", ""));
        }
        /// <summary>
        /// Item GUIDs that are not strings are ignored. With a supplier GUID, the message is queued
        /// while SupplierScope has switched suppliers, so it carries that supplier window's GUID.
        /// The previous supplier is restored afterwards.
        /// </summary>
        public void setSelectedItemGUID(object itemGUID, string supplierGUID = null)
        {
            using (new SupplierScope(this, supplierGUID))
            {
                if (itemGUID is string)
                {
                    ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.SetSelectedItemGUID_FromHTMLPage, (string)itemGUID, "", ""));
                }
            }
        }


        /// <summary>
        /// Only string GUIDs are queued; null or values of other types do nothing.
        /// </summary>
        public void selectItemWithGUID(object itemguid = null)
        {
            if (itemguid != null && itemguid is string)
            {
                ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.SelectItemByGUID_FromHTMLPage, (string)itemguid, "", ""));
            }
        }

        public string GetSupplierPath()
        {
            return Helpers.GetSupplierFolderPath(this.supplierGUID);
        }

        /// <summary>
        /// Reads SupplierItemData.json from the supplier folder, which maps each new item name to a
        /// map of property names and values. It adds one item per entry under categoryGUID. Each
        /// item links to the file named 'Item level.html', and First throws if no such file exists.
        /// </summary>
        public void generateItems(string categoryGUID)
        {
            var minaobj = js.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(Path.Combine(Helpers.GetSupplierFolderPath(this.supplierGUID), "SupplierItemData.json")));

            foreach (var kp in minaobj)
            {
                string key = kp.Key;
                string guid = Helpers.CreateGUID();
                // index is declared inside the loop, so every generated item gets Index 0.
                int index = 0;
                string htmlfileguid = _supplierdataset.Files.Where(z => z.Filename.Equals("Item level.html")).First().GUID;
                // Only properties that have a value row directly on the category can be
                // overridden. JSON keys naming any other property are ignored.
                var values = _supplierdataset.PropertyValues.Where(x => x.ParentGUID.Equals(categoryGUID)).ToList();
                var childitemsrow = this._supplierdataset.Items.AddItemsRow(Helpers.CreateGUID(), key, "", categoryGUID, htmlfileguid, index++, Int32.MaxValue, false, "", "", "", false, "", "", "", false,false, true, false, (int)ConstsAndEnums.CADSoftware.Allplatforms, false, false, false, (int)ElreRia.Helpers.IsParameterIEnableNullValuesEnum.ReadFromPropertyValue);
                foreach (var v in values)
                {
                    // FindByGUID must find the property, or reading pr.Name throws.
                    var pr = _supplierdataset.Properties.FindByGUID(v.PropertyGUID);
                    if (kp.Value.ContainsKey(pr.Name))
                    {
                        _supplierdataset.OverriddenPropertyValues.AddOverriddenPropertyValuesRow(Helpers.CreateGUID(), childitemsrow.GUID, v.PropertyGUID, kp.Value[pr.Name], false, "", false);
                    }
                }
            }

            var allp = _supplierdataset.Items.Where(i => i.ParentCategoryGUID.Equals(categoryGUID)).Select(x=>ToTE(x)).ToList();
        }

        /// <summary>
        /// Creates a new item under the category from a JSON map of property names to values, named
        /// by the value under the key itemref. Example: values {"_ID_":"B-200","Width":"200"} with
        /// itemref "_ID_" adds an item called B-200. If the category has a Width value, the item
        /// also gets an override of 200. A DXF is then written from the category's first attachment
        /// and opened.
        /// </summary>
        public void openItem(string values, string categoryGUID, string itemref, string logitemguid = "")
        {
            var minaobj = js.Deserialize<Dictionary<string, string>>(values);
            var childitemsrow = this._supplierdataset.Items.AddItemsRow(Helpers.CreateGUID(), minaobj[itemref], "", categoryGUID, "",0, Int32.MaxValue, false, "", "", "", false, "", "", "", false ,false, true, false, (int)ConstsAndEnums.CADSoftware.Allplatforms, false, false, false, (int)ElreRia.Helpers.IsParameterIEnableNullValuesEnum.ReadFromPropertyValue);
            
            var categoryValues = this._supplierdataset.PropertyValues.Where(x => x.ParentGUID.Equals(categoryGUID)).ToList();
            foreach (var v in categoryValues)
            {
                var pr = _supplierdataset.Properties.FindByGUID(v.PropertyGUID);
                if (minaobj.ContainsKey(pr.Name))
                {
                    _supplierdataset.OverriddenPropertyValues.AddOverriddenPropertyValuesRow(Helpers.CreateGUID(), childitemsrow.GUID, v.PropertyGUID, minaobj[pr.Name], false, "", false);
                }
            }

            // Only the first property-type group after sorting is used. ToDictionary throws if
            // that group holds two properties with the same name.
            Dictionary<string, PropertyValueInfo> OverriddenPropVals = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, childitemsrow.GUID, "").First().ToDictionary(x => x.PropertyName, y => y);
            var cat = _supplierdataset.Categories.FindByGUID(categoryGUID);

            // The category must have at least one attachment, or First throws.
            var allAttachments = _supplierdataset.Attachments.Where(a => a.ParentGUID.Equals(categoryGUID));
            MainWindow.openAttachment(MainWindow.writeDxfFile(childitemsrow.GUID, OverriddenPropVals, allAttachments.First().FileGUID, _supplierdataset), logitemguid);
        }

        /// <summary>
        /// Creates the item the same way as openItem. Instead of writing a DXF, it builds an
        /// Alternative from the category's first attachment and queues a TriggerInsertModule
        /// message. That message carries a dictionary with the alternative under 'alt' and the
        /// property infos under 'pvals'.
        /// </summary>
        public void insertItem(string values, string categoryGUID, string itemref, string logitemguid = "")
        {
            var minaobj = js.Deserialize<Dictionary<string, string>>(values);
            var childitemsrow = this._supplierdataset.Items.AddItemsRow(Helpers.CreateGUID(), minaobj[itemref], "", categoryGUID, "",0, Int32.MaxValue, false, "", "", "", false, "", "", "", false, false, true, false, (int)ConstsAndEnums.CADSoftware.Allplatforms, false, false, false, (int)ElreRia.Helpers.IsParameterIEnableNullValuesEnum.ReadFromPropertyValue);
            var categoryValues = this._supplierdataset.PropertyValues.Where(x => x.ParentGUID.Equals(categoryGUID)).ToList();
            var cat = _supplierdataset.Categories.FindByGUID(categoryGUID);
            var allAttachments = _supplierdataset.Attachments.Where(a => a.ParentGUID.Equals(categoryGUID));

            foreach (var v in categoryValues)
            {
                var pr = _supplierdataset.Properties.FindByGUID(v.PropertyGUID);
                if (minaobj.ContainsKey(pr.Name))
                {
                    _supplierdataset.OverriddenPropertyValues.AddOverriddenPropertyValuesRow(Helpers.CreateGUID(), childitemsrow.GUID, v.PropertyGUID, minaobj[pr.Name], false, "", false);
                }
            }

            var dataPropertyValues = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, childitemsrow.GUID, "").First().ToDictionary(x => x.PropertyName, y => y);
            // The type is passed as PythonFile and the structure as Roof, with index 0 and active
            // set. logitemguid goes in the slot createAlternative stores as the alternative's
            // ItemGUID.
            var alt = createAlternative(_supplierdataset, dataPropertyValues, allAttachments.First(), ElreRia.Alternative.AlternativeTypes.PythonFile, ConstsAndEnums.StructuralTypes.Roof, 0, logitemguid, supplierGUID, true);
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("alt", alt);
            dict.Add("pvals", dataPropertyValues);
            ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.TriggerInsertModule, dict));
        }

        /// <summary>
        /// Follows the same steps as openItem, but the written DXF goes to
        /// MainWindow.dragAndDropAttachment instead of being opened.
        /// </summary>
        public void dragAndDrop(string values, string categoryGUID, string itemref, string logitemguid = "")
        {
            var minaobj = js.Deserialize<Dictionary<string, string>>(values);
            var childitemsrow = this._supplierdataset.Items.AddItemsRow(Helpers.CreateGUID(), minaobj[itemref], "", categoryGUID, "",0, Int32.MaxValue, false, "", "", "", false, "", "", "", false, false, true, false, (int)ConstsAndEnums.CADSoftware.Allplatforms, false, false, false, (int)ElreRia.Helpers.IsParameterIEnableNullValuesEnum.ReadFromPropertyValue);
            var categoryValues = this._supplierdataset.PropertyValues.Where(x => x.ParentGUID.Equals(categoryGUID)).ToList();
            foreach (var v in categoryValues)
            {
                var pr = _supplierdataset.Properties.FindByGUID(v.PropertyGUID);
                if (minaobj.ContainsKey(pr.Name))
                {
                    _supplierdataset.OverriddenPropertyValues.AddOverriddenPropertyValuesRow(Helpers.CreateGUID(), childitemsrow.GUID, v.PropertyGUID, minaobj[pr.Name], false, "", false);
                }
            }

            Dictionary<string, PropertyValueInfo> OverriddenPropVals = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, childitemsrow.GUID, "").First().ToDictionary(x => x.PropertyName, y => y);
            var cat = _supplierdataset.Categories.FindByGUID(categoryGUID);

            var allAttachments = _supplierdataset.Attachments.Where(a => a.ParentGUID.Equals(categoryGUID));
            MainWindow.dragAndDropAttachment(MainWindow.writeDxfFile(childitemsrow.GUID, OverriddenPropVals, allAttachments.First().FileGUID, _supplierdataset), logitemguid);
        }

        /// <summary>
        /// Creates the item the same way as openItem, then returns JSON for a CustomItem. That
        /// object holds the new item GUID, its first property-type group keyed by name, and a fixed
        /// model GUID. Nothing is opened or queued.
        /// </summary>
        public string createItem(string values, string categoryGUID, string itemref)
        {
            var minaobj = js.Deserialize<Dictionary<string, string>>(values);
            var childitemsrow = this._supplierdataset.Items.AddItemsRow(Helpers.CreateGUID(), minaobj[itemref], "", categoryGUID, "", 0, Int32.MaxValue, false, "", "", "", false, "", "", "", false, false, true, false, (int)ConstsAndEnums.CADSoftware.Allplatforms, false, false, false, (int)ElreRia.Helpers.IsParameterIEnableNullValuesEnum.ReadFromPropertyValue);
            var categoryValues = this._supplierdataset.PropertyValues.Where(x => x.ParentGUID.Equals(categoryGUID)).ToList();

            foreach (var v in categoryValues)
            {
                var pr = _supplierdataset.Properties.FindByGUID(v.PropertyGUID);
                if (minaobj.ContainsKey(pr.Name))
                {
                    _supplierdataset.OverriddenPropertyValues.AddOverriddenPropertyValuesRow(Helpers.CreateGUID(), childitemsrow.GUID, v.PropertyGUID, minaobj[pr.Name], false, "", false);
                }
            }

            Dictionary<string, PropertyValueInfo> _PropertyVals = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, childitemsrow.GUID, "").First().ToDictionary(x => x.PropertyName, y => y);

            CustomItem ci = new CustomItem(childitemsrow.GUID, _PropertyVals, "84a9c979a56a4aa28d69304e35b9e7c5");
            var buildUpItem = js.Serialize(ci);

            return buildUpItem;
        }

        /// <summary>
        /// Defines the shape of the JSON that createItem returns, with property names becoming keys
        /// under PropertyValueInfos.
        /// </summary>
        private class CustomItem
        {
            public string GUID { get; set; }
            public Dictionary<string, PropertyValueInfo> PropertyValueInfos { get; set; }
            public string ModelGUID { get; set; }

            public CustomItem(string gUID, Dictionary<string, PropertyValueInfo> propertyValueInfos, string mOdelGUID)
            {
                GUID = gUID;
                PropertyValueInfos = propertyValueInfos;
                ModelGUID = mOdelGUID;
            }
        }

        /// <summary>
        /// Returns the host CAD product as its integer enum value.
        /// </summary>
        public int getPlatform()
        {
            return (int)_cadSoftware;
        }

        /// <summary>
        /// Adds an item named after the '_ID_' entry of values and generates its shapes from the
        /// category's first attachment, using the values as parameters. It writes a square PNG of
        /// side iconsize into the temp folder. The file is named after the new item GUID with no
        /// extension, and that path is returned.
        /// </summary>
        public string createAndGetThumbnailPath(string values, string categoryGUID, string sparameters, int iconsize)
        {
            // Values stay as deserialized objects here, so numbers and booleans from the JSON
            // reach ReadShapesAndDrawingPrimitives as parsed JSON types, not as strings.
            var minaobj = js.Deserialize<Dictionary<string, object>>(values);
            string childitemsrow = _supplierdataset.Items.AddItemsRow(Helpers.CreateGUID(), minaobj["_ID_"].ToString(), "", categoryGUID, "",0, Int32.MaxValue, false, "", "", "", false, "", "", "", false, false, true, false, (int)ConstsAndEnums.CADSoftware.Allplatforms, false, false, false, (int)ElreRia.Helpers.IsParameterIEnableNullValuesEnum.ReadFromPropertyValue).GUID;
            this._supplierdataset.Categories.FindByGUID(categoryGUID);
            var allAttachments = _supplierdataset.Attachments.Where(a => a.ParentGUID.Equals(categoryGUID));
            string dxfpath = ElreRia.Helpers.GetFullFilePathOnDisk(this._supplierdataset, allAttachments.First().FileGUID);
            FileInfo dxffile = new FileInfo(dxfpath);
            string dxfFilenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(dxfpath);
            var dxfDirectory = dxffile.Directory;
            // The signing requirement is taken for the current supplierGUID field.
            bool needsSigning = Helpers.SupplierRequiresSigning(supplierGUID);
            List<Shape2D> shapes2d = null;
            List<DrawingPrimitiveBase> dxfDrawings = null;
            string mergeXDataFileContents = "";
            CrossSection.ReadShapesAndDrawingPrimitives(dxfFilenameWithoutExtension, dxfDirectory.FullName, minaobj, false, false, MainWindow.getLocalizedTranslations(), needsSigning, out shapes2d, out dxfDrawings, out mergeXDataFileContents);
            var stream = GDIHelpers.GetShapePNGContents(dxfDrawings, iconsize, iconsize);
            // The file is closed before the path is returned, so the PNG is fully written when the
            // page reads it.
            var file = File.Create(System.IO.Path.Combine(Helpers.GetSolriTiaTempFolder(), childitemsrow));
            stream.CopyTo(file);
            file.Close();

            return System.IO.Path.Combine(Helpers.GetSolriTiaTempFolder(), childitemsrow);
        }

        // code to construct pages in HTML GUI
        public string getPartialPageDefinition()
        {
            return this.partialPageDefinition;
        }

        public string getWebUIPath()
        {
            return Helpers.GetSolriTiaWebUIFolderPath();
        }

        /// <summary>
        /// Returns only the file name, not a full path. An unknown GUID gives an empty string.
        /// </summary>
        public string getItemHtmlfile(string htmlfileGUID)
        {
            if(this._supplierdataset.Files.FindByGUID(htmlfileGUID) != null)
            {
                return this._supplierdataset.Files.FindByGUID(htmlfileGUID).Filename;
            }
            return "";
        }

        /// <summary>
        /// Serializes an ItemTemplate containing the raw values with their properties, product
        /// images, the item row, the user-edited infos and the referenced value lists. Reloading
        /// _propertyValuesWithInfos first is what makes GetModifiedPropertyValues describe this
        /// item.
        /// </summary>
        public string getSupplierItem(string GUID, bool propertyvalues, bool productimages)
        {
            var item = new ItemTemplate();
            var pValues = Helpers.GetAllItemProperties(_supplierdataset, GUID, "");
            item.PropertyValues = pValues.Select(x => ToTE(x)).ToList();
            item.Properties = pValues.Select(x => ToTE(_supplierdataset.Properties.FindByGUID(x.PropertyGUID))).ToList();
            item.ProductImages = _supplierdataset.ProductImages.Where(pv => pv.ParentGUID.Equals(GUID)).Select(x => ToTE(x)).ToList();
            item.Item = ToTE(_supplierdataset.Items.FindByGUID(GUID));

            this._propertyValuesWithInfos = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, GUID, "");
            item.PropertyValueInfos = new List<TE_PropertyValueInfo>();
            // The infos are wrapped in one entry keyed by the item GUID. It holds user edits plus
            // the boolean entries expanded from multi-property dropdowns.
            item.PropertyValueInfos.Add(ToTE(GUID, new List<List<PropertyValueInfo>> { GetModifiedPropertyValues(GUID).Values.ToList() }));
            List<ValueList> vlrl = new List<ValueList>();
            // Value lists are collected once per referencing value, so a list used by two values
            // appears twice.
            pValues.Where(x => !x.IsValueListGUIDNull()).Select(xx => _supplierdataset.ValueLists.Where(vl => vl.GUID.Equals(xx.ValueListGUID)).Select(y => ToTE(y)).ToList()).ToList().ForEach(x => vlrl.AddRange(x));
            item.ValueLists = vlrl;
            List<ValueListValue> vlvl = new List<ValueListValue>();
            pValues.Where(x => !x.IsValueListGUIDNull()).Select(xx => _supplierdataset.ValueListValues.Where(vl => vl.ValueListGUID.Equals(xx.ValueListGUID)).Select(y => ToTE(y)).ToList()).ToList().ForEach(x => vlvl.AddRange(x));
            item.ValueListValues = vlvl;

            return js.Serialize(item);
        }

        /// <summary>
        /// Top-level categories are those with no parent. The property values and images are those
        /// stored on the supplier GUID itself.
        /// </summary>
        public string getSupplierFrontpage()
        {
            var cat = new CategoryTemplate();
            cat.PropertyValues = _supplierdataset.PropertyValues.Where(x => x.ParentGUID.Equals(this.supplierGUID)).Select(x => ToTE(x)).ToList();
            cat.ProductImages = _supplierdataset.ProductImages.Where(x => x.ParentGUID.Equals(this.supplierGUID)).Select(x => ToTE(x)).ToList();
            cat.ChildCategories = _supplierdataset.Categories.Where(c => c.IsParentCategoryGUIDNull()).Select(x => ToTE(x)).ToList();

            return js.Serialize(cat);
        }

        /// <summary>
        /// Works like getSupplierItem for a category, adding its direct child categories and child
        /// items. PropertyValueInfos holds the category's own edited infos first, then one entry
        /// per child category, then one per child item. The child entries come from stored values
        /// only, without user edits.
        /// </summary>
        public string getSupplierCategory(string GUID, bool ChildCategories = true, bool ChildItems = true, bool OwnPropertyValues = true, bool ChildItemPropertyValues = true, bool ChildCategoryPropertyValues = true, bool ProductImages = true)
        {
            var cat = new CategoryTemplate();
            var pValues = Helpers.GetAllItemProperties(_supplierdataset, GUID, "");
            cat.Category = ToTE(_supplierdataset.Categories.FindByGUID(GUID));

            this._propertyValuesWithInfos = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, GUID, "");
            cat.PropertyValues = pValues.Select(x => ToTE(x)).ToList();
            cat.Properties = pValues.Select(x => ToTE(_supplierdataset.Properties.FindByGUID(x.PropertyGUID))).ToList();
            cat.PropertyValueInfos = new List<TE_PropertyValueInfo>();
            cat.PropertyValueInfos.Add(ToTE(GUID, new List<List<PropertyValueInfo>> { GetModifiedPropertyValues(GUID).Values.ToList() }));
            cat.ProductImages = _supplierdataset.ProductImages.Where(pv => pv.ParentGUID.Equals(GUID)).Select(x => ToTE(x)).ToList();

            // Only direct children count; grandchildren are not included.
            var children = _supplierdataset.Categories.Where(c => !c.IsParentCategoryGUIDNull()).Where(cc => cc.ParentCategoryGUID.Equals(GUID)).Select(x => x).ToList();
            cat.ChildCategories = children.Select(x => ToTE(x)).ToList();
            cat.ChildCategories.ForEach(x => cat.PropertyValueInfos.Add(ToTE(x.GUID, GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, x.GUID, ""))));
            cat.ChildItems = _supplierdataset.Items.Where(i => i.ParentCategoryGUID.Equals(GUID)).Select(x => ToTE(x)).ToList();
            cat.ChildItems.ForEach(x => cat.PropertyValueInfos.Add(ToTE(x.GUID, GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, x.GUID, ""))));

            List<ValueList> vlrl = new List<ValueList>();
            pValues.Where(x => !x.IsValueListGUIDNull()).Select(xx => _supplierdataset.ValueLists.Where(vl => vl.GUID.Equals(xx.ValueListGUID)).Select(y => ToTE(y)).ToList()).ToList().ForEach(x => vlrl.AddRange(x));
            cat.ValueLists = vlrl;
            List<ValueListValue> vlvl = new List<ValueListValue>();
            pValues.Where(x => !x.IsValueListGUIDNull()).Select(xx => _supplierdataset.ValueListValues.Where(vl => vl.ValueListGUID.Equals(xx.ValueListGUID)).Select(y => ToTE(y)).ToList()).ToList().ForEach(x => vlvl.AddRange(x));
            cat.ValueListValues = vlvl;

            return js.Serialize(cat);
        }

        /// <summary>
        /// Works like getSupplierItem but runs area-property solving over the item's attachments
        /// before user edits are merged. areaPropertyValues holds the same objects as
        /// _propertyValuesWithInfos, so whatever SolveAreaProperties changes on them appears in
        /// GetModifiedPropertyValues.
        /// </summary>
        public string getSupplierItem2(string GUID)
        {
            var item = new ItemTemplate();
            var pValues = Helpers.GetAllItemProperties(_supplierdataset, GUID, "");
            item.PropertyValues = pValues.Select(x => ToTE(x)).ToList();
            item.Properties = pValues.Select(x => ToTE(_supplierdataset.Properties.FindByGUID(x.PropertyGUID))).ToList();
            item.ProductImages = _supplierdataset.ProductImages.Where(pv => pv.ParentGUID.Equals(GUID)).Select(x => ToTE(x)).ToList();
            item.Item = ToTE(_supplierdataset.Items.FindByGUID(GUID));

            this._propertyValuesWithInfos = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, GUID, "");
            Dictionary<string, PropertyValueInfo> areaPropertyValues = new Dictionary<string, PropertyValueInfo>();
            foreach (var propvalwithinfolist in this._propertyValuesWithInfos)
            {
                foreach (var pvi in propvalwithinfolist)
                {
                    // Keyed by property name across all groups, so Add throws if one name appears
                    // in two groups.
                    areaPropertyValues.Add(pvi.PropertyName, pvi);
                }
            }
            var itemAttachments = Helpers.GetAllAttachments(_supplierdataset, GUID, _supplierGUID);
            Helpers.SolveAreaProperties(_supplierdataset, areaPropertyValues, itemAttachments, GUID);
            item.PropertyValueInfos = new List<TE_PropertyValueInfo>();
            item.PropertyValueInfos.Add(ToTE(GUID, new List<List<PropertyValueInfo>> { GetModifiedPropertyValues(GUID).Values.ToList() }));
            List<ValueList> vlrl = new List<ValueList>();
            pValues.Where(x => !x.IsValueListGUIDNull()).Select(xx => _supplierdataset.ValueLists.Where(vl => vl.GUID.Equals(xx.ValueListGUID)).Select(y => ToTE(y)).ToList()).ToList().ForEach(x => vlrl.AddRange(x));
            item.ValueLists = vlrl;
            List<ValueListValue> vlvl = new List<ValueListValue>();
            pValues.Where(x => !x.IsValueListGUIDNull()).Select(xx => _supplierdataset.ValueListValues.Where(vl => vl.ValueListGUID.Equals(xx.ValueListGUID)).Select(y => ToTE(y)).ToList()).ToList().ForEach(x => vlvl.AddRange(x));
            item.ValueListValues = vlvl;

            return js.Serialize(item);
        }

        /// <summary>
        /// Category form of getSupplierItem2: it solves area properties for the category, then adds
        /// children like getSupplierCategory. It sends every value list and value-list value in the
        /// dataset, not only the referenced ones.
        /// </summary>
        public string getSupplierCategory2(string GUID)
        {
            var cat = new CategoryTemplate();
            var pValues = Helpers.GetAllItemProperties(_supplierdataset, GUID, "");
            cat.Category = ToTE(_supplierdataset.Categories.FindByGUID(GUID));

            this._propertyValuesWithInfos = GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, GUID, "");
            cat.PropertyValues = pValues.Select(x => ToTE(x)).ToList();
            cat.Properties = pValues.Select(x => ToTE(_supplierdataset.Properties.FindByGUID(x.PropertyGUID))).ToList();
            cat.PropertyValueInfos = new List<TE_PropertyValueInfo>();
            Dictionary<string, PropertyValueInfo> areaPropertyValues = new Dictionary<string, PropertyValueInfo>();
            foreach (var propvalwithinfolist in this._propertyValuesWithInfos)
            {
                foreach (var pvi in propvalwithinfolist)
                {
                    areaPropertyValues.Add(pvi.PropertyName, pvi);
                }
            }
            var catAttachments = Helpers.GetAllAttachments(_supplierdataset, GUID, _supplierGUID);
            Helpers.SolveAreaProperties(_supplierdataset, areaPropertyValues, catAttachments, GUID);
            cat.PropertyValueInfos.Add(ToTE(GUID, new List<List<PropertyValueInfo>> { GetModifiedPropertyValues(GUID).Values.ToList() }));
            cat.ProductImages = _supplierdataset.ProductImages.Where(pv => pv.ParentGUID.Equals(GUID)).Select(x => ToTE(x)).ToList();

            var children = _supplierdataset.Categories.Where(c => !c.IsParentCategoryGUIDNull()).Where(cc => cc.ParentCategoryGUID.Equals(GUID)).Select(x => x).ToList();
            cat.ChildCategories = children.Select(x => ToTE(x)).ToList();
            cat.ChildCategories.ForEach(x => cat.PropertyValueInfos.Add(ToTE(x.GUID, GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, x.GUID, ""))));
            cat.ChildItems = _supplierdataset.Items.Where(i => i.ParentCategoryGUID.Equals(GUID)).Select(x => ToTE(x)).ToList();
            cat.ChildItems.ForEach(x => cat.PropertyValueInfos.Add(ToTE(x.GUID, GetPropertyValuesWithInfo(_supplierdataset, _prodlibdataset, x.GUID, ""))));
            cat.ValueLists = _supplierdataset.ValueLists.Select(y => ToTE(y)).ToList();
            cat.ValueListValues = _supplierdataset.ValueListValues.Select(y => ToTE(y)).ToList();

            return js.Serialize(cat);
        }
        
        /// <summary>
        /// Counts direct child items only and returns the count as text. Child categories are not
        /// counted.
        /// </summary>
        public string getChildCount(string GUID)
        {
            var items = _supplierdataset.Items.Where(i => i.ParentCategoryGUID.Equals(GUID)).Select(x => ToTE(x));

            return items.Count().ToString();
        }
        
        public void filterItems()
        {
        }
        /// <summary>
        /// Pages through a cached category. It returns the child items at positions f up to but not
        /// including t, each with the PropertyValueInfos entry at the same position. f=0 and t=20
        /// give 20 entries, and a t past either list's end throws. An unknown GUID gives an empty
        /// string.
        /// </summary>
        public string getCatChildItemsWithProp(string GUID, int f, int t)
        {
            if (supplierCategory.ContainsKey(GUID))
            {
                CategoryTemplate ncat = new CategoryTemplate();
                ncat.ChildItems = new List<Item>();
                ncat.PropertyValueInfos = new List<TE_PropertyValueInfo>();
                List<Item> ebo = new List<Item>();
                for (int i = f; i < t; i++)
                {
                    ncat.ChildItems.Add(supplierCategory[GUID].ChildItems[i]);
                    ncat.PropertyValueInfos.Add(supplierCategory[GUID].PropertyValueInfos[i]);
                }

                return js.Serialize(ncat);
            }
            return "";
        }

        /// <summary>
        /// Copies the item row into the template model, turning nullable columns into false or
        /// empty strings. Name, Index and CADPlatforms are read directly.
        /// </summary>
        public Item ToTE(SupplierDataset.ItemsRow i)
        {
            return new Item
            {
                GUID = i.GUID,
                Name = i.Name,
                ParentCategoryGUID = i.ParentCategoryGUID,
                Index = i.Index,
                CADPlatforms = i.CADPlatforms,
                ExcludeFromWebView = i.IsExcludeFromWebViewNull() ? false : i.ExcludeFromWebView,
                HTMLFileGUID = i.IsHTMLFileGUIDNull() ? "" : i.HTMLFileGUID,
                FilenameFilter = i.IsFileNameFilterNull() ? "" : i.FileNameFilter
            };
        }

        /// <summary>
        /// Same pattern for categories. A null parent becomes an empty string, which is how the
        /// page sees a top-level category.
        /// </summary>
        public Category ToTE(SupplierDataset.CategoriesRow c)
        {
            return new Category
            {
                GUID = c.GUID,
                Name = c.Name,
                ParentCategoryGUID = c.IsParentCategoryGUIDNull() ? "" : c.ParentCategoryGUID,
                Index = c.Index,
                CADPlatforms = c.CADPlatforms,
                ExcludeFromWebView = c.IsExcludeFromWebViewNull() ? false : c.ExcludeFromWebView,
                DisplaySubItemsAsPage = c.IsDisplaySubItemsAsPageNull() ? false : c.DisplaySubItemsAsPage,
                HtmlFileGUID = c.IsHTMLFileGUIDNull() ? "" : c.HTMLFileGUID,
                IsDivider = c.IsDivider
            };
        }
        /// <summary>
        /// Also looks up the property row to fill PropertyName. A value whose property row is
        /// missing throws at p.IsNameNull.
        /// </summary>
        public PropertyValue ToTE(SupplierDataset.PropertyValuesRow pv)
        {
            var p = _supplierdataset.Properties.FindByGUID(pv.PropertyGUID);
            return new PropertyValue
            {
                GUID = pv.GUID,
                ParentGUID = pv.ParentGUID,
                PropertyGUID = pv.PropertyGUID,
                Value = pv.IsValueNull() ? "" : pv.Value,
                UnitGUID = pv.IsUnitGUIDNull() ? "" : pv.UnitGUID,
                UIEditingMode = pv.UIEditingMode,
                CADPlatforms = pv.CADPlatforms,
                NotInheritable = pv.NotInheritable,
                ValueListGUID = pv.IsValueListGUIDNull() ? "" : pv.ValueListGUID,
                IsProjectProperty = pv.IsProjectProperty,
                MinValue = pv.IsMinValueNull() ? "" : pv.MinValue,
                MaxValue = pv.IsMaxValueNull() ? "" : pv.MaxValue,
                AttachmentFilenamePattern = pv.IsAttachmentFilenamePatternNull() ? "" : pv.AttachmentFilenamePattern,
                BelongsToTableView = pv.IsBelongsToTableViewNull() ? false : pv.BelongsToTableView,
                PropertyName = p.IsNameNull() ? "" : p.Name,
                ToolTip = pv.IsToolTipNull() ? "" : pv.ToolTip,
                IsAttachmentFilter = pv.IsIsAttachmentFilterNull() ? false : pv.IsAttachmentFilter
            };
        }
        /// <summary>
        /// Flattens all groups into one list under the given GUID.
        /// </summary>
        public TE_PropertyValueInfo ToTE(string GUID, List<List<PropertyValueInfo>> pvi)
        {
            return new TE_PropertyValueInfo
            {
                GUID = GUID,
                propertyValueInfos = pvi.SelectMany(x => x).ToList()
            };
        }
        /// <summary>
        /// Only the two CAD name columns are null-checked here; the type, value type and unit
        /// columns are read directly.
        /// </summary>
        public Property ToTE(SupplierDataset.PropertiesRow p)
        {
            return new Property
            {
                GUID = p.GUID,
                Name = p.Name,
                PropertyTypeGUID = p.PropertyTypeGUID,
                ValueTypeGUID = p.ValueTypeGUID,
                UnitGUID = p.UnitGUID,
                UnitTypeGUID = p.UnitTypeGUID,
                AutoCADPropertyName = p.IsAutoCADPropertyNameNull() ? "" : p.AutoCADPropertyName,
                RevitPropertyName = p.IsRevitPropertyNameNull() ? "" : p.RevitPropertyName
            };
        }
        /// <summary>
        /// ImageNumber comes from the last set flag in the order gallery, then images 1 to 6. With
        /// IsImage1 and IsImage3 both true it is 3. A gallery-only image gets 0, the same as an
        /// image with no flag.
        /// </summary>
        public ProductImage ToTE(SupplierDataset.ProductImagesRow pi)
        {
            var path = ElreRia.Helpers.GetFullFilePathOnDisk(_supplierdataset, pi.ImageFileGUID);
            int imageNumber = 0;
            if (!pi.IsIsGalleryImageNull() && pi.IsGalleryImage) imageNumber = 0;
			if (!pi.IsIsImage1Null() && pi.IsImage1) imageNumber = 1;
            if (!pi.IsIsImage2Null() && pi.IsImage2) imageNumber = 2;
            if (!pi.IsIsImage3Null() && pi.IsImage3) imageNumber = 3;
            if (!pi.IsIsImage4Null() && pi.IsImage4) imageNumber = 4;
            if (!pi.IsIsImage5Null() && pi.IsImage5) imageNumber = 5;
            if (!pi.IsIsImage6Null() && pi.IsImage6) imageNumber = 6;

            return new ProductImage
            {
                GUID = pi.GUID,
                ParentGUID = pi.ParentGUID,
                Language = pi.IsLanguageNull() ? "" : pi.Language,
                IsGalleryImage = pi.IsIsGalleryImageNull() ? false : pi.IsGalleryImage,
                ImageNumber = imageNumber,
                FilePath = path,
                ImageFileGUID = pi.ImageFileGUID
            };
        }
        /// <summary>
        /// ImageFilePath is resolved to a disk path only when an image GUID is present. Value and
        /// Index are read directly.
        /// </summary>
        public ValueListValue ToTE(SupplierDataset.ValueListValuesRow vlv)
        {
            return new ValueListValue
            {
                GUID = vlv.GUID,
                ValueListGUID = vlv.IsValueListGUIDNull() ? "" : vlv.ValueListGUID,
                PropertyValueGUID = vlv.IsPropertyValueGUIDNull() ? "" : vlv.PropertyValueGUID,
                Value = vlv.Value,
                DisplayName = vlv.IsDisplayNameNull() ? "" : vlv.DisplayName,
                Data = vlv.IsDataNull() ? "" : vlv.Data,
                SubValueListGUID = vlv.IsSubValueListGUIDNull() ? "" : vlv.SubValueListGUID,
                ImageFileGUID = vlv.IsImageFileGUIDNull() ? "" : vlv.ImageFileGUID,
                ImageFilePath = vlv.IsImageFileGUIDNull() ? "" : ElreRia.Helpers.GetFullFilePathOnDisk(_supplierdataset, vlv.ImageFileGUID),
                IndexOrder = vlv.Index
            };
        }
        public ValueList ToTE(SupplierDataset.ValueListsRow vl)
        {
            return new ValueList
            {
                GUID = vl.GUID,
                Name = vl.Name
            };
        }

        /// <summary>
        /// Drops a trailing four-digit numeric part and joins the rest without underscores, so
        /// files differing only by that number compare equal. 'beam_2019.dwg' and 'beam_2021.dwg'
        /// both give 'beam'. 'door_left.dwg' keeps both parts and gives 'doorleft.dwg'.
        /// </summary>
        string getFileNameWithoutVersionTag(string filename)
        {
            string[] sps = filename.Split(new char[] { '_' });
            if (sps.Last().Split(new char[] { '.' }).First().Length == 4)
            {
                if (sps.Last().Split(new char[] { '.' }).First().All(c => char.IsNumber(c)))
                {
                    sps = Enumerable.Reverse(sps).Skip(1).Reverse().ToArray();
                }
            }
            return sps.Aggregate((a, b) => (a + b));
        }

        /// <summary>
        /// Removes from allattachments, in place, every attachment that fails one of four checks:
        /// software version, language, the parent item's file-name filter, and value-list linking.
        /// An attachment stays only when none of the checks returns true.
        /// </summary>
        void filterAttachmentsByRules(SupplierWindow supplierWnd, List<SupplierDataset.AttachmentsRow> allattachments, Dictionary<string, PropertyValueInfo> propertyvalues)
        {
            allattachments.RemoveAll(
                new Predicate<SupplierDataset.AttachmentsRow>(
                    att =>
                    {
                        // For hosts with the Autocad, Revit or Unknown flag, an attachment is
                        // removed when its version is above the host's. It is also removed when
                        // another attachment with the same versionless file name has a higher
                        // version still within the host's. Example: host 2020 with versions 2018,
                        // 2019 and 2021 removes 2021 as too new and 2018 as superseded, leaving
                        // only 2019.
                        if ((_cadSoftware.HasFlag(ConstsAndEnums.CADSoftware.Autocad) || _cadSoftware.HasFlag(ConstsAndEnums.CADSoftware.Revit) || _cadSoftware.HasFlag(ConstsAndEnums.CADSoftware.Unknown)) &&
                            (att.SoftwareVersion > _softwareVersion ||
                            allattachments.Exists(att2 => att2.GUID != att.GUID && !att2.IsFileGUIDNull  () && getFileNameWithoutVersionTag(supplierWnd._supplierdataset.Files.FindByGUID(att2.FileGUID).Filename) == getFileNameWithoutVersionTag(supplierWnd._supplierdataset.Files.FindByGUID(att.FileGUID).Filename) && att2.SoftwareVersion > att.SoftwareVersion && att2.SoftwareVersion <= _softwareVersion)))
                            return true;
                        // Languages is a comma list with spaces removed, so 'en, sv' gives 'en'
                        // and 'sv'. An attachment whose list lacks the selected localization is
                        // removed, while a null or empty list keeps it.
                        if (!(att.IsLanguagesNull()) && (att.Languages != "") && (!att.Languages.Replace("  ", "").Replace(" ", "").Split(',').Contains(MainWindow._selectedlocalization)))
                            return true;

                        // The parent item's FileNameFilter, with <%Name%> placeholders replaced by
                        // final property values, is used as a case-insensitive regular expression.
                        // When the filter is non-empty, the attachment stays only if its file name
                        // matches. Example: filter '<%Width%>mm' with Width 200 keeps names
                        // containing '200mm'. Attachments whose parent is a category skip this
                        // check.
                        SupplierDataset.ItemsRow ItemStoringAttachment = supplierWnd._supplierdataset.Items.FindByGUID(att.ParentGUID);

                        bool attachmentnamefilterfound = false;

                        if(ItemStoringAttachment != null && !ItemStoringAttachment.IsFileNameFilterNull())
                        {
                            string itemnamefilter = ItemStoringAttachment.FileNameFilter;
                            if (itemnamefilter != "") attachmentnamefilterfound = true;
                            foreach (PropertyValueInfo pvi in propertyvalues.Values)
                                itemnamefilter = itemnamefilter.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                            Regex regex = new Regex(itemnamefilter, RegexOptions.IgnoreCase);
                            if (!string.IsNullOrEmpty(att.FileGUID) && regex.IsMatch(supplierWnd._supplierdataset.Files.FindByGUID(att.FileGUID).Filename)) attachmentnamefilterfound = false;
                        }
                        if (attachmentnamefilterfound) return true;


                        // Only the first property that is an attachment filter with a value list
                        // decides, and only for attachments with ConnectToValues set. The
                        // value-list entry whose text before '|' equals the property's final value
                        // must be in ConnectToValues, or the attachment is removed. When no entry
                        // matches, it stays.
                        foreach (PropertyValueInfo pvi in propertyvalues.Values)
                        {
                            if (pvi.PropertyValueRow != null && pvi.PropertyValueRow.ValueListGUID != null && pvi.PropertyValueRow.IsAttachmentFilter && !att.IsConnectToValuesNull())
                            {
                                foreach (var vlrow in supplierWnd._supplierdataset.ValueListValues.Cast<SupplierDataset.ValueListValuesRow>().Where(vlvr => vlvr.ValueListGUID == pvi.PropertyValueRow.ValueListGUID))
                                {
                                    if (!vlrow.IsValueNull() && pvi.FinalValue == vlrow.Value.Split('|').First())
                                    {
                                        return (!att.ConnectToValues.Contains(vlrow.GUID));
                                    }
                                }
                                break;
                            }
                        }
                        return false;
                    }));
        }

        /// <summary>
        /// Returns the infos of _propertyValuesWithInfos keyed by property name, with the user's
        /// edits for itemguid applied. It adds one boolean entry per option of each multi-property
        /// dropdown. The infos describe whatever was loaded last; itemguid only selects which user
        /// edits apply.
        /// </summary>
        public Dictionary<string, PropertyValueInfo> GetModifiedPropertyValues(string itemguid)
        {
            Dictionary<string, PropertyValueInfo> propvals = new Dictionary<string, PropertyValueInfo>();
            if (this._propertyValuesWithInfos != null)
            {
                foreach (var propvalwithinfolist in this._propertyValuesWithInfos)
                {
                    foreach (var pv in propvalwithinfolist)
                    {
                        // For a multi-property dropdown, the chosen value is the user's edit if
                        // there is one. Otherwise it is the part of FinalValue before the first
                        // '|', cut again before the first ';'. Example: 'A,B;x|C;y' gives 'A,B',
                        // so A and B are chosen.
                        if (pv.ValueTypeGUID == "valuetype_multipropertydropdown")
                        {
                            string val = pv.FinalValue;
                            bool userchosevalue = false;
                            if (this._usereditedpropertyvalues.ContainsKey(itemguid) && this._usereditedpropertyvalues[itemguid].ContainsKey(Helpers.ModifyParameterName(pv.PropertyName)))
                            {
                                val = this._usereditedpropertyvalues[itemguid][Helpers.ModifyParameterName(pv.PropertyName)];
                                userchosevalue = true;
                            }
                            List<string> finalselectedguids;
                            if (!userchosevalue)
                            {
                                string[] list1 = val.Split('|');
                                if (list1.Length > 0)
                                {
                                    string[] list2 = list1[0].Split(';');
                                    if (list2.Length > 0) val = list2[0];
                                }
                            }
                            string[] finalselected = val.Split(',');
                            finalselectedguids = new List<string>();
                            foreach (string s in finalselected) finalselectedguids.Add(s);

                            // Each '|' part of OriginalValue is a comma list of option names, then
                            // ';' and a type. Every name becomes a boolean pseudo-property, '1' if
                            // chosen and '0' if not. With 'A,B;x|C;y' and A and B chosen, the
                            // result is A=1, B=1 and C=0. Parts without ';' are skipped, and the
                            // first occurrence of a name wins.
                            foreach (string v in pv.OriginalValue.Split('|'))
                            {
                                string[] val_typ = v.Split(';');
                                if (val_typ.Length >= 2)
                                {
                                    string str_list = val_typ[0];
                                    string valuetype = val_typ[1];
                                    foreach (string l in str_list.Split(','))
                                    {
                                        if (!propvals.ContainsKey(l))
                                        {
                                            PropertyValueInfo tempp = new PropertyValueInfo();
                                            tempp.PropertyName = l;
                                            tempp.AutoCADPropertyName = l;
                                            tempp.RevitPropertyName = l;
                                            tempp.ValueTypeGUID = "valuetype_boolean";
                                            if (finalselectedguids.Contains(l)) tempp.FinalValue = "1";
                                            else tempp.FinalValue = "0";
                                            if (!propvals.ContainsKey(l)) propvals.Add(l, tempp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // User edits overwrite FinalValue on the shared info objects themselves, so the
                // change stays in _propertyValuesWithInfos after this call returns.
                foreach (var propvalwithinfolist in this._propertyValuesWithInfos)
                {
                    foreach (var pv in propvalwithinfolist)
                    {
                        string modifiedpropertyname = Helpers.ModifyParameterName(pv.PropertyName);
                        if (this._usereditedpropertyvalues.ContainsKey(itemguid) && this._usereditedpropertyvalues[itemguid].ContainsKey(modifiedpropertyname))
                        {
                            pv.FinalValue = this._usereditedpropertyvalues[itemguid][modifiedpropertyname];
                        }
                        // A name already present, including one created by the dropdown pass,
                        // shows a message box, and then Dictionary.Add throws ArgumentException.
                        if (propvals.ContainsKey(pv.PropertyName))
                        {
                            MessageBox.Show("Property '" + pv.PropertyName + "' is defined more than once");
                        }
                        propvals.Add(pv.PropertyName, pv);
                    }
                }
            }

            return propvals;
        }

        /// <summary>
        /// Returns the host product as mapped by MainWindow.GetRelatedCADSoftware for the stored
        /// version. IsAlternativeActive checks it for the Revit flag.
        /// </summary>
        public ConstsAndEnums.CADSoftware RelatedCadSoftware
        {
            get
            {
                return MainWindow.GetRelatedCADSoftware(this._cadSoftware, _softwareVersion);
            }
        }

        /// <summary>
        /// Decides whether an attachment's alternative is marked active; inactive alternatives are
        /// still listed. It is inactive when its extension is blacklisted, unless the related
        /// software has the Revit flag. It is also inactive when a non-Revit host sees a
        /// Revit-supported attachment outside a custom library, or when Bricscad cannot use it.
        /// Finally, a BcadDLL on another host or a Tekla type on a non-Tekla host is inactive.
        /// </summary>
        bool IsAlternativeActive(SupplierWindow supplierWnd, SupplierDataset.AttachmentsRow att, List<SupplierDataset.AttachmentsRow> allattachments, Dictionary<string, PropertyValueInfo> propertyvalues)
        {
            if (!this.RelatedCadSoftware.HasFlag(ConstsAndEnums.CADSoftware.Revit))
            {
                // The extension is the text after the last underscore of the file-type GUID:
                // 'Filetype_dwg' gives 'dwg'.
                var foundBlackListedAttachment = supplierWnd._supplierdataset.OpenAttachmentBlacklist.FindByExtension(att.FileTypeGUID.Split('_').Last());
	            if (foundBlackListedAttachment != null) {
	                return false;
	            }
            }
            AlternativeTypes altType;
            ConstsAndEnums.StructuralTypes structuralType;
            getAlternativeTypesWithFileTypeGUID(att.FileTypeGUID, out altType, out structuralType);
            if (_cadSoftware != ConstsAndEnums.CADSoftware.Revit)
            {
                if (IsAlternativeSupportedBy(att, ConstsAndEnums.CADSoftware.Revit))
                {
                    if (!supplierWnd._isCustomLibrary)
                    {
                        return false;
                    }
                }
            }

            if (_cadSoftware == ConstsAndEnums.CADSoftware.Bricscad)
            {
                if (!IsAlternativeSupportedBy(att, _cadSoftware, _softwareVersion))
                {
                    return false;
                }
            }
            else
            {
                if (altType == Alternative.AlternativeTypes.BcadDLL)
                {
                    return false;
                }
            }

            if (_cadSoftware != ConstsAndEnums.CADSoftware.Tekla)
            {
                if (altType == Alternative.AlternativeTypes.InsertUEL || altType == Alternative.AlternativeTypes.InsertProfile || altType == Alternative.AlternativeTypes.InsertTeklaTsep)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Maps a file-type GUID to an alternative type and, for Revit family kinds, a structural
        /// type, with braces mapped to Beam. C# and VB both map to PythonFile. Matching is exact
        /// and case-sensitive, and unknown GUIDs give OtherFile with Noderived.
        /// </summary>
        void getAlternativeTypesWithFileTypeGUID(string fileTypeGUID, out AlternativeTypes altType, out ConstsAndEnums.StructuralTypes structuralType)
        {
            altType = AlternativeTypes.OtherFile;
            structuralType = ConstsAndEnums.StructuralTypes.Noderived;
            switch (fileTypeGUID)
            {
                case "Filetype_rfa":
                    altType = AlternativeTypes.RevitFile;
                    break;
                case "Filetype_rfabeam":
                    altType = AlternativeTypes.RevitFile;
                    structuralType = ConstsAndEnums.StructuralTypes.Beam;
                    break;
                case "Filetype_rfacolumn":
                    altType = AlternativeTypes.RevitFile;
                    structuralType = ConstsAndEnums.StructuralTypes.Column;
                    break;
                case "Filetype_rfacurtainpanel":
                    altType = AlternativeTypes.RevitFile;
                    structuralType = ConstsAndEnums.StructuralTypes.CurtainPanel;
                    break;
                case "Filetype_rfacurtainmullion":
                    altType = AlternativeTypes.RevitFile;
                    structuralType = ConstsAndEnums.StructuralTypes.CurtainMullion;
                    break;
                case "Filetype_rfabrace":
                    altType = AlternativeTypes.RevitFile;
                    structuralType = ConstsAndEnums.StructuralTypes.Beam;
                    break;
                case "Filetype_dwg":
                    altType = AlternativeTypes.DWGFile;
                    break;
                case "Filetype_pdf":
                    altType = AlternativeTypes.DocumentFile;
                    break;
                case "Filetype_csharp":
                    altType = AlternativeTypes.PythonFile;
                    break;
                case "Filetype_vb":
                    altType = AlternativeTypes.PythonFile;
                    break;
                case "Filetype_dxf":
                    altType = AlternativeTypes.DXFFile;
                    break;
                case "Filetype_revittxt":
                    altType = AlternativeTypes.RevitTXT;
                    break;
                case "Filetype_dmd":
                    altType = AlternativeTypes.DMD;
                    break;
                case "Filetype_3D":
                    altType = AlternativeTypes.Import_3D;
                    break;
                case "Filetype_skp":
                    altType = AlternativeTypes.SketchupFile;
                    break;
                case "Filetype_revititemdll":
                    altType = AlternativeTypes.RevitDLL;
                    break;
                case "Filetype_bcaditemdll":
                    altType = AlternativeTypes.BcadDLL;
                    break;
                case "Filetype_teklaitemuel":
                    altType = AlternativeTypes.InsertUEL;
                    break;
                case "Filetype_teklaprofile":
                    altType = AlternativeTypes.InsertProfile;
                    break;
                case "Filetype_productcard":
                    altType = AlternativeTypes.ProductCard;
                    break;
                case "Filetype_teklatsepinstaller":
                    altType = AlternativeTypes.InsertTeklaTsep;
                    break;
                case "Filetype_archicadxml":
                    altType = AlternativeTypes.ArchicadXML;
                    break;
            }
        }

        /// <summary>
        /// Writes the mapped types onto the given alternative. DMD expansion uses it with a GUID
        /// built from each generated file's extension.
        /// </summary>
        void getAlternativeTypesWithFileTypeGUID(string fileTypeGUID, ref Alternative alternative)
        {
            AlternativeTypes altType;
            ConstsAndEnums.StructuralTypes structuralType;

            getAlternativeTypesWithFileTypeGUID(fileTypeGUID, out altType, out structuralType);

            alternative.AlternativeType = altType;
            alternative.StructuralType = structuralType;
        }

        /// <summary>
        /// An alternative counts as insertable when the host supports it and it is neither a
        /// PythonFile shown as pdf nor a Tekla installer. createAlternative uses this to choose
        /// between Insert and Open.
        /// </summary>
        bool IsAlternativeSupportedForInsertion(Alternative alt, ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion = 0)
        {
            if (IsAlternativeSupportedBy(alt, cadSoftware, cadSoftwareVersion))
            {
                if ((alt.AlternativeType == Alternative.AlternativeTypes.PythonFile && alt.Filetype == "pdf") || alt.AlternativeType == Alternative.AlternativeTypes.InsertTeklaTsep)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports false and shows a message when the DXF cannot be imported. Otherwise it loads
        /// the drawings into a DrawingObjectDictionary and reports true.
        /// </summary>
        bool dxfToPng(string source, string target)
        {
            var drawings = netDxfHelpers.ImportDXFFile(source);
            if (drawings == null)
            {
                MessageBox.Show("Could not generate thumbnail image for this DXF file");
                return false;
            }

            DrawingObjectDictionary drobjdict = new DrawingObjectDictionary();
            foreach (var drwng in drawings)
            {
                drobjdict.Add(drwng);
            }

            return true;
        }

        /// <summary>
        /// Maps a lower-case extension to an icon in the webUI icons folder of the public data
        /// folder. Anything else, including null, gets icon_file.png.
        /// </summary>
        string filetypeToImage(string filetype)
        {
            string imagefolder = Helpers.GetPublicSolritiaDataFolderPath() + "\\webUI\\resources\\icons";
            switch (filetype)
            {
                case "pdf":
                    return (FileHelpers.PathCombine(imagefolder, "icon_pdf.png"));
                case "ifc":
                    return (FileHelpers.PathCombine(imagefolder, "icon_revit.png"));
                case "obj":
                    return (FileHelpers.PathCombine(imagefolder, "icon_3d.png"));
                case "iges":
                    return (FileHelpers.PathCombine(imagefolder, "icon_3d.png"));
                case "dwg":
                    return (FileHelpers.PathCombine(imagefolder, "icon_autocad.png"));
                case "dxf":
                    return (FileHelpers.PathCombine(imagefolder, "icon_autocad.png"));
                case "rfa":
                    return (FileHelpers.PathCombine(imagefolder, "icon_revit.png"));
                case "html":
                    return (FileHelpers.PathCombine(imagefolder, "icon_html.png"));
                default:
                    return (FileHelpers.PathCombine(imagefolder, "icon_file.png"));
            }
        }

        /// <summary>
        /// The file extension decides first for dxf, pdf, dwg and ifc, with dwg grouped under dxf.
        /// Otherwise the alternative type decides, and types not listed keep the category they had.
        /// </summary>
        static void setAlternativeCategory(ref Alternative alternative)
        {
            switch (alternative.Filetype)
            {
                case "dxf":
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.dxf;
                    return;
                case "pdf":
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.pdf;
                    return;
                case "dwg":
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.dxf;
                    return;
                case "ifc":
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.none;
                    return;
            }

            switch (alternative.AlternativeType)
            {
                case ElreRia.Alternative.AlternativeTypes.DXFFile:
                case ElreRia.Alternative.AlternativeTypes.DWGFile:
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.dxf;
                    break;
                case ElreRia.Alternative.AlternativeTypes.RevitFile:
                case ElreRia.Alternative.AlternativeTypes.RevitTXT:
                case ElreRia.Alternative.AlternativeTypes.RevitDLL:
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.revit;
                    break;
                case ElreRia.Alternative.AlternativeTypes.DocumentFile:
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.pdf;
                    break;
                case ElreRia.Alternative.AlternativeTypes.BcadDLL:
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.bcad;
                    break;
                case ElreRia.Alternative.AlternativeTypes.InsertUEL:
                case ElreRia.Alternative.AlternativeTypes.InsertProfile:
                case ElreRia.Alternative.AlternativeTypes.InsertTeklaTsep:
                    alternative.AlternativeCategory = Alternative.AlternativeCategories.tekla;
                    break;
            }
        }

        /// <summary>
        /// A null file type means unsupported. Structural types come from the attachment's
        /// StructuralTypes text, falling back to the one implied by the file type, and support for
        /// any one of them is enough.
        /// </summary>
        bool IsAlternativeSupportedBy(SupplierDataset.AttachmentsRow att, ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion = 0)
        {
            if (att.IsFileTypeGUIDNull()) return false;
            AlternativeTypes alternativeType;
            ConstsAndEnums.StructuralTypes structuraltype;

            getAlternativeTypesWithFileTypeGUID(att.FileTypeGUID, out alternativeType, out structuraltype);
            List<ConstsAndEnums.StructuralTypes> strs = ConstsAndEnums.StructuralTypesFromString(att.StructuralTypes);
            if (strs.Count == 0) strs.Add(structuraltype);
            foreach (ConstsAndEnums.StructuralTypes str in strs)
            {
                if (IsAlternativeSupportedBy(alternativeType, str, cadSoftware, cadSoftwareVersion)) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the picture for an alternative in order of preference. The attachment's own
        /// thumbnail comes first when set and not 'none'. Revit-like types then get a built-in icon
        /// name, script and DXF attachments get a generated image, and anything else gets an icon
        /// by extension. The result is either a file path or a bare icon name such as
        /// Icon_revit_beam.
        /// </summary>
        private string getAlternativeImage(SupplierDataset supplierDataset, SupplierDataset.AttachmentsRow attachmentsrow, AlternativeTypes alternativeType, ConstsAndEnums.StructuralTypes structuralType)
        {

            if (attachmentsrow != null && !attachmentsrow.IsThumbnailImageFileGUIDNull() && attachmentsrow.ThumbnailImageFileGUID != "" && attachmentsrow.ThumbnailImageFileGUID != "none") return Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.ThumbnailImageFileGUID);
            switch (alternativeType)
            {
                case AlternativeTypes.RevitFile:
                case AlternativeTypes.InsertProfile:
                    // InsertProfile shares the Revit icons, chosen by structural type. Structural
                    // types not listed get the generic Revit icon.
                    switch (structuralType)
                    {
                        case ConstsAndEnums.StructuralTypes.Beam:
                            return "Icon_revit_beam";
                        case ConstsAndEnums.StructuralTypes.Column:
                            return "Icon_revit_column";
                        case ConstsAndEnums.StructuralTypes.Wall:
                            return "Icon_revit_wall";
                        case ConstsAndEnums.StructuralTypes.Floor:
                            return "Icon_revit_floor";
                        case ConstsAndEnums.StructuralTypes.Roof:
                            return "Icon_revit_roof";
                        default:
                            return "Icon_revit_generic";
                    }
                case AlternativeTypes.RevitDLL:
                    return "Icon_revit_generic";
                case AlternativeTypes.BcadDLL:
                    return "Icon_revit_generic";
                case AlternativeTypes.RevitTXT:
                    return "Icon_revit_generic";
                default:
                    // A null attachment reaches this branch only for non-Revit types, and it gets
                    // Icon_generic.
                    if (attachmentsrow == null) return "Icon_generic";
                    if (attachmentsrow.FileTypeGUID == "Filetype_csharp" || attachmentsrow.FileTypeGUID == "Filetype_vb")
                    {
                        // For C# and VB attachments, the edited property values feed shape
                        // generation, and the drawing is queued for PNG rendering to a temp file
                        // named after the attachment GUID. The path is returned before that
                        // message is handled, so the file may not exist yet.
                        CrossSection cs = new CrossSection();
                        Dictionary<string, object> minaobj = new Dictionary<string, object>();
                        // GetModifiedPropertyValues reads _propertyValuesWithInfos, so these
                        // values come from whatever was loaded last, with user edits taken for the
                        // attachment's parent GUID.
                        foreach (var pvi in GetModifiedPropertyValues(attachmentsrow.ParentGUID).Values)
                        {
                            if (pvi.PropertyName != "" && pvi.FinalValue != null) minaobj.Add(pvi.PropertyName, pvi.FinalValue);
                        }
                        if (attachmentsrow.IsFileGUIDNull()) return "";
                        string filepath1 = Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID);
                        FileInfo tmpDxfFile = new FileInfo(filepath1);
                        string dxfFilenameWithoutExtension = Path.GetFileNameWithoutExtension(filepath1);
                        var dxfDirectory = tmpDxfFile.Directory;
                        bool needsSigning = Helpers.SupplierRequiresSigning(this.supplierGUID);
                        List<Shape2D> shapes2d = null;
                        List<DrawingPrimitiveBase> dxfDrawings = null;
                        string mergeXDataFileContents = "";
                        string error = CrossSection.ReadShapesAndDrawingPrimitives(dxfFilenameWithoutExtension, dxfDirectory.FullName, minaobj, false, true, null, needsSigning, out shapes2d, out dxfDrawings, out mergeXDataFileContents);
                        // A generation error is shown but does not stop the method. Only missing
                        // drawings end it, with an empty string.
                        if (error != "")
                        {
                            MessageBox.Show(error);
                        }
                        cs.Shapes = shapes2d;
                        if (dxfDrawings == null) return "";
                        DrawingObjectDictionary drobjdict = new DrawingObjectDictionary();
                        foreach (var drwng in dxfDrawings)
                        {
                            drobjdict.Add(drwng);
                        }
                        string targetpath = Helpers.GetSolriTiaTempFolder() + "\\" + attachmentsrow.GUID;
                        Dictionary<string, object> propvaldict = new Dictionary<string, object>();
                        propvaldict.Add("drawing", drobjdict);
                        propvaldict.Add("target", targetpath);
                        ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.TriggerDXFToPNG, propvaldict));
                        return targetpath;
                    }
                    // Returns the temp path when dxfToPng succeeds, otherwise the file.png
                    // resource beside the assembly.
                    if (attachmentsrow.FileTypeGUID == "Filetype_dxf")
                    {
                        string targetpath = Helpers.GetSolriTiaTempFolder() + "\\" + attachmentsrow.GUID;
                        if (dxfToPng(ElreRia.Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID), targetpath)) return targetpath;
                        else
                            return FileHelpers.PathCombine(MainWindow.AssemblyDirectory, "resources\\file.png");
                    }
                    if (!attachmentsrow.IsFileTypeGUIDNull())
                    {
                        if (attachmentsrow.FileTypeGUID == "Filetype_rfa" || attachmentsrow.FileTypeGUID == "Filetype_revittxt" || attachmentsrow.FileTypeGUID == "Filetype_revititemdll" || attachmentsrow.FileTypeGUID == "Filetype_bcaditemdll")
                        {
                            return "Icon_revit_generic";
                        }
                    }
                    // The extension is taken without its dot, so 'part.pdf' gives 'pdf' and the
                    // pdf icon.
                    string completepath = ElreRia.Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID);
                    string extensname = Path.GetExtension(completepath)?.TrimStart('.');
                    return filetypeToImage(extensname);
            }
        }

        /// <summary>
        /// Runs a nested dispatcher loop until the queued Render-priority callback clears
        /// frame.Continue. Work queued at Render priority or higher runs before this returns. It
        /// needs the current thread's dispatcher, normally the UI thread's.
        /// </summary>
        void AllowUIToUpdate() {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
              DispatcherPriority.Render,
              new DispatcherOperationCallback(delegate (object parameter) {
                  frame.Continue = false;
                  return null;
              }), null);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Switches the scripting object to another supplier for the length of a using block and
        /// switches back in Dispose. A null, empty or already-current GUID changes nothing. Nothing
        /// is restored when the previous supplier GUID was null.
        /// </summary>
        public class SupplierScope : IDisposable
        {
            private TemplateNetScripting _tns;
            private string _previousSupplierGUID;

            public SupplierScope(TemplateNetScripting tns, string supplierGUID)
            {
                if (!string.IsNullOrEmpty(supplierGUID) && supplierGUID != tns.getSupplierGUID())
                {
                    this._tns = tns;
                    this._previousSupplierGUID = tns.getSupplierGUID();
                    // setSupplierGUID ignores a GUID that has no open window. In that case Dispose
                    // simply sets the unchanged supplier again, which setSupplierGUID treats as a
                    // no-op.
                    this._tns.setSupplierGUID(supplierGUID);
                }
            }

            public void Dispose()
            {
                if (this._tns != null && this._previousSupplierGUID != null)
                    this._tns.setSupplierGUID(this._previousSupplierGUID);
            }
        }

        /// <summary>
        /// AutoCAD, Bricscad and Tekla accept DXF, PythonFile, DMD and DWG. Revit accepts Revit
        /// files, DLLs and TXT. Bricscad also accepts its own DLL and, from version 2018, Revit
        /// files without a structural type. SketchUp accepts SketchUp files, and Tekla also accepts
        /// UEL, profiles and installers. Every other pairing is unsupported.
        /// </summary>
        bool IsAlternativeSupportedBy(AlternativeTypes altType, ConstsAndEnums.StructuralTypes strType, ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion)
        {
            if (cadSoftware == ConstsAndEnums.CADSoftware.Autocad || cadSoftware == ConstsAndEnums.CADSoftware.Bricscad || cadSoftware == ConstsAndEnums.CADSoftware.Tekla)
            {
                if (altType == AlternativeTypes.DXFFile || altType == AlternativeTypes.PythonFile || altType == AlternativeTypes.DMD || altType == AlternativeTypes.DWGFile)
                {
                    return true;
                }
            }

            if (cadSoftware == ConstsAndEnums.CADSoftware.Revit)
            {
                if (altType == AlternativeTypes.RevitFile || altType == AlternativeTypes.RevitDLL || altType == AlternativeTypes.RevitTXT)
                {
                    return true;
                }
            }

            if (cadSoftware == ConstsAndEnums.CADSoftware.Bricscad)
            {
                if (altType == AlternativeTypes.BcadDLL)
                {
                    return true;
                }
                else if (cadSoftwareVersion >= 2018 && altType == AlternativeTypes.RevitFile && strType == ConstsAndEnums.StructuralTypes.Noderived)
                {
                    return true;
                }
            }
            if (cadSoftware == ConstsAndEnums.CADSoftware.Sketchup)
            {

                if (altType == AlternativeTypes.SketchupFile)
                {
                    return true;
                }
            }
            if (cadSoftware == ConstsAndEnums.CADSoftware.Tekla)
            {
                if (altType == AlternativeTypes.InsertUEL || altType == AlternativeTypes.InsertProfile || altType == AlternativeTypes.InsertTeklaTsep)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks an already built alternative by its stored type and structural type.
        /// </summary>
        bool IsAlternativeSupportedBy(Alternative alt, ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion)
        {
            return IsAlternativeSupportedBy(alt.AlternativeType, alt.StructuralType, cadSoftware, cadSoftwareVersion);
        }

        /// <summary>
        /// Adds 100000 to Index when the host cannot use the alternative, the same shift that
        /// CreateAlternatives applies inline.
        /// </summary>
        private void pushUnsupportedAlternativeBack(Alternative a)
        {
            if (!IsAlternativeSupportedBy(a, _cadSoftware, _softwareVersion))
            {
                a.Index += 100000;
            }
        }

        /// <summary>
        /// Builds the sorted alternatives for one item or category of a supplier. It loads property
        /// values, filters attachments, and makes one alternative per attachment and structural
        /// type. It then adds Revit placeholders, expands DMD results, applies update mode and
        /// pushes unsupported entries back. It returns null when the supplier window is not open.
        /// </summary>
        public List<Alternative> CreateAlternatives(string supplierGUID, string itemOrCatGUID, bool includeInherited, bool alwaysHideAlternatives, string alternativenamefilter = "", string translation = "", bool isInitialShow = true, bool recomputeDMD = false)
        {
            var sw = MainWindow.GetSupplierWindow(supplierGUID);
            if (sw == null) return null;
            var list = new List<Alternative>();
            // Sets the window's selected item to this GUID as a side effect, and the user edits
            // below are looked up for it.
            sw.SelectedItemGUID = itemOrCatGUID;
            var cat = sw._supplierdataset.Categories.FindByGUID(itemOrCatGUID);
            if (cat == null)
            {
                string mappedGUID = itemOrCatGUID;
                // A GUID unknown as a category may be an external one. SystemExtension maps it,
                // and only this category lookup uses the mapped GUID.
                if (SystemExtension.MapExternalGuid(supplierGUID, sw._supplierdataset, ref mappedGUID))
                    cat = sw._supplierdataset.Categories.FindByGUID(mappedGUID);
            }
            if (cat != null)
            {
                // A category that shows neither sub-items as a page nor attachments gets an empty
                // list.
                if (cat.IsDisplaySubItemsAsPageNull() || !cat.DisplaySubItemsAsPage)
                    if (cat.IsShowAttachmentsNull() || !cat.ShowAttachments)
                        return new List<Alternative>();
            }
            // Overwrites the shared _propertyValuesWithInfos, so GetModifiedPropertyValues below
            // describes this item. Callers running this concurrently must hold a lock, as the
            // category methods do.
            _propertyValuesWithInfos = Helpers.GetPropertyValuesWithInfo(sw._supplierdataset, sw._prodlibdataset, itemOrCatGUID, MainWindow._selectedlocalization, supplierGUID, true);
            var propertyvalues = GetModifiedPropertyValues(sw.SelectedItemGUID);
            List<SupplierDataset.AttachmentsRow> allattachments = Helpers.GetAttachments(sw._supplierdataset, itemOrCatGUID);
            // With includeInherited, the direct attachments are replaced by the list that
            // GetAllAttachments returns for this supplier.
            if(includeInherited) allattachments = Helpers.GetAllAttachments(sw._supplierdataset, itemOrCatGUID, supplierGUID);
            filterAttachmentsByRules(sw, allattachments, propertyvalues);
            // Runs after filtering, so area properties are solved only over the attachments that
            // remain.
            Helpers.SolveAreaProperties(sw._supplierdataset, propertyvalues, allattachments, itemOrCatGUID);

            // Counts the alternatives created so far. createAlternative turns it into 1000 +
            // number for attachments without an Index, and Revit placeholders take it as their raw
            // index.
            int number = 0;
            foreach (SupplierDataset.AttachmentsRow att in allattachments)
            {
                // Attachments without a file are skipped and do not advance the count.
                if (att.IsFileGUIDNull())
                {
                    continue;
                }
                {
                    bool isActive = IsAlternativeActive(sw, att, allattachments, propertyvalues);
                    AlternativeTypes altType;
                    ConstsAndEnums.StructuralTypes structuraltype;
                    getAlternativeTypesWithFileTypeGUID(att.FileTypeGUID, out altType, out structuraltype);
                    // An attachment listing two structural types yields two alternatives sharing
                    // that attachment, each with its own number.
                    List<ConstsAndEnums.StructuralTypes> strs = ConstsAndEnums.StructuralTypesFromString(att.StructuralTypes);
                    if (strs.Count == 0) strs.Add(structuraltype);
                    foreach (ConstsAndEnums.StructuralTypes str in strs)
                    {
                        Alternative currentlistitem = createAlternative(sw._supplierdataset, propertyvalues, att, altType, str, number, itemOrCatGUID, supplierGUID, isActive);
                        if (currentlistitem != null)
                        {
                            list.Add(currentlistitem);
                            number++;
                        }
                    }
                }
            }
            {

                // For Revit hosts, each of IsStructuralFloorObject, IsStructuralRoofObject and
                // IsStructuralWallObject that is present adds a placeholder Revit alternative for
                // that type. This happens only when no Revit-file alternative covers the type yet.
                // Only the presence of the property is checked, not its value.
                if(_cadSoftware == ConstsAndEnums.CADSoftware.Revit)
                {
                    List<ConstsAndEnums.StructuralTypes> missingInsertTypes = new List<ConstsAndEnums.StructuralTypes>();
                    if (propertyvalues.ContainsKey("IsStructuralFloorObject"))
                    {
                        missingInsertTypes.Add(ConstsAndEnums.StructuralTypes.Floor);
                    }
                    if (propertyvalues.ContainsKey("IsStructuralRoofObject"))
                    {
                        missingInsertTypes.Add(ConstsAndEnums.StructuralTypes.Roof);
                    }
                    if (propertyvalues.ContainsKey("IsStructuralWallObject"))
                    {
                        missingInsertTypes.Add(ConstsAndEnums.StructuralTypes.Wall);
                    }
                    foreach (ConstsAndEnums.StructuralTypes strType in missingInsertTypes) {
                        var found = list.Find(x => x.AlternativeType == AlternativeTypes.RevitFile && x.StructuralType == strType);
                        if (found == null) {
                            Alternative currentlistitem = createAlternative(sw._supplierdataset, propertyvalues, null, AlternativeTypes.RevitFile, strType, number, itemOrCatGUID, supplierGUID, true);
                            if (currentlistitem != null) {
                                list.Add(currentlistitem);
                                number++;
                            }
                        }
                    }
                }

                // Each dmd alternative is replaced, at its place in the order, by a loading
                // placeholder or by one alternative per generated DXF and export file. Other
                // alternatives pass through unchanged.
                if (list.Any(x => x.Filetype == "dmd"))
                {
                    List<Alternative> tmplist = new List<Alternative>();
                    foreach (var a in list)
                    {
                        if (a.Filetype == "dmd")
                        {
                            if (DMDNotInitialized)
                            {
                                var ad = new Alternative
                                {
                                    Text = "Loading...",
                                    ImagePath = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "webUI\\resources\\icons\\prodlib_loadingicon_transparent.gif"),
                                    Filetype = "",
                                    AlternativeType = AlternativeTypes.Undefined,
                                    AlternativeFunctionality = a.AlternativeFunctionality,
                                    AttachmentGUID = "",
                                    FilePath = "",
                                    ItemGUID = a.ItemGUID, Index=a.Index
                                };
                                tmplist.Add(ad);
                            }
                            else
                            {
                                List<string> dxfpaths = FreeCADHelper.getDxfFilePaths(a.FilePath);
                                List<string> exportpaths = FreeCADHelper.getExportFilePaths(a.FilePath);
                                var tmpp = dxfpaths.Concat(exportpaths).ToList();
                                foreach (var dp in tmpp)
                                {
                                    var ad = new Alternative();
                                    string filename = Path.GetFileNameWithoutExtension(dp);
                                    // The display text is the second underscore part of the
                                    // generated file name in upper case, so 'part_front_v2.dxf'
                                    // gives 'FRONT'. A name with no underscore is used whole.
                                    string[] sp = filename.Split(new char[] { '_' });
                                    if (sp.Length > 1)
                                        ad.Text = sp[1].ToUpperInvariant();
                                    else
                                        ad.Text = filename;
                                    ad.Filetype = Path.GetExtension(dp).Replace(".", "");
                                    // The type comes from 'Filetype_' plus the extension, so only
                                    // extensions matching a known file-type GUID exactly, case
                                    // included, get a real type.
                                    getAlternativeTypesWithFileTypeGUID("Filetype_" + (string)ad.Filetype, ref ad);
                                    if (IsAlternativeSupportedForInsertion(ad, _cadSoftware, _softwareVersion))
                                        ad.AlternativeFunctionality = AlternativeFunctionalities.Insert;
                                    else
                                        ad.AlternativeFunctionality = AlternativeFunctionalities.Open;

                                    // Without recomputeDMD, the outputs get a loading icon and an
                                    // empty FilePath. With it, DXFs get a thumbnail rendered from
                                    // a '_THUMBNAIL' sibling file, and other files get an
                                    // extension icon.
                                    if (recomputeDMD)
                                    {
                                        if (ad.AlternativeType == AlternativeTypes.DXFFile)
                                        {
                                            // Example: C:\out\part_front.dxf looks for
                                            // C:\out\part_front_THUMBNAIL.dxf.
                                            string tmpDxfFilePath = Path.GetDirectoryName(dp) + "\\" + Path.GetFileNameWithoutExtension(dp) + "_THUMBNAIL" + Path.GetExtension(dp);
                                            string targetpath = Helpers.GetSolriTiaTempFolder() + "\\" + ElreRia.Helpers.CreateGUID() + ".png";
                                            if (dxfToPng(tmpDxfFilePath, targetpath))
                                                ad.ImagePath = targetpath;
                                            else
                                                ad.ImagePath = FileHelpers.PathCombine(MainWindow.AssemblyDirectory, "resources\\file.png");
                                        }
                                        else
                                        {
                                            ad.ImagePath = filetypeToImage((string)ad.Filetype);
                                        }
                                    }
                                    else
                                        ad.ImagePath = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "webUI\\resources\\icons\\prodlib_loadingicon_transparent.gif"); ;

                                    ad.AttachmentGUID = "";
                                    ad.FilePath = recomputeDMD ? dp : "";
                                    // Generated entries inherit the dmd alternative's item and
                                    // index, so they sort together. DXF entries also keep its text
                                    // overlay, while others get empty text at '0;0'.
                                    ad.ItemGUID = a.ItemGUID; ad.Index = a.Index;
                                    ad.TextInDXF = ad.AlternativeType == AlternativeTypes.DXFFile ? a.TextInDXF : "";
                                    ad.TextPositionInDXF = ad.AlternativeType == AlternativeTypes.DXFFile ? a.TextPositionInDXF : "0;0";
                                    setAlternativeCategory(ref ad);
                                    tmplist.Add(ad);
                                }
                            }
                        }
                        else
                        {
                            tmplist.Add(a);
                        }
                    }

                    list = tmplist;
                }

                // In update mode, Insert alternatives whose text lacks 'legend' are renamed
                // 'Update', or dropped when Revit update is disabled for this item. All others are
                // kept unchanged.
                if(updateMode)
                {
                    var temp = new List<Alternative>();
                    foreach (var li in list)
                    {
                        if(li.AlternativeFunctionality == AlternativeFunctionalities.Insert && !li.Text.ToLower().Contains("legend"))
                        {
                            if (!Helpers.IsRevitUpdateEnabledForItem(sw._supplierdataset, supplierGUID, itemOrCatGUID)) continue;
                            li.Text = li.FunctionalityText = "Update";
                        }
                        temp.Add(li);
                    }
                    list = temp;
                }

                // For these four hosts, unsupported alternatives get 100000 added so they sort
                // behind supported ones. Example: attachment Index 5 gives 10005, or 110005 when
                // unsupported.
                if (_cadSoftware == ConstsAndEnums.CADSoftware.Revit ||
                    _cadSoftware == ConstsAndEnums.CADSoftware.Autocad ||
                    _cadSoftware == ConstsAndEnums.CADSoftware.Bricscad ||
                    _cadSoftware == ConstsAndEnums.CADSoftware.Tekla)
                {
                    list.ForEach(a =>
                    {
                        if (!IsAlternativeSupportedBy(a, _cadSoftware, _softwareVersion))
                        {
                            a.Index += 100000;
                        }
                    }
                   );
                }

                // Sorts ascending by Index. List.Sort is unstable, so entries with equal indexes,
                // such as expanded DMD outputs, have no guaranteed order among themselves.
                list.Sort(new Comparison<Alternative>((a, b) => a.Index.CompareTo(b.Index)));
                return list;
            }
        }

        /// <summary>
        /// Fills one Alternative from an attachment, or builds a Revit insert placeholder when the
        /// attachment is null. It returns null only in update mode, for a Revit file whose item has
        /// Revit update disabled.
        /// </summary>
        private Alternative createAlternative(SupplierDataset supplierDataset, Dictionary<string, PropertyValueInfo> propertyvalues, SupplierDataset.AttachmentsRow attachmentsrow, Alternative.AlternativeTypes alternativetype, ConstsAndEnums.StructuralTypes structuralType, int index, string itemOrCatGUID, string supplierGUID, bool isActive)
        {
            Alternative newalternative = new Alternative();
            newalternative.ItemGUID = itemOrCatGUID;
            newalternative.SupplierGUID = supplierGUID;
            newalternative.IsActive = isActive;
            newalternative.AlternativeCategory = Alternative.AlternativeCategories.none;
            if (attachmentsrow == null)
            {
                newalternative.AlternativeType = alternativetype;
                newalternative.AlternativeFunctionality = Alternative.AlternativeFunctionalities.Insert;
                newalternative.Index = index;
                newalternative.StructuralType = structuralType;
                newalternative.Text = MainWindow.getLocalizedText("Revit file");
                newalternative.Filetype = "";
                newalternative.AlternativeCategory = Alternative.AlternativeCategories.revit;
            }
            else
            {
                // A null Name is written back to the row as empty, which changes the dataset, and
                // such alternatives get no Text from the attachment.
                if (attachmentsrow.IsNameNull()) attachmentsrow.Name = "";
                if (!attachmentsrow.IsNameNull() && attachmentsrow.Name != "") newalternative.Text = MainWindow.getLocalizedText(attachmentsrow.Name);

                newalternative.FilePath = Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID);
                newalternative.AlternativeType = alternativetype;
                newalternative.StructuralType = structuralType;
                newalternative.AttachmentGUID = attachmentsrow.GUID;

                // PythonFile alternatives show as pdf for text-document attachments and as dxf
                // otherwise. The DLL types get fixed labels and default 'Insert' text. All other
                // types take the lower-cased text after the last dot of the file path.
                if (newalternative.AlternativeType == Alternative.AlternativeTypes.PythonFile)
                {
                    if (attachmentsrow.AttachmentTypeGUID == "atttype_textdocument")
                    {
                        newalternative.Filetype = "pdf";
                        newalternative.AlternativeCategory = Alternative.AlternativeCategories.pdf;
                    }
                    else
                    {
                        newalternative.Filetype = "dxf";
                        newalternative.AlternativeCategory = Alternative.AlternativeCategories.dxf;
                    }
                }
                else if (newalternative.AlternativeType == Alternative.AlternativeTypes.RevitDLL)
                {
                    newalternative.Filetype = "Revit";
                    newalternative.AlternativeCategory = Alternative.AlternativeCategories.revit;
                    if (string.IsNullOrEmpty(newalternative.Text)) newalternative.Text = "Insert";
                }
                else if (newalternative.AlternativeType == Alternative.AlternativeTypes.BcadDLL)
                {
                    newalternative.Filetype = "Bcad";
                    newalternative.AlternativeCategory = Alternative.AlternativeCategories.bcad;
                    if (string.IsNullOrEmpty(newalternative.Text)) newalternative.Text = "Insert";
                }
                else
                {
                    newalternative.Filetype = (newalternative.FilePath.Split('.').Last()).ToLower();
                    setAlternativeCategory(ref newalternative);
                }

                if (IsAlternativeSupportedForInsertion(newalternative, _cadSoftware, _softwareVersion))
                    newalternative.AlternativeFunctionality = Alternative.AlternativeFunctionalities.Insert;
                else
                    newalternative.AlternativeFunctionality = Alternative.AlternativeFunctionalities.Open;

                // Ordering bands: an attachment without an Index gets 1000 + index, and one with
                // an Index gets 10000 + Index, so unindexed attachments sort first. Example: one
                // built when the count is 2 gets 1002, and one with Index 7 gets 10007.
                if (attachmentsrow.IsIndexNull())
                {
                    newalternative.Index = 1000 + index;
                }
                else
                {
                    newalternative.Index = 10000 + attachmentsrow.Index;
                }

                // TextInDXF comes from the parent item, or from the parent category when no item
                // matches the attachment's parent GUID.
                var item = supplierDataset.Items.FindByGUID(attachmentsrow.ParentGUID);
                var cat = item == null ? supplierDataset.Categories.FindByGUID(attachmentsrow.ParentGUID) : null;
                string dyntext = ""; ;
                if (item != null)
                {
                    dyntext = item.IsTextInDXFNull() ? null : item.TextInDXF; 
                }
                else
                {
                    dyntext = cat.IsTextInDXFNull() ? null : cat.TextInDXF;
                }
                // Placeholders such as <%Width%> are replaced with final values, so 'W=<%Width%>'
                // with Width 200 gives 'W=200'. The position defaults to '0;0'.
                if (dyntext != null && dyntext != "")
                {
                    foreach (PropertyValueInfo pvi in propertyvalues.Values)
                        dyntext = dyntext.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                    newalternative.TextInDXF = dyntext;
                    string textpos = "";
                    if (!attachmentsrow.IsTextPositionInDXFNull() && attachmentsrow.TextPositionInDXF != "") textpos = attachmentsrow.TextPositionInDXF;
                    else textpos = "0;0";
                    newalternative.TextPositionInDXF = textpos;
                }

                if (!attachmentsrow.IsFunctionalityTextNull() && attachmentsrow.FunctionalityText != "") newalternative.FunctionalityText = attachmentsrow.FunctionalityText;

                if (updateMode && newalternative.AlternativeType == Alternative.AlternativeTypes.RevitFile)
                {
                    if (Helpers.IsRevitUpdateEnabledForItem(supplierDataset, supplierGUID, itemOrCatGUID)) newalternative.FunctionalityText = "Update";
                    else return null;
                }

                if (!attachmentsrow.IsFunctionalityImageGUIDNull() && attachmentsrow.FunctionalityImageGUID != "" && attachmentsrow.FunctionalityImageGUID != "<none>") newalternative.FunctionalityImagePath = Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FunctionalityImageGUID);
            }

            // Text is replaced by an 'Insert as ...' label for the six listed structural types.
            // This happens when FunctionalityText starts with 'insert' in any case, and always for
            // the placeholder without an attachment. Other structural types keep their text.
            if ((!String.IsNullOrEmpty(newalternative.FunctionalityText) && newalternative.FunctionalityText.ToLower().StartsWith("insert")) || attachmentsrow == null)
            {
                switch (newalternative.StructuralType)
                {
                    case ConstsAndEnums.StructuralTypes.Wall:
                        newalternative.Text = MainWindow.getLocalizedText("Insert as wall");
                        break;
                    case ConstsAndEnums.StructuralTypes.Floor:
                        newalternative.Text = MainWindow.getLocalizedText("Insert as floor");
                        break;
                    case ConstsAndEnums.StructuralTypes.Ceiling:
                        newalternative.Text = MainWindow.getLocalizedText("Insert as ceiling");
                        break;
                    case ConstsAndEnums.StructuralTypes.Roof:
                        newalternative.Text = MainWindow.getLocalizedText("Insert as roof");
                        break;
                    case ConstsAndEnums.StructuralTypes.Beam:
                        newalternative.Text = MainWindow.getLocalizedText("Insert as beam");
                        break;
                    case ConstsAndEnums.StructuralTypes.Column:
                        newalternative.Text = MainWindow.getLocalizedText("Insert as column");
                        break;
                }
            }
            // Computed last, because the image choice depends on the final type and structural
            // type.
            newalternative.ImagePath = getAlternativeImage(supplierDataset, attachmentsrow, newalternative.AlternativeType, newalternative.StructuralType);
            return newalternative;
        }
    }
}
