/*
 * Builds the supplier tabs of a CAD-side panel and answers searches over them. GeneratePanels
 * reads the supplier and installed-supplier XML datasets and keeps only suppliers whose
 * CADPlatforms bit flags include the current platform. It places each one in a user-defined group
 * tab or the "Libraries" tab, adds "My libraries" tabs from the custom datasets, and records every
 * tab's items in the static SuppliersTab_Members map. GenerateSearchResults filters that map by
 * text, tags and classifications, so it depends on SuppliersTab_Members and CurrentSearch having
 * been set, which GeneratePanels does. The remaining members fetch classification data as JSON
 * from a web API, or from a local dataset, and cache it in static fields for the life of the
 * process.
 */
using ElreRia;
using ProdLib_Common;
using static ProdLib_Common.ConstsAndEnums;
using DaldeVo;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace MelsaZa
{
    /// <summary>
    /// One flat node of a classification tree, filled from JSON. ParentGUID links a node to its
    /// parent and is null when the JSON has no ParentGUID or holds JSON null there.
    /// </summary>
    public class ClassificationValue
    {
        public string GUID { get; set; }
        public string ParentGUID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// All state is static, so every caller in the process shares the same tabs, search settings
    /// and classification caches.
    /// </summary>
    public class Generator
    {
        /// <summary>
        /// Maps each tab to the items shown in it. It is null until GeneratePanels runs, is
        /// replaced on every run, and is the only source GenerateSearchResults searches.
        /// </summary>
        public static Dictionary<SupplierList, List<ManagerPanel_ListItem>> SuppliersTab_Members = null;

        /// <summary>
        /// Holds the classifications  of the suppliers. Only one level provided.
        /// </summary>
        private static Dictionary<string, List<string>> _supplierTopLvlClassifications = null;

        /// <summary>
        /// Holds the detailed classifications of the suppliers, by supplier GUID.
        /// </summary>
        private static Dictionary<string, List<string>> _supplierDetailedClassifications = new Dictionary<string, List<string>>();

        /// <summary>
        /// Cached classification values for each node.
        /// </summary>
        private static Dictionary<string, List<ClassificationValue>> _nodeClassifications = new Dictionary<string, List<ClassificationValue>>();

        /// <summary>
        /// Cached full classification tree (flat list of all ClassificationValue entries).
        /// </summary>
        private static List<ClassificationValue> _allClassifications = null;

        /// <summary>
        /// List of top level classifications, loaded once from local classification dataset.
        /// </summary>
        private static List<ClassificationProperties> _topLvlClassifications = null;

        /// <summary>
        /// Holds the search settings, it is used to filter the suppliers by filters.
        /// </summary>
        public static SearchSettings CurrentSearch = null;

        /// <summary>
        /// True if the Search Results Panel will be Visible (filters are being used in the search field)
        /// </summary>
        public static bool SearchResultsVisible = false;

        /// <summary>
        /// True if the panel is offline (no internet connection, or maintenance progress)
        /// </summary>
        public static bool PanelIsOffline = false;

        /// <summary>
        /// Current selected panel as tab name
        /// </summary>
        public static string ActiveTabName = "";

        /// <summary>
        /// Returns the tabs in this order: group tabs in user-settings order, then "Libraries",
        /// then any "My libraries" tabs. It returns an empty list when either dataset file is
        /// missing or unreadable. By then SuppliersTab_Members and CurrentSearch have already been
        /// reset, so a later search finds nothing.
        /// </summary>
        public static List<SupplierList> GeneratePanels(PanelSettings.ThemeColors defaultThemeColor, CADSoftware cadSoft)
        {
            SearchResultsVisible = false;
            // A fresh SearchSettings discards any filters from the previous search.
            CurrentSearch = new SearchSettings();
            List<SupplierList> PanelItemsPages = new List<SupplierList>();
            SuppliersTab_Members = new Dictionary<SupplierList, List<ManagerPanel_ListItem>>();

            SolriTiaDataset solritiaDataset = new SolriTiaDataset();
            InstalledSuppliersDataset installedSuppliersDataset = new InstalledSuppliersDataset();
            string localDataPath = Helpers.GetSolriTiaDatasetPath();
            string installedSupplierDataPath = Helpers.GetInstalledSuppliersDatasetPath();

            if (!File.Exists(installedSupplierDataPath) || !File.Exists(localDataPath))
                return PanelItemsPages;

            try
            {
                solritiaDataset.SafeReadXml(localDataPath);
                installedSuppliersDataset.SafeReadXml(installedSupplierDataPath);
            }
            catch (Exception e)
            {
                e.ToString();
                return PanelItemsPages;
            }

            HashSet<string> currentSoftwareEnabledSuppliers = new HashSet<string>();
            // CADPlatforms is treated as bit flags. For example, CADPlatforms 3 and (int)cadSoft 2
            // give 3 & 2 = 2, so the supplier is kept; (int)cadSoft 4 gives 0, so it is dropped.
            // Rows with a null CADPlatforms are always dropped.
            solritiaDataset.Suppliers.Where(x => !x.IsCADPlatformsNull() && (x.CADPlatforms & (int)cadSoft) > 0).ToList().ForEach(x => currentSoftwareEnabledSuppliers.Add(x.GUID));

            // The HashSet keeps a supplier once even when the installed dataset lists its GUID
            // more than once. The nested loops compare every installed row with every supplier
            // row.
            HashSet<SolriTiaDataset.SuppliersRow> installedSuppliersList = new HashSet<SolriTiaDataset.SuppliersRow>();
            foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in installedSuppliersDataset.InstalledSuppliers)
            {
                foreach (SolriTiaDataset.SuppliersRow item in solritiaDataset.Suppliers)
                {
                    if (item.GUID == row.SupplierGUID && currentSoftwareEnabledSuppliers.Contains(row.SupplierGUID))
                    {
                        installedSuppliersList.Add(item);
                    }
                }
            }

            List<SolriTiaDataset.SuppliersRow> installedSuppliers = installedSuppliersList.ToList();
            // Sorts by Name with string.CompareTo, which is culture-sensitive. This order decides
            // the order of items inside each tab.
            installedSuppliers.Sort((emp1, emp2) => emp1.Name.CompareTo(emp2.Name));

            // Maps a supplier GUID to the custom group tab it belongs to.
            Dictionary<string, SupplierList> suppliersTab_GroupMembers = new Dictionary<string, SupplierList>();

            string userSettingsDataPath = Helpers.GetUserSettingsDatasetPath();
            UserSettings userSettings = new UserSettings();
            if (File.Exists(userSettingsDataPath))
            {
                try
                {
                    userSettings.SafeReadXml(userSettingsDataPath);
                    for (int i = 0; i < userSettings.Groups.Count; i++)
                    {
                        // Keeps only group entries whose GUID matches an installed,
                        // platform-enabled supplier. A group with no such entry gets no tab.
                        List<UserSettings.SupplierGUIDRow> items = userSettings.Groups[i].GetSupplierGUIDRows().Where(x => (installedSuppliers.Any(item => item.GUID == x.SupplierGUID_Column.ToString()))).ToList();
                        if (items != null && items.Count > 0)
                        {
                            PanelSettings panelSettings = new PanelSettings(userSettings.Groups[i].Name, cadSoft, defaultThemeColor);
                            SupplierList groupedTabItem = new SupplierList(panelSettings);
                            PanelItemsPages.Add(groupedTabItem);
                            items.ForEach(x =>
                            {
                                // Dictionary.Add throws if the same GUID appears in two groups.
                                // The empty catch below then stops processing the remaining
                                // groups, but tabs already added to PanelItemsPages stay.
                                suppliersTab_GroupMembers.Add(x.SupplierGUID_Column.ToString(), groupedTabItem);
                            });
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // The "Libraries" tab is always added after the group tabs, even when no supplier ends
            // up in it.
            SupplierList AllSuppliers_PanelTab = new SupplierList(new PanelSettings("Libraries", cadSoft, defaultThemeColor));
            PanelItemsPages.Add(AllSuppliers_PanelTab);

            foreach (SolriTiaDataset.SuppliersRow supplier in installedSuppliers)
            {
                // Pre-installed suppliers ignore group membership: they always go to "Libraries"
                // and are placed at the front of it.
                bool IsPreInstalled = !supplier.IsPreInstalledNull() && supplier.PreInstalled;

                SupplierList tabContainer = null;
                //Check if the supplier is a member of one of the custom tabs
                if (IsPreInstalled || !suppliersTab_GroupMembers.TryGetValue(supplier.GUID, out tabContainer))
                {
                    tabContainer = AllSuppliers_PanelTab; //this is the Libraries tab
                }

                // A tab's item list is created only when its first supplier arrives. A group tab
                // whose supplier went to "Libraries" has no entry here and never receives
                // SetListItems.
                if (!SuppliersTab_Members.TryGetValue(tabContainer, out _))
                {
                    SuppliersTab_Members.Add(tabContainer, new List<ManagerPanel_ListItem>());
                }

                // AutoCAD items get a command line carrying the GUID, Revit items get the bare
                // GUID, and any other platform gets an empty string.
                string commandId = "";
                if (cadSoft == CADSoftware.AutoCAD)
                {
                    commandId = "PRODLIB_SHOWUI " + supplier.GUID;
                }
                else if (cadSoft == CADSoftware.Revit)
                {
                    commandId = supplier.GUID;
                }

                // A null Tags value becomes int.MaxValue, with every flag bit set.
                // GenerateSearchResults lets such items pass any tag filter.
                ManagerPanel_ListItem listItem = new ManagerPanel_ListItem()
                {
                    Title = supplier.Name,
                    CommandId = commandId,
                    GUID = supplier.GUID,
                    ImageData = Helpers.GetSupplierSmallLogoImage(supplier.GUID).ImageToImageSource(),
                    Tags = (SupplierTags)(supplier.IsTagsNull() ? int.MaxValue : supplier.Tags)
                };

                if (IsPreInstalled)
                {
                    // Each pre-installed item is inserted at index 0, so pre-installed items come
                    // first but in reverse name order. For example, pre-installed A then B give
                    // [B, A, ...].
                    SuppliersTab_Members[tabContainer].Insert(0, listItem);
                }
                else
                {
                    SuppliersTab_Members[tabContainer].Add(listItem);
                }
            }

            // Runs before the SetListItems loop so the "My libraries" tabs it registers in
            // SuppliersTab_Members also get their items.
            GenerateMyLibrariesPanel(false, defaultThemeColor, cadSoft, ref PanelItemsPages);
            foreach (SupplierList l in SuppliersTab_Members.Keys)
            {
                l.SetListItems(SuppliersTab_Members[l]);
            }

            return PanelItemsPages;
        }

        /// <summary>
        /// Generates the My Libraries panel
        /// </summary>
        /// <param name="useLocalCustomLibPath"></param>
        /// <param name="defaultThemeColor"></param>
        /// <param name="cadSoft"></param>
        /// <param name="panelList">The panel list to add to</param>
        private static void GenerateMyLibrariesPanel(bool useLocalCustomLibPath, PanelSettings.ThemeColors defaultThemeColor, CADSoftware cadSoft, ref List<SupplierList> panelList)
        {
            // Builds one "My libraries" tab from the custom datasets at the path chosen by
            // useLocalCustomLibPath. If client settings enable the centralized data path, a call
            // with false first recurses once with true, so that tab is added before the one from
            // the false path. Both tabs may exist with the same name. The recursion stops there
            // because the nested call has useLocalCustomLibPath set. The empty catch leaves
            // panelList with whatever was added before a failure.
            try
            {
                string customInstalledSuppliersDataPath = Helpers.GetCustomInstalledSuppliersDatasetPath(useLocalCustomLibPath);
                string customLocalDataPath = Helpers.GetCustomSolriTiaDatasetPath(useLocalCustomLibPath);
                InstalledSuppliersDataset customInstalledSupplierDataset = new InstalledSuppliersDataset();

                // If a user set a network path then we must first check for the files at the network path:
                ProdLib_Common.ClientSettings.ClientSettings clientSettings = new ProdLib_Common.ClientSettings.ClientSettings();
                if (File.Exists(Helpers.GetClientSettingsDatasetPath()))
                {
                    clientSettings.SafeReadXml(Helpers.GetClientSettingsDatasetPath(), ReadXmlExtension.Mode.IgnoreSchema);
                    // Recursion happens only from the outer call and only when the first Singles
                    // row has UseCentralizedDataPath set.
                    if (!useLocalCustomLibPath && clientSettings.Singles.Count > 0)
                    {
                        if (clientSettings.Singles[0].UseCentralizedDataPath)
                        {
                            GenerateMyLibrariesPanel(true, defaultThemeColor, cadSoft, ref panelList);
                        }
                    }
                }

                customInstalledSupplierDataset.SafeReadXml(customInstalledSuppliersDataPath, ReadXmlExtension.Mode.BestEffort);
                if (customInstalledSupplierDataset.InstalledSuppliers.Count > 0)
                {
                    SupplierList AllCustomSuppliers_PanelTab = new SupplierList(new PanelSettings("My libraries", cadSoft, defaultThemeColor));
                    int customIndexCounter = 0;
                    foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in customInstalledSupplierDataset.InstalledSuppliers)
                    {
                        // Rows without an Index get 0, 1, 2… in file order before sorting. For
                        // example, indices [null, 5, null] become [0, 5, 1].
                        if (row.IsIndexNull())
                        {
                            row.Index = customIndexCounter++;
                        }
                    }
                    List<InstalledSuppliersDataset.InstalledSuppliersRow> customInstalledSuppliers = customInstalledSupplierDataset.InstalledSuppliers.ToList();
                    customInstalledSuppliers.Sort(new InstalledSuppliersRowIndexComparer());
                    int test = customInstalledSuppliers.Count;

                    SolriTiaDataset localSolriTiaDataset = new SolriTiaDataset();
                    if (File.Exists(customLocalDataPath))
                    {
                        localSolriTiaDataset.SafeReadXml(customLocalDataPath, ReadXmlExtension.Mode.BestEffort);
                        foreach (InstalledSuppliersDataset.InstalledSuppliersRow row in customInstalledSuppliers)
                        {
                            // Matches the custom row to a supplier row by GUID. A row with a null
                            // SupplierGUID matches nothing, and only the first match is used.
                            EnumerableRowCollection<SolriTiaDataset.SuppliersRow> installedData = localSolriTiaDataset.Suppliers.Cast<SolriTiaDataset.SuppliersRow>().Where(suppliersrow => !row.IsSupplierGUIDNull() && suppliersrow.GUID == row.SupplierGUID);
                            if (installedData.Count() > 0)
                            {
                                SolriTiaDataset.SuppliersRow data = installedData.First();

                                // We no longer add any suppliers that do not support that platform, because it was confusing for users when they were trying to install from there and 
                                // supported suppliers had to be filtered.
                                if (!data.IsCADPlatformsNull() && (data.CADPlatforms & (int)cadSoft) > 0)
                                {
                                    // The tab is registered and added to panelList only when its
                                    // first qualifying supplier is found, so no empty "My
                                    // libraries" tab is ever shown.
                                    bool alreadyAdded = SuppliersTab_Members.TryGetValue(AllCustomSuppliers_PanelTab, out _);
                                    if (!alreadyAdded)
                                    {
                                        panelList.Add(AllCustomSuppliers_PanelTab);
                                        SuppliersTab_Members.Add(AllCustomSuppliers_PanelTab, new List<ManagerPanel_ListItem>());
                                    }

                                    string commandId = "";
                                    if (cadSoft == CADSoftware.AutoCAD)
                                    {
                                        commandId = "PRODLIB_SHOWUI " + row.SupplierGUID;
                                    }
                                    else if (cadSoft == CADSoftware.Revit)
                                    {
                                        commandId = row.SupplierGUID;
                                    }
                                    // Custom items always get Tags int.MaxValue, so tag filters
                                    // never exclude them. Their order follows the sorted custom
                                    // rows, with no pre-installed reordering.
                                    SuppliersTab_Members[AllCustomSuppliers_PanelTab].Add(new ManagerPanel_ListItem()
                                    {
                                        Title = data.Name,
                                        CommandId = commandId,
                                        GUID = row.SupplierGUID,
                                        ImageData = Helpers.GetSupplierSmallLogoImage(data.GUID).ImageToImageSource(),
                                        Tags = (SupplierTags)int.MaxValue
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        localSolriTiaDataset.SafeReadXml(customLocalDataPath, ReadXmlExtension.Mode.BestEffort);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a new "Search Results" tab from the items in SuppliersTab_Members, applying text,
        /// tag and classification filters in that order.
        /// </summary>
        public static SupplierList GenerateSearchResults(PanelSettings.ThemeColors defaultThemeColor, CADSoftware cadSoft)
        {
            SearchResultsVisible = true;
            SupplierList searchResultsPanel = new SupplierList(new PanelSettings("Search Results", cadSoft, defaultThemeColor));
            List<ManagerPanel_ListItem> searchResults = new List<ManagerPanel_ListItem>();

            // Only spaces are trimmed. An empty search text matches every item, because
            // Contains("") is true.
            var searchText = CurrentSearch.SearchText.ToLower().Trim(' ');

            foreach (var l in SuppliersTab_Members.Values)
            {
                foreach (var item in l)
                {
                    // Case-insensitive substring match on the title, done by lowering both sides.
                    // An item that sits in two tabs is added twice.
                    if (item.Title.ToLower().Contains(searchText))
                        searchResults.Add(item);
                }
            }

            if (CurrentSearch.SupplierTags.Count > 0)
            {
                // Every selected tag must share at least one bit with the item's tags. For
                // example, item tags 0b0101 pass tags 0b0001 and 0b0100, but fail once 0b0010 is
                // also selected. Items with int.MaxValue always pass.
                searchResults = searchResults.Where(supplier => (int)supplier.Tags == int.MaxValue || CurrentSearch.SupplierTags.All(tag => (tag & supplier.Tags) > 0)).ToList();
            }

            if (CurrentSearch.Classifications.Count > 0)
            {
                // On first use this getter blocks while it downloads. A null result means the
                // download failed.
                if (SupplierTopLevelClassifications != null)
                {
                    List<string> classificationGUIDs = new List<string>();
                    CurrentSearch.Classifications.ForEach(c => classificationGUIDs.Add(c.GUID.ToLower()));
                    // Keeps a supplier only if its GUID is a key of the downloaded map and at
                    // least one selected GUID, lowered, appears in its list. The list entries
                    // themselves are compared as downloaded.
                    searchResults = searchResults.Where(supplier => SupplierTopLevelClassifications.ContainsKey(supplier.GUID) && classificationGUIDs.Any(s => SupplierTopLevelClassifications[supplier.GUID].Contains(s))).ToList();
                }
                else
                {
                    // Classification filtering is skipped on failure, so the results are still
                    // returned, filtered only by text and tags.
                    MessageBox.Show("Search by Classification failed. Please check your internet connection.");
                }
            }

            searchResultsPanel.SetListItems(searchResults);

            return searchResultsPanel;
        }

        /// <summary>
        /// Gets all the top level classifications of the suppliers stored on the solritia server
        /// </summary>
        public static Dictionary<string, List<string>> SupplierTopLevelClassifications
        {
            // Downloads once and then serves the cached map for the life of the process. The JSON
            // is an object whose property names are supplier GUIDs and whose values are arrays of
            // classification GUID strings. On any failure the field is set back to null, so the
            // next access tries again.
            get
            {
                if (_supplierTopLvlClassifications == null)
                {
                    _supplierTopLvlClassifications = new Dictionary<string, List<string>>();
                    var url = "https://www.solritia.example/api/v2/topclassificationvaluespersupplierV3";
                    try
                    {
                        // Task.Run with GetResult blocks the caller until the download and parsing
                        // finish. Exceptions from inside the task surface at GetResult and reach
                        // the catch.
                        Task.Run(async () =>
                        {
                            using var httpClient = new HttpClient();
                            var response = await httpClient.GetStringAsync(url);
                            using var doc = JsonDocument.Parse(response);
                            foreach (var supplier in doc.RootElement.EnumerateObject())
                            {
                                var supplierGUID = supplier.Name;
                                var classifications = new List<string>();
                                foreach (var guid in supplier.Value.EnumerateArray())
                                {
                                    classifications.Add(guid.GetString());
                                }
                                _supplierTopLvlClassifications[supplierGUID] = classifications;
                            }
                        }).GetAwaiter().GetResult();
                    }
                    catch (Exception)
                    {
                        _supplierTopLvlClassifications = null;
                    }
                }
                return _supplierTopLvlClassifications;
            }
        }

        /// <summary>
        /// Gets all the detailed classifications of a supplier stored on the solritia server
        /// </summary>
        /// <returns>A list of classification GUIDs.</returns>
        public static List<string> GetSupplierDetailedClassifications(string supplierGUID)
        {
            // Results are cached per supplier GUID only after a successful download. A failed call
            // returns the empty or partly filled list without caching it, so the next call
            // retries.
            if (_supplierDetailedClassifications.TryGetValue(supplierGUID, out var cachedList))
            {
                return cachedList;
            }

            List<string> result = new List<string>();
            var url = $"https://www.solritia.example/api/v2/suppliers/{supplierGUID}/classificationvaluesV3";
            try
            {
                Task.Run(async () =>
                {
                    using var httpClient = new HttpClient();
                    var response = await httpClient.GetStringAsync(url);
                    using var doc = JsonDocument.Parse(response);
                    var root = doc.RootElement;
                    foreach (var element in root.EnumerateArray())
                    {
                        // Array elements without a "GUID" property are skipped.
                        if (element.TryGetProperty("GUID", out var guidProperty))
                        {
                            var guid = guidProperty.GetString();
                            result.Add(guid);
                        }
                    }
                }).GetAwaiter().GetResult();

                _supplierDetailedClassifications[supplierGUID] = result;
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Gets all classification values uploaded on the prodlip server
        /// </summary>
        public static List<ClassificationValue> AllClassifications
        {
            get
            {
                // Stays null while downloads fail, so callers can receive null and every access
                // retries. After one success the list is never refreshed.
                if (_allClassifications == null)
                {
                    var loaded = new List<ClassificationValue>();
                    var url = "https://www.solritia.example/api/v2/classificationvaluesv3";
                    try
                    {
                        Task.Run(async () =>
                        {
                            using var httpClient = new HttpClient();
                            var response = await httpClient.GetStringAsync(url);
                            using var doc = JsonDocument.Parse(response);
                            foreach (var element in doc.RootElement.EnumerateArray())
                            {
                                loaded.Add(new ClassificationValue
                                {
                                    GUID = element.TryGetProperty("GUID", out var g) ? g.GetString() : null,
                                    ParentGUID = element.TryGetProperty("ParentGUID", out var pg) && pg.ValueKind != JsonValueKind.Null ? pg.GetString() : null,
                                    Name = element.TryGetProperty("Name", out var n) ? n.GetString() : null
                                });
                            }
                        }).GetAwaiter().GetResult();

                        _allClassifications = loaded;
                    }
                    catch (Exception)
                    {
                    }
                }
                return _allClassifications;
            }
        }

        /// <summary>
        /// Loads the top-level classifications from the locally stored classification dataset.
        /// Returns a list of ClassificationProperties with GUID, Name and ImageName set.
        /// </summary>
        public static List<ClassificationProperties> TopLevelClassifications
        {
            get
            {
                // The empty list is cached before reading. If the file is missing or unreadable,
                // an empty result is kept permanently and never retried.
                if (_topLvlClassifications == null)
                {
                    _topLvlClassifications = new List<ClassificationProperties>();
                    ClassificationDataset localPlDataset = new ClassificationDataset();
                    string datasetPath = Helpers.GetSolriTiaClassificationDataPath();
                    if (File.Exists(datasetPath))
                    {
                        try { localPlDataset.SafeReadXml(datasetPath); }
                        catch (Exception e) { e.ToString(); }
                    }
                    foreach (var row in localPlDataset.ClassificationValues)
                    {
                        // Only rows whose ParentGUID is an empty string count as top level.
                        if (row.ParentGUID != "")
                            continue;
                        var c = new ClassificationProperties(false) { Name = row.Name, GUID = row.GUID, ImageName = row.Image };
                        _topLvlClassifications.Add(c);
                    }
                }
                return _topLvlClassifications;
            }
        }

        /// <summary>
        /// Gets the classification values of a node.
        /// </summary>
        public static List<ClassificationValue> GetNodeClassifications(string itemGUID)
        {
            // Same caching as GetSupplierDetailedClassifications: per GUID, stored only on
            // success, with failures retried on the next call.
            if (_nodeClassifications.TryGetValue(itemGUID, out var cached))
            {
                return cached;
            }

            var result = new List<ClassificationValue>();
            var url = $"https://www.solritia.example/api/v2/nodes/{itemGUID}/classificationvaluesV3";
            try
            {
                Task.Run(async () =>
                {
                    using var httpClient = new HttpClient();
                    var response = await httpClient.GetStringAsync(url);
                    using var doc = JsonDocument.Parse(response);
                    foreach (var element in doc.RootElement.EnumerateArray())
                    {
                        result.Add(new ClassificationValue
                        {
                            GUID = element.TryGetProperty("GUID", out var g) ? g.GetString() : null,
                            ParentGUID = element.TryGetProperty("ParentGUID", out var pg) && pg.ValueKind != JsonValueKind.Null ? pg.GetString() : null,
                            Name = element.TryGetProperty("Name", out var n) ? n.GetString() : null
                        });
                    }
                }).GetAwaiter().GetResult();

                _nodeClassifications[itemGUID] = result;
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
