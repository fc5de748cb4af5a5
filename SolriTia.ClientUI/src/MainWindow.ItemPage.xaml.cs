/*
 * Builds the HTML page for a selected catalog node of a supplier, either a category or an item, by
 * finding the node in the supplier dataset, collecting its property values and merging in user
 * edits and values read from the print-settings parameter file. It then reads the node's HTML
 * template, fills its <%...%> and {{webroot}} placeholders with generated property tables, an item
 * grid, a select-item table and JavaScript, and writes the result to a "~"-prefixed copy next to
 * the template. When buildUpInPage reports a local default, the method re-enters itself once under
 * the build-up supplier and passes the current supplier as the original. State is shared with the
 * rest of MainWindow through supplier._propertyValuesWithInfos, _itemsOnSelectItemPage,
 * UserEditedPropertyValues and PreviousHtmlFile, and each written page ends with setNodePageReady
 * on the scripting object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using CefSharp;
using ElreRia;
using ProdLib_Common;
using static ProdLib_Common.ConstsAndEnums;

namespace SolriTia.ClientUI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Renders the page for itemGUID of supplierGUID. originalSupplierGuid is non-null only on
        /// the re-entrant call for the build-up supplier; it then names the supplier whose window
        /// owns the selection, so selection and last-click state go back to that window and GUID
        /// mapping uses that supplier. Every early return leaves the browser page and the output
        /// files untouched.
        /// </summary>
        private void renderItemPage(string supplierGUID, string itemGUID, string originalSupplierGuid = null)
        {
            bool localDefaultBuildUp, hackHappened;
            // Both flags come from buildUpInPage. localDefaultBuildUp redirects the whole render.
            // hackHappened is kept until the very end, where it decides whether the
            // <%buildup_script%> placeholder receives a script tag.
            buildUpInPage(supplierGUID, itemGUID, out localDefaultBuildUp, out hackHappened);
            if (localDefaultBuildUp)
            {
                // The same item GUID is rendered under the build-up supplier, and the current
                // supplier becomes originalSupplierGuid so later steps can map the GUID and route
                // selection back to it.
                renderItemPage(ElreRia.SystemExtension.BuildUpSupplierGUID, itemGUID, supplierGUID);
                return;
            }

            SupplierWindow supplier = GetSupplierWindow(supplierGUID);

            // Without a supplier window there is no dataset to read, so nothing is rendered and no
            // page-ready notice is sent.
            if (supplier == null) { return; }

            // Stays null on a normal call; on the redirected call it receives LastClickedItemGUID
            // instead of the build-up supplier's window.
            SupplierWindow originalSupplier = originalSupplierGuid != null ? GetSupplierWindow(originalSupplierGuid) : null;
            // NodeGUID keeps the GUID that was asked for and is used for selection and user-edit
            // lookups. RepresentorGUID is the GUID used for dataset lookups, and the mapping below
            // may replace it.
            ItemInformation itemInfo = new ItemInformation(itemGUID, "", false);

            try
            {
                // The Categories table is searched first, and the Items table only when that finds
                // nothing, so a GUID found in both tables is treated as a category.
                var categoryrow = supplier._supplierdataset.Categories.FindByGUID(itemGUID);
                var itemrow = categoryrow == null ? supplier._supplierdataset.Items.FindByGUID(itemGUID) : null;

                if (itemrow == null && categoryrow == null)
                {
                    var newItemGuid = itemGUID;
                    // A GUID not found in this dataset may belong to the original supplier;
                    // MapExternalGuid may rewrite newItemGuid to a local GUID. On success both
                    // lookups repeat with it, and it becomes the representor, while NodeGUID still
                    // carries the requested GUID.
                    if (SystemExtension.MapExternalGuid(originalSupplierGuid, supplier._supplierdataset, ref newItemGuid))
                    {
                        categoryrow = supplier._supplierdataset.Categories.FindByGUID(newItemGuid);
                        itemrow = categoryrow == null ? supplier._supplierdataset.Items.FindByGUID(newItemGuid) : null;
                        itemInfo.RepresentorGUID = newItemGuid;
                    }
                }

                if (categoryrow != null)
                {
                    // A category page keeps the supplier's current selection so that the sub-item
                    // grid and the select-item table can preselect that item later.
                    if (!String.IsNullOrEmpty(supplier.SelectedItemGUID))
                    {
                        itemInfo.SelectedItemGUID = supplier.SelectedItemGUID;
                    }
                    // The HTML file GUID drives the template lookup in the page section further
                    // down; an empty value skips page generation entirely.
                    itemInfo.HTMLFileGUID = categoryrow.HTMLFileGUID;
                    itemInfo.IsCategory = true;
                }
                else if (itemrow != null)
                {
                    itemInfo.HTMLFileGUID = itemrow.HTMLFileGUID;
                }
                else {
                    // Neither a category nor an item was found. Supplier-level nodes are
                    // recognised by the "Supplier_" prefix. A GUID shorter than nine characters
                    // makes Substring throw, and the outer catch turns that into a plain return.
                    if (itemGUID.Substring(0,9)=="Supplier_") {
                        try
                        {
                            // Errors anywhere in this supplier-page branch are caught by the empty
                            // handler, so a broken supplier page ends the method silently.
                            var supplierDataset = _objectForScripting.GetSupplierDataset(itemGUID);

                            if (supplierDataset!=null) {
                                
                                var supplierRow=supplierDataset.Supplier.FirstOrDefault();
                                if (supplierRow!=null) {
                                    // The output path is the supplier HTML path with "~" put in
                                    // front of the last segment, e.g. C:\lib\html\index.html
                                    // becomes C:\lib\html\~index.html in the same folder.
                                    string fp = ElreRia.Helpers.GetFullFilePathOnDisk(supplierDataset, supplierRow.HTMLFileGUID);
                                    string[] pathPieces = fp.Split('\\');
                                    pathPieces[pathPieces.Length-1] = "~" + pathPieces.Last();
                                    string out_fp = String.Join("\\",pathPieces);
                                    if (File.Exists(fp)) {
                                        string textContents = "";
                                        using (StreamReader reader = new StreamReader(fp))
                                        {
                                            textContents=reader.ReadToEnd();
                                        }
                                        // The webroot value is the template's folder with forward
                                        // slashes and a trailing slash, e.g. C:/lib/html/, so
                                        // relative asset links in the template resolve against
                                        // that folder. Both the spaced and unspaced spellings are
                                        // replaced.
                                        string webrootPath = Path.GetDirectoryName(fp).Replace('\\','/') + '/';
                                        textContents = textContents.Replace("{{ webroot }}", webrootPath);
                                        textContents = textContents.Replace("{{webroot}}", webrootPath);

                                        // Any previous "~" copy is deleted before writing, and
                                        // PreviousHtmlFile records the new path before the write
                                        // starts.
                                        if (File.Exists(out_fp)) {
                                            File.Delete(out_fp);
                                        }
                                        PreviousHtmlFile=out_fp;
                                        using (StreamWriter writer = new StreamWriter(out_fp))
                                        {
                                            writer.Write(textContents);
                                        }

                                    }

                                    // The ready notice is sent whenever a supplier row exists,
                                    // even when the HTML file was not found and nothing was
                                    // written.
                                    _objectForScripting.setNodePageReady(itemGUID);
                                }
                                
                            }

                        }
                        catch (Exception) {
                            
                        }
                    }
                    
                    // An unresolved node always ends here, whether or not it was a supplier node,
                    // so the steps below only run for categories and items.
                    return;
                }
            }
            catch
            {
                // Any exception during lookup, including one from the supplier-page branch
                // escaping its own handler, aborts the render without a message.
                return;
            }

            // The previous page's sub-item list is emptied in place; it is only reassigned later
            // when the category shows its sub-items as a page, so an empty list means the property
            // loop renders the node alone.
            if (_itemsOnSelectItemPage != null) { _itemsOnSelectItemPage.Clear(); }

            //lastclicked helps open the right tabitem when multiple windows on screen. this is now 'undefined' situation
            if (originalSupplier != null)
            {
                // On the redirected call the click is credited to the original supplier's window,
                // so the correct window's tab reopens; otherwise the current supplier gets it.
                originalSupplier.LastClickedItemGUID = itemInfo.NodeGUID;
            }
            else {
                supplier.LastClickedItemGUID = itemInfo.NodeGUID;
            }
            

            bool hasPrintSettings = false;
            string filepath = "";
            string parameterFilepath = "";
            try
            {
                // hasPrintSettings is computed before the First() call, so when no print-settings
                // attachment exists First() throws, the catch swallows it, hasPrintSettings stays
                // false and both paths stay empty.
                hasPrintSettings = supplier._supplierdataset.Attachments
                    .Where(a => a.IsFileFunctionNameNull() == false).Where(a => a.FileFunctionName == Consts.AttachmentPrintSettingsFileName)
                    .Any();
                filepath = Helpers.GetFullFilePathOnDisk(supplier._supplierdataset, supplier._supplierdataset.Attachments.Where(a => a.IsFileFunctionNameNull() == false).Where(a => a.FileFunctionName == Consts.AttachmentPrintSettingsFileName).First().FileGUID);
                // The parameter file path is derived from the print-settings file; it is only
                // tested for existence below, while the values themselves are read from filepath.
                parameterFilepath = ProdLib_Common.FreeCADHelper.getParamFilePath(filepath);
            }
            catch
            {
                //yes, error is not handled, but it was not handled before, no need
            }

            // Property values for the representor are returned as a list of lists; later code
            // reads PropertyTypeGUID from the first entry of each inner list as its group. This
            // assignment is overwritten for each sub-item in the property loop, so the supplier
            // keeps the values of the last item rendered.
            supplier._propertyValuesWithInfos = Helpers.GetPropertyValuesWithInfo(supplier._supplierdataset, supplier._prodlibdataset, itemInfo.RepresentorGUID, _selectedlocalization, MainSupplierGUID, true);

            //edit values from property edit-dropdowns
            if (UserEditedPropertyValues != null && UserEditedPropertyValues.Count > 0)
            {
                // User edits are keyed first by node GUID and then by property name; a stored edit
                // replaces FinalValue for every property with that name in any group.
                if (UserEditedPropertyValues.ContainsKey(itemInfo.NodeGUID))
                {
                    foreach (var propertyValuesWithInfos in supplier._propertyValuesWithInfos)
                    {
                        foreach (var pvi in propertyValuesWithInfos)
                        {

                            if (UserEditedPropertyValues[itemInfo.NodeGUID].ContainsKey(pvi.PropertyName))
                            {
                                pvi.FinalValue = UserEditedPropertyValues[itemInfo.NodeGUID][pvi.PropertyName];
                            }
                        }
                    }
                }
            }

            // Values from the parameter file beat both dataset values and earlier user edits,
            // because they are applied after the user-edit merge.
            if (parameterFilepath != "" && File.Exists(parameterFilepath))
            {
                List<string> parameterPairs = ProdLib_Common.FreeCADHelper.getCurrentDxfProperties(filepath);
                if (parameterPairs!=null)
                {
                    bool propertiesChanged = false;


                    // Property pairs and output pairs are joined into one list, and each string is
                    // split on the ParameterPair delimiter, keeping part 0 as the key and part 1
                    // as the value; further parts are dropped. For a delimiter D, the string Width
                    // D 200 gives key Width and value 200.
                    List<KeyValuePair<string, string>> currentParams = parameterPairs.Concat(
                        ProdLib_Common.FreeCADHelper.getCurrentDxfOutputs(filepath)).Select(p => p.Split(Delimiters.ParameterPair.ToArray(), StringSplitOptions.None)).Select(p => new KeyValuePair<string, string>(p[0], p[1])).ToList();
                    


                    foreach (var propertyValuesWithInfos in supplier._propertyValuesWithInfos)
                    {
                        foreach (var pvi in propertyValuesWithInfos)
                        {

                            // When a name occurs twice in the parameter list, First picks the
                            // earlier entry, which comes from the property list rather than the
                            // output list.
                            if (currentParams.Any(kv => kv.Key == pvi.PropertyName)) {
                               
                                var thevalue = currentParams.First(kv => kv.Key == pvi.PropertyName).Value;
                                if (thevalue != pvi.FinalValue) {
                                    pvi.FinalValue = thevalue;
                                    propertiesChanged = true;
                                }
                            }
                        }
                    }

                    // Once any value differed, every current pair, changed or not, is written into
                    // the node's user-edit dictionary, so the next render of this node applies
                    // them through the merge above even if the parameter file is gone.
                    if (propertiesChanged)
                    {
                        if (!UserEditedPropertyValues.ContainsKey(itemInfo.NodeGUID)) { UserEditedPropertyValues.Add(itemInfo.NodeGUID,new Dictionary<string, string>()); }
                        foreach(var pv in currentParams)
                        {
                            if (!UserEditedPropertyValues[itemInfo.NodeGUID].ContainsKey(pv.Key))
                            {
                                UserEditedPropertyValues[itemInfo.NodeGUID].Add(pv.Key, pv.Value);
                            } else
                            {
                                UserEditedPropertyValues[itemInfo.NodeGUID][pv.Key] = pv.Value;
                            }
                        }
                    }
                }

            }


            //update print output property values
            if (hasPrintSettings)
            {
                // The output values are pushed into the page that is currently loaded in the
                // browser, before the new page is written. The script runs asynchronously and
                // fills the value cell of the row with id prodlib-propertytablerow-name for each
                // output.
                List<string> outputs = FreeCADHelper.getCurrentDxfOutputs(filepath);

                // The serialized list is embedded inside a single-quoted JavaScript string and
                // parsed again in the browser. Each entry is split on '=' there, so only the text
                // before the first and before the second '=' is used as name and value.
                wb_documents.ExecuteScriptAsync($@"
{{
    let outputProperties = JSON.parse('{JsonHelpers.Serialize(outputs)}');
    outputProperties.forEach(op => {{
        let name = op.split('=')[0];
        let value = op.split('=')[1];
        $( '#prodlib-propertytablerow-' + name + ' td:not(.prodlib-propertyname)' ).html(value);
    }});
    console.log(outputProperties);
}}
");

            }


            // A flat list of the node's values, taken before the sub-item loop replaces
            // supplier._propertyValuesWithInfos. It is used for the file name filter and for
            // finding dependent dropdown chains. The list holds the same objects, so the
            // value-list renaming below also shows up here.
            List<PropertyValueInfo> allPropertyValueInfos = new List<PropertyValueInfo>();
            foreach (var propertyValuesWithInfos2 in supplier._propertyValuesWithInfos)
            {
                foreach (var pvi in propertyValuesWithInfos2)
                {
                    allPropertyValueInfos.Add(pvi);
                }
            }


            //replace file name filter
            string filenamefilter = "";
            // Filters apply only to items. Each <%Name%> token is replaced with that property's
            // final value, e.g. "*<%Width%>*.dwg" with Width 200 becomes "*200*.dwg"; tokens with
            // no matching property stay as written.
            if (!itemInfo.IsCategory)
            {
                var itemrow = supplier._supplierdataset.Items.FindByGUID(itemInfo.RepresentorGUID);
                if (itemrow != null && !itemrow.IsFileNameFilterNull() && itemrow.FileNameFilter != "")
                {
                    filenamefilter = itemrow.FileNameFilter;

                    foreach (var pvi in allPropertyValueInfos)
                    {
                        filenamefilter = filenamefilter.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                    }
                }
            }


            // The selection is registered on the original supplier on the redirected call, so the
            // original supplier's view receives the node together with the computed filter.
            if (originalSupplierGuid != null)
            {
                setSelectedItem(originalSupplierGuid, itemInfo.NodeGUID, itemInfo.IsCategory, false, filenamefilter, _selectedlocalization, true, false);
            }
            else
            {
                setSelectedItem(supplier.SupplierGUID, itemInfo.NodeGUID, itemInfo.IsCategory, false, filenamefilter, _selectedlocalization, true, false);
            }


            if (hasPrintSettings)
            {
                // Maps value-list GUIDs to localized list names, keeping only rows with no
                // platform mask or with a mask that shares a bit with RelatedCadSoftware. Distinct
                // removes repeated identical GUID and name pairs before ToDictionary.
                Dictionary<string, string> valuelistidListnamePairs = supplier._supplierdataset.ValueListValues
                    .Where(v => !v.IsValueListGUIDNull() && (v.IsCADPlatformsNull() || (v.CADPlatforms & (int)RelatedCadSoftware) != 0))
                    .Select(v => new { ValueListGUID = v.ValueListGUID, ListName = getLocalizedText(v.IsListOfValuesNull() ? "" : v.ListOfValues) })
                    .Distinct()
                    .ToDictionary(x => x.ValueListGUID, x => x.ListName);

                foreach (var propertyValuesWithInfos2 in supplier._propertyValuesWithInfos)
                {
                    foreach (var ppvi in propertyValuesWithInfos2)
                    {
                        // A final value that is itself a value-list GUID is shown as that list's
                        // localized name. This happens only when print settings exist.
                        if (valuelistidListnamePairs.ContainsKey(ppvi.FinalValue)) { 
                            ppvi.FinalValue = valuelistidListnamePairs[ppvi.FinalValue];
                        }
                    }
                }
            }


            //page
            string selectedItemHtmlFilePath = "";
            // An empty HTML file GUID, or a GUID with no Files row, skips template processing, so
            // no page is written and no ready notice is sent.
            if (!String.IsNullOrEmpty(itemInfo.HTMLFileGUID))
            {
                var files = supplier._supplierdataset.Files.Where(f => f.GUID == itemInfo.HTMLFileGUID);
                if (files.Count() > 0)
                {
                    var file = files.First();
                    string itempage_filepath = Helpers.GetFullFilePathOnDisk(supplier._supplierdataset, file.GUID);
                    string out_filename = "";
                    // With centralized storage the user name goes into the output name, so users
                    // sharing the folder do not overwrite each other's copies: item.html for user
                    // U becomes ~item_U.html; otherwise it is ~item.html.
                    if (UseCentralizedDataStorage)
                    {
                        string fileNameNoExtension = Path.GetFileNameWithoutExtension(file.Filename);
                        out_filename = "~" + fileNameNoExtension + "_" + System.Environment.UserName + Path.GetExtension(file.Filename);
                    } else { 
                        out_filename = "~" + file.Filename;  
                    }
                    FileInfo fi = new FileInfo(itempage_filepath);
                    string dir_path = fi.DirectoryName;
                    // The output folder comes from the default template path before any language
                    // substitution, and the localized template is looked for in that same folder.
                    string out_filepath = Path.Combine(dir_path, out_filename);

                    //extracting filename by language
                    if (_selectedlocalization != "")
                    {

                        // A localized template is preferred when it exists, e.g. item.html with
                        // localization de becomes item_de.html; otherwise the default template is
                        // used.
                        string itempage_filepathByLang = dir_path + @"\" + Path.GetFileNameWithoutExtension(fi.Name) + "_" + _selectedlocalization + fi.Extension;
                        if (File.Exists(itempage_filepathByLang))
                        {
                            itempage_filepath = itempage_filepathByLang;

                        }
                    }
                    string textContents = "";


                    // With a missing template a message box is shown, but processing continues
                    // with empty text, so an output file is still written and the ready notice is
                    // still sent.
                    if (!System.IO.File.Exists(itempage_filepath))
                    {
                        System.Windows.MessageBox.Show("File " + itempage_filepath + " is missing from the library." + "\nPlease use the Library Manager to force the update of this library.", "Broken library", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                    else
                    {
                        // The template path is passed to the dropdown builders below; it stays
                        // empty when the template is missing.
                        selectedItemHtmlFilePath = itempage_filepath;

                        using (StreamReader text_reader = new StreamReader(itempage_filepath))
                        {
                            textContents = text_reader.ReadToEnd();
                        }
                    }

                    //loading localization
                    textContents = textContents.Replace("<%prodlib_localization%>", _selectedlocalization);

                    // Filled only in sub-items mode. Each property GUID maps to the override rows
                    // of the listed sub-items, and the item table uses it to show per-item
                    // override values.
                    Dictionary<string, List<SupplierDataset.OverriddenPropertyValuesRow>> overriddenPropertyDict = new Dictionary<string, List<SupplierDataset.OverriddenPropertyValuesRow>>();
                    // Stays 1 for a plain item or category page, so the property loop runs once
                    // for the node itself.
                    int itemsCountOnThisPage = 1;
                    bool useSubCategoriesAsPages = false;
                    string productImagePropertyGUID = "";
                    string UnfoldHtmlItemCategoryColumnsGUID = "";
                    List<CategoryWithItems> subItemGroups = null;



                    var thisCategory = supplier._supplierdataset.Categories.FindByGUID(itemInfo.RepresentorGUID);

                    // Sub-items are shown as a page only when the category asks for it and the
                    // render is not under the build-up supplier.
                    if (thisCategory != null && !thisCategory.IsDisplaySubItemsAsPageNull() && thisCategory.DisplaySubItemsAsPage && supplierGUID != ElreRia.SystemExtension.BuildUpSupplierGUID)
                    {

                        useSubCategoriesAsPages = true;
                        // Rows are chosen by their Select column across the whole Items table; no
                        // parent-category filter is applied here.
                        var subItemRows = supplier._supplierdataset.Items.Cast<SupplierDataset.ItemsRow>().Where(r => r.Select == true);


                        List<SupplierDataset.ItemsRow> subItemRows2 = new List<SupplierDataset.ItemsRow>();
                        foreach (var ii in subItemRows)
                        {
                            // Unlike the grid below, a row with no platform mask is dropped here.
                            // A row is kept when its mask shares a bit with RelatedCadSoftware and
                            // its language is not excluded, or when no exclusion list is set.
                            if (!ii.IsCADPlatformsNull())
                            {
                                if ((ii.CADPlatforms & (int)RelatedCadSoftware) != 0)
                                {
                                    if (ii.IsExcludeFromLanguagesNull() || ii.ExcludeFromLanguages.Trim().Equals(""))
                                    {
                                        subItemRows2.Add(ii);
                                    }
                                    else
                                    {
                                        if (!CommonHelpers.IsLangExcludedFromLanguages(_selectedlocalization, ii.ExcludeFromLanguages))
                                        {
                                            subItemRows2.Add(ii);
                                        }
                                    }

                                }
                            }
                        }



                        if (subItemRows2.Count() > 0)
                        {
                            itemsCountOnThisPage = subItemRows2.Count();

                            // The page list becomes the very same list object as subItemRows2, so
                            // the sort below reorders both.
                            _itemsOnSelectItemPage = subItemRows2;

                            // By default the first row is selected, in unsorted order, because the
                            // sort comes afterwards. When any row carries installed component
                            // GUIDs, the category's remembered SelectedItemGUID is used instead.
                            string selectedItemGUID = _itemsOnSelectItemPage[0].GUID;
                            var symbol = _itemsOnSelectItemPage.FirstOrDefault(s => s.InstalledComponentGUIDs != null && s.InstalledComponentGUIDs != "");
                            if (symbol != null)
                            {
                                selectedItemGUID = itemInfo.SelectedItemGUID;
                            }
                            setSelectedItem(supplier.SupplierGUID, selectedItemGUID, false, true, "", "", true, false);

                            // The sort fixes row order for the select-item table and for
                            // updateMode's index swap.
                            _itemsOnSelectItemPage.Sort(new ItemsRowIndexComparer()); //sort by index/order/id

                            // Groups the override rows of all listed sub-items by property GUID; a
                            // property GUID gets a list only if at least one override exists.
                            foreach (var itemsrow2 in subItemRows2)
                            {
                                foreach (var orpv in supplier._supplierdataset.OverriddenPropertyValues.Cast<SupplierDataset.OverriddenPropertyValuesRow>().Where(o => o.ParentGUID == itemsrow2.GUID))
                                {
                                    if (!overriddenPropertyDict.ContainsKey(orpv.PropertyGUID))
                                    {
                                        overriddenPropertyDict.Add(orpv.PropertyGUID, new List<SupplierDataset.OverriddenPropertyValuesRow>());
                                    }
                                    overriddenPropertyDict[orpv.PropertyGUID].Add(orpv);
                                }
                            }
                        }


                        // Null property names are set to "" in the dataset row itself, so the name
                        // comparisons cannot fail. When several properties share one of the two
                        // names, the last one found sets the GUID.
                        foreach (var property in supplier._supplierdataset.Properties)
                        {
                            if (property.IsNameNull()) { property.Name = ""; }
                            if (property.Name == "productimage") { productImagePropertyGUID = property.GUID; }
                            if (property.Name == "prodlib_htmlitemcolumns") { UnfoldHtmlItemCategoryColumnsGUID = property.GUID; }

                        }
                        subItemGroups = getItemsInSubCategories(supplier._supplierdataset, thisCategory);
                    }


                    string propertyTable = "";
                    string propertyTableShort = "";
                    string selectItemTable = "";
                    string htmlItemGrid = "";
                    string htmlScripts = "";
                    string hyperlinkScript = "";
                    string valueChangedScript = "";
                    string filterScript = "";
                    // The opening of the JavaScript function; dependent dropdowns append calls to
                    // it, and it is closed near the end before being added to the scripts.
                    string initializeDropdownValuesScript = "\n\nfunction initializeDropdownValues() {\n";
                    string bodyparameters = "onload='setFirst();'";

                    htmlItemGrid += "<div>";
                    selectItemTable += "<table class='prodlibitems' style='padding:0px;' cellspacing='0'>";
                    propertyTableShort += "<table  class='prodlib_propertytable' >";

                    //item grid
                    if (itemsCountOnThisPage > 1 || subItemGroups != null && subItemGroups.Count > 0)
                    {
                        // Defaults to 3 columns; a prodlib_htmlitemcolumns property on the node
                        // overrides it. int.TryParse writes 0 when the value is not a number,
                        // which replaces the default.
                        int gridColumnCount = 3;
                        foreach (var categoryProperty in Helpers.GetAllItemPropertiesWithOverriddenValues(supplier._supplierdataset, itemInfo.RepresentorGUID, _selectedlocalization))
                        {
                            if (categoryProperty.PropertyValueRow.PropertyGUID == UnfoldHtmlItemCategoryColumnsGUID)
                            {
                                int.TryParse(categoryProperty.FinalValue, out gridColumnCount);
                                break;
                            }
                        }

                        string selectedGridItemGUID = null;
                        // When the remembered selection differs from the node, the groups that
                        // pass the platform check are searched for it, and the first group
                        // containing it makes it the grid's selected card.
                        if (itemInfo.SelectedItemGUID != itemInfo.NodeGUID)
                        {
                            foreach (var group in subItemGroups)
                            {
                                if (group.CategoriesRow == null || group.CategoriesRow.IsCADPlatformsNull() || (group.CategoriesRow.CADPlatforms & (int)RelatedCadSoftware) != 0)
                                {
                                    if (group.ItemsRows.FirstOrDefault(r => r.GUID == itemInfo.SelectedItemGUID) == null)
                                    {
                                        continue;
                                    }
                                    selectedGridItemGUID = itemInfo.SelectedItemGUID;
                                    break;
                                }
                            }
                        }

                        // With no remembered selection found, the first rendered card is marked
                        // selected. Its GUID fills <%prodlib_firstitemguid%>, and once the
                        // placeholder is replaced, later matches find nothing left to replace.
                        bool selectFirst = selectedGridItemGUID == null;
                        foreach (var group in subItemGroups)
                        {
                            if (group.CategoriesRow == null || group.CategoriesRow.IsCADPlatformsNull() || (group.CategoriesRow.CADPlatforms & (int)RelatedCadSoftware) != 0)
                            {
                                if (group.CategoriesRow != null && !group.CategoriesRow.IsDescriptionNull())
                                {
                                    // The group heading row spans three columns regardless of
                                    // gridColumnCount.
                                    htmlItemGrid += "\n<tr class='prodlib_newUI_gridviewhack'>";
                                    htmlItemGrid += "\n<td colspan='3' >";
                                    htmlItemGrid += "\n<h2>" + getLocalizedText(group.CategoriesRow.Description) + "</h2>";
                                    htmlItemGrid += "\n</td>";
                                    htmlItemGrid += "\n</tr>";
                                }

                                int gridColumn = 0;
                                foreach (var griditemrow in group.ItemsRows)
                                {
                                    if (griditemrow.IsCADPlatformsNull() || (griditemrow.CADPlatforms & (int)RelatedCadSoftware) != 0)
                                    {
                                        // The image comes from getProductImagePath first; when
                                        // that is empty, the item's productimage property value is
                                        // used.
                                        string imagePath = getProductImagePath(supplier._supplierdataset, griditemrow.GUID);
                                        if (imagePath == "")
                                        {
                                            foreach (var itemProperty in Helpers.GetAllItemPropertiesWithOverriddenValues(supplier._supplierdataset, griditemrow.GUID, _selectedlocalization))
                                            {
                                                if (itemProperty.PropertyValueRow.PropertyGUID == productImagePropertyGUID)
                                                {
                                                    imagePath = itemProperty.FinalValue;
                                                    break;
                                                }
                                            }
                                        }

                                        string selectedClass = "";
                                        if (selectFirst || selectedGridItemGUID == griditemrow.GUID)
                                        {
                                            selectedClass = "prodlib_itemselected";
                                            textContents = textContents.Replace("<%prodlib_firstitemguid%>", griditemrow.GUID);
                                        }
                                        // Rows wrap after gridColumnCount cards. With 3 columns
                                        // and 7 items, rows hold 3, 3 and 1 cards; a row is closed
                                        // after cards 3 and 6, and the check after the loop closes
                                        // the last one because gridColumn is 1.
                                        if (gridColumn == 0)
                                        {
                                            htmlItemGrid += "\n<tr class='prodlib_newUI_gridviewhack'>";
                                        }
                                        htmlItemGrid += "\n<td class='prodlib_itemcolumn'>";

                                        string itemDescription = "";
                                        // A description built from structural layers lists each
                                        // sub-item as "name quantity unit" followed by <br />, and
                                        // is left unencoded so the line breaks stay in the markup;
                                        // a plain description is localized and HTML-encoded.
                                        if (!griditemrow.IsDescriptionFromStructuralLayersNull() && griditemrow.DescriptionFromStructuralLayers)
                                        {
                                            List<SupplierDataset.SubItemsRow> subItems = Helpers.GetAllSubItems(supplier._supplierdataset, griditemrow.GUID, true);
                                            Dictionary<string, SubItemValues> subItemValues = Helpers.GetSubItemsFinalValues(supplier._supplierdataset, supplier._prodlibdataset, subItems, griditemrow.GUID);
                                            foreach (var subItem in subItems)
                                            {
                                                SubItemValues values = subItemValues[subItem.GUID];
                                                itemDescription = itemDescription + values.Name + " " + values.Quantity + " " + values.UnitName + "<br />";
                                            }
                                        }
                                        else
                                        {
                                            if (!griditemrow.IsDescriptionNull())
                                            {
                                                itemDescription = getLocalizedText(griditemrow.Description);
                                            }
                                            itemDescription = WebUtility.HtmlEncode(itemDescription);
                                        }

                                        string itemName = "";
                                        if (!griditemrow.IsNameNull())
                                        {
                                            itemName = getLocalizedText(griditemrow.Name);
                                        }
                                        itemName = WebUtility.HtmlEncode(itemName);

                                        // The card, its clickable div and its image carry the item
                                        // GUID in their ids, and the name and description are
                                        // stored as data attributes on the card.
                                        htmlItemGrid += "\n<div id='prodlib_item_" + griditemrow.GUID + "' class='prodlib_card' data-description='" + itemDescription + "' data-name='" + itemName + "'>";
                                        htmlItemGrid += "<div class='gridItem prodlib_itemdescription " + selectedClass + "' id='" + griditemrow.GUID + "' style='padding:10px;'>";
                                        htmlItemGrid += "\n<img id='prodlib_img_" + griditemrow.GUID + "' src='" + imagePath + "' alt='pic' class='prodlib_productimagestyle' border=1 >";
                                        htmlItemGrid += "\n<h3>" + itemName + "</h3>";
                                        htmlItemGrid += "\n</div>";
                                        htmlItemGrid += "\n</div>";
                                        htmlItemGrid += "\n</td>";
                                        gridColumn++;
                                        if (gridColumn == gridColumnCount)
                                        {
                                            htmlItemGrid += "\n</tr>";
                                            gridColumn = 0;
                                        }
                                        selectFirst = false;
                                    }
                                }

                                if (gridColumn < gridColumnCount)
                                {
                                    htmlItemGrid += "\n</tr>";
                                }
                            }
                        }
                    }
                    htmlItemGrid += "</div>";

                    propertyTable += "<table class='prodlib_propertytable'>";

                    // Three header rows are built. header_row3 holds the category title across all
                    // columns, header_row holds one cell per property group spanning its visible
                    // properties, and header_row2 holds one cell per property. column_count starts
                    // at 1 for the item name column.
                    string header_row = "<tr class='prodlib_selectitemtable_categoryheaderrow'><td></td>";
                    int column_count = 1;
                    string header_row2 = "<tr>";
                    header_row2 += "<td class='prodlib_selectitemtable_itemnameheadercolumn'>" + getLocalizedText("Item") + "</td>";
                    foreach (List<PropertyValueInfo> thisPropertyTypeList in supplier._propertyValuesWithInfos)
                    {
                        int headerPropertyCount = 0;
                        foreach (PropertyValueInfo pinfo in thisPropertyTypeList)
                        {
                            // A property gets a column when it belongs to the table view, is not
                            // hidden and shares a bit with RelatedCadSoftware. The same test later
                            // decides which value cells are opened, so headers and values line up.
                            if (pinfo.BelongsToTableView && !pinfo.HideProperty && (pinfo.CADPlatforms & RelatedCadSoftware) != 0)
                            {
                                header_row2 += "<td class='prodlib_selectitemtable_propertyheadercolumn'> <table style='font-size: inherit; font-family: inherit; font-weight: inherit;'><tr><td>";
                                string unitstr = "";
                                if (!String.IsNullOrEmpty(pinfo.UnitName) && pinfo.UnitName != "<none>")
                                { unitstr = " [" + pinfo.UnitName + "]"; }
                                header_row2 += getLocalizedText(pinfo.PropertyName) + unitstr + "</td>";

                                string at1 = "";
                                string at2 = "";
                                if (pinfo.PropertyValueRow.ToolTip!=null && pinfo.PropertyValueRow.ToolTip!="") {
                                    at1 = "<td><span class='tooltip'>";
                                    at2 = "<span class='tooltiptext'>" + getLocalizedText(pinfo.PropertyValueRow.ToolTip) + "</span> </span></td>";
                                }
                                // The tooltip is shown only when the supplier has an info image;
                                // the icon is the hover target, so without it the tooltip text is
                                // dropped.
                                if (at1 != "" && !supplier._supplierdataset.Supplier[0].IsInfoImageFileGUIDNull()) {
                                    string iconpath = Helpers.GetFullFilePathOnDisk(supplier._supplierdataset, supplier._supplierdataset.Supplier[0].InfoImageFileGUID);
                                    header_row2 += at1 + "<img src='" + iconpath + "' alt='Info'>" + at2;
                                }
                                
                                header_row2 += " </tr></table> </td>";
                                column_count += 1;

                                headerPropertyCount += 1;
                            }
                        }

                        // Example: groups with 2 and 3 table-view properties give colspan=2 and
                        // colspan=3 cells after the empty name cell, and column_count ends at 6.
                        if (headerPropertyCount > 0)
                        {
                            header_row += "<td colspan=" + headerPropertyCount + " class='prodlib_selectitemtable_categoryheadercolumn' >" + getLocalizedPropertyTypeName(supplier._prodlibdataset, thisPropertyTypeList[0].PropertyTypeGUID, thisPropertyTypeList[0].PropertyTypeName) + "</td>";
                        }
                    }
                    header_row += "</tr>";
                    header_row2 += "</tr>";

                    string header_row3 = "\n<tr class='prodlib_selectitemtable_headerrow' >";
                    header_row3 += "<td colspan=" + column_count + ">";

                    if (thisCategory != null)
                    {
                        header_row3 += getLocalizedText(thisCategory.Name);
                    }
                    header_row3 += "</td>";
                    header_row3 += "</tr>";


                    // The title row comes first, then the group row, then the property-name row.
                    selectItemTable = selectItemTable + header_row3 + header_row + header_row2;


                    // Property names already written to the property tables; it keeps the label
                    // and value for each name from appearing twice across groups and across item
                    // rows.
                    HashSet<string> alreadyRenderedProperties = new HashSet<string>();
                    //properties

                    List<int> itemLoopIndices = Enumerable.ToList(Enumerable.Range(0, itemsCountOnThisPage));
                    // In updateMode the selected item's index is swapped with index 0 so its row
                    // is processed first. With 4 items and the selection at index 2, the order
                    // becomes 2, 1, 0, 3. If the selection is not found, the index stays 0 and
                    // nothing changes.
                    if (updateMode)
                    {
                        itemLoopIndices = Enumerable.ToList(Enumerable.Range(0, itemsCountOnThisPage));
                        if (_itemsOnSelectItemPage != null && _itemsOnSelectItemPage.Count >= itemsCountOnThisPage && itemInfo.SelectedItemGUID != itemInfo.NodeGUID)
                        {
                            int itemLoopIndexToPutFirst=0;
                            for (int i=0;i<itemsCountOnThisPage;i++)
                            {
                                if (_itemsOnSelectItemPage[i].GUID== itemInfo.SelectedItemGUID)
                                {
                                    itemLoopIndexToPutFirst = i;
                                    break;
                                }
                            }
                            itemLoopIndices[0] = itemLoopIndices[itemLoopIndexToPutFirst];
                            itemLoopIndices[itemLoopIndexToPutFirst] = 0;

                        }
                    }

                    foreach (var i in itemLoopIndices)
                    {
                        // Sub-items mode only: each item's own values replace the node's values.
                        // With an empty or null list the loop body works on the node's values
                        // computed earlier.
                        if (_itemsOnSelectItemPage != null && _itemsOnSelectItemPage.Count > 0)
                        {
                            SupplierDataset.ItemsRow itemrow = _itemsOnSelectItemPage[i];
                            supplier._propertyValuesWithInfos = Helpers.GetPropertyValuesWithInfo(supplier._supplierdataset, supplier._prodlibdataset, itemrow.GUID, _selectedlocalization, null, false);

                            // Keyed by property name so SolveAreaProperties can work out area
                            // values from the item's attachments by name.
                            Dictionary<string, PropertyValueInfo> propertyByBriefName = new Dictionary<string, PropertyValueInfo>();

                            foreach (var propertyValuesWithInfos2 in supplier._propertyValuesWithInfos)
                            {
                                foreach (var pvi in propertyValuesWithInfos2)
                                {
                                    propertyByBriefName.Add(pvi.PropertyName, pvi);
                                }
                            }

                            List<SupplierDataset.AttachmentsRow> attachmentRows = Helpers.GetAllAttachments(supplier._supplierdataset, itemrow.GUID, MainSupplierGUID);
                            Helpers.SolveAreaProperties(supplier._supplierdataset, propertyByBriefName, attachmentRows, itemrow.GUID);

                            //edit values from property edit-dropdowns
                            if (UserEditedPropertyValues != null && UserEditedPropertyValues.Count > 0)
                            {
                                // Per-item user edits are applied twice, by raw name and by the
                                // ModifyParameterName form used in element ids; the second form is
                                // applied last, so it wins when both are stored.
                                if (UserEditedPropertyValues.ContainsKey(itemrow.GUID))
                                {
                                    foreach (var propertyValuesWithInfos in supplier._propertyValuesWithInfos)
                                    {
                                        foreach (var pvi in propertyValuesWithInfos)
                                        {

                                            if (UserEditedPropertyValues[itemrow.GUID].ContainsKey(pvi.PropertyName))
                                            {
                                                pvi.FinalValue = UserEditedPropertyValues[itemrow.GUID][pvi.PropertyName];
                                            }
                                            //hack for parameter names with invalid chars
                                            if (UserEditedPropertyValues[itemrow.GUID].ContainsKey(Helpers.ModifyParameterName(pvi.PropertyName)))
                                            {
                                                pvi.FinalValue = UserEditedPropertyValues[itemrow.GUID][Helpers.ModifyParameterName(pvi.PropertyName)];
                                            }
                                        }
                                    }
                                }
                            }


                            // Filter bindings are read from the main supplier's dataset, not this
                            // supplier's. The hash codes of bindings that target this item are
                            // joined with "|" into data-groupfilter, e.g. "a1|b2".
                            var proprows = MainSupplierDataset.FilterBinding;
                            List<string> hashCodes = new List<string>();
                            if (proprows != null)
                            {
                                foreach (SupplierDataset.FilterBindingRow fb in proprows)
                                {
                                    if (fb.TargetGUID.Equals(itemrow.GUID))
                                    {
                                        hashCodes.Add(fb.HashCode);

                                    }
                                }
                            }
                            if (_itemsOnSelectItemPage != null && _itemsOnSelectItemPage.Count > 0)
                            {

                                selectItemTable += "\n<tr class='prodlib_selectitemtable_itemrow' data-groupfilter='" + String.Join("|", hashCodes.ToArray()) + "' data-itemguid='" + itemrow.GUID + "'>";
                                selectItemTable += "\n<td class='prodlib_selectitemtable_itemnamecolumn'>";
                                selectItemTable += getLocalizedText(_itemsOnSelectItemPage[i].Name);
                                selectItemTable += "\n</td>";
                            }
                        }


                        // Counts the value cells opened in this item row, so the row can be padded
                        // to the header's column count.
                        int propertyInfoCount = 0;
                        foreach (var thisPropertyTypeList in supplier._propertyValuesWithInfos)
                        {
                            // hasHidden marks a group that has at least one property outside the
                            // table view; only such groups get a heading in the property table.
                            bool hasHidden = false;
                            bool hasVisible = false;
                            foreach (var pinfo in thisPropertyTypeList)
                            {
                                if (pinfo.BelongsToTableView)
                                { hasVisible = true; } else { hasHidden = true; }

                            }



                            var firstpinfo = thisPropertyTypeList.First();
                            string propTypeName = getLocalizedPropertyTypeName(supplier._prodlibdataset, firstpinfo.PropertyTypeGUID, firstpinfo.PropertyTypeName);
                            bool render = false;
                            foreach (PropertyValueInfo pii in thisPropertyTypeList)
                            {
                                // The heading check uses CadSoftware, while the cell checks use
                                // RelatedCadSoftware; a group needs at least one visible,
                                // non-hidden property for this platform.
                                if ((pii.CADPlatforms & CadSoftware) > 0 && !pii.HideProperty)
                                {
                                    render = true;
                                    break;
                                }
                            }

                            if (render && !useSubCategoriesAsPages)
                            {
                                if (hasHidden)
                                {
                                    propertyTable += "\n<tr>";
                                    propertyTable += "\n<td colspan=2>";
                                    propertyTable += "\n<h2>" + propTypeName + "</h2>";
                                    propertyTable += "\n</td>";
                                    propertyTable += "\n</tr>";
                                }
                            }

                            foreach (PropertyValueInfo pinfo in thisPropertyTypeList)
                            {
                                // brief is the raw property name used for placeholders and
                                // de-duplication, parameterName is the form used in element ids,
                                // and name is the localized label.
                                string brief = pinfo.PropertyName;
                                string parameterName = Helpers.ModifyParameterName(brief);
                                string name = getLocalizedText(brief);
                                bool renderIntoItemTable = false;
                                if (pinfo.BelongsToTableView)
                                {
                                    renderIntoItemTable = true;
                                }
                                if (renderIntoItemTable == true && ((pinfo.CADPlatforms & RelatedCadSoftware) > 0) && (pinfo.HideProperty == false))

                                {
                                    propertyInfoCount++;
                                    selectItemTable += "\n<td class='prodlib_selectitemtable_itempropertyvaluecolumn' >";
                                }

                                // The displayed value is localized when getLocalizedText returns a
                                // different non-null text; otherwise the raw final value stays.
                                string value = pinfo.FinalValue;
                                var newValue = getLocalizedText(pinfo.FinalValue);
                                if (newValue != null && value.Equals(newValue) == false)
                                {
                                    value = newValue;
                                }


                                if (((pinfo.CADPlatforms & RelatedCadSoftware) > 0) && (pinfo.HideProperty == false))
                                {
                                    // A missing editing mode is stored as 0 in the row itself.
                                    // Only modes 0 and 1 are rendered: 0 is read-only, used for
                                    // the disabled checkbox and plain text, and 1 is editable.
                                    // Other modes get no markup but still fill their placeholder
                                    // below.
                                    if (pinfo.PropertyValueRow.UIEditingMode == null) { pinfo.PropertyValueRow.UIEditingMode = 0; }
                                    if ((pinfo.PropertyValueRow.UIEditingMode == 0) || (pinfo.PropertyValueRow.UIEditingMode == 1))
                                    {


                                        // The label cell is written only for properties outside
                                        // the table view, and only the first time a name occurs,
                                        // into both the full and short tables.
                                        if (!renderIntoItemTable && !alreadyRenderedProperties.Contains(brief))
                                        {
                                            string htmlverticalalign = "top";
                                            // The alignment text is a number that is converted to
                                            // the name of a VerticalAlignment member and
                                            // lower-cased for CSS; anything that does not parse
                                            // keeps "top".
                                            if (pinfo.PropertyValueRow.PropertyNameVerticalAlignment != null && pinfo.PropertyValueRow.PropertyNameVerticalAlignment != "")
                                            {
                                                int resultintconv = 0;
                                                if (int.TryParse(pinfo.PropertyValueRow.PropertyNameVerticalAlignment, NumberStyles.Any, CultureInfo.InvariantCulture, out resultintconv))
                                                {
                                                    htmlverticalalign = Enum.GetName(typeof(ConstsAndEnums.VerticalAlignment), resultintconv).ToLower();
                                                }
                                            }

                                            string htlt1 = "";
                                            string htlt2 = "";
                                            if (pinfo.PropertyValueRow.ToolTip != null && pinfo.PropertyValueRow.ToolTip != "")
                                            {
                                                htlt1 = "<td><span class='tooltip'>";
                                                htlt2 = "<span class='tooltiptext'>" + getLocalizedText(pinfo.PropertyValueRow.ToolTip) + "</span> </span></td>";
                                            }

                                            propertyTable += "\n<tr>";
                                            propertyTable += "\n<td style='padding: 0px 10px 0px 0px; text-align: left; vertical-align: " + htmlverticalalign + ";'><table style='font-size: inherit; font-family: inherit; font-weight: inherit;'><tr><td><b>";
                                            propertyTable += name;
                                            if (!String.IsNullOrEmpty(pinfo.UnitName) && pinfo.UnitName != "<none>")
                                            {
                                                propertyTable += " (" + pinfo.UnitName + ")";
                                            }
                                            propertyTable += "\n</b></td>";
                                            if (htlt1 != "" && !supplier._supplierdataset.Supplier[0].IsInfoImageFileGUIDNull())
                                            {
                                                string iconpath = Helpers.GetFullFilePathOnDisk(supplier._supplierdataset, supplier._supplierdataset.Supplier[0].InfoImageFileGUID);
                                                propertyTable += htlt1 + "<img src='" + iconpath + "' alt='Info'>" + htlt2;
                                            }
                                            propertyTable += "</tr></table></td>";

                                            propertyTableShort += "\n<tr>";
                                            propertyTableShort += "\n<td style='padding: 0px 10px 0px 0px; text-align: left; vertical-align: " + htmlverticalalign + ";'><table style='font-size: inherit; font-family: inherit; font-weight: inherit;'><tr><td><b>";
                                            propertyTableShort += name;
                                            if (!String.IsNullOrEmpty(pinfo.UnitName) && pinfo.UnitName != "<none>")
                                            {
                                                propertyTableShort += " (" + pinfo.UnitName + ")";
                                            }
                                            propertyTableShort += "\n</b></td>";
                                            if (htlt1 != "" && !supplier._supplierdataset.Supplier[0].IsInfoImageFileGUIDNull())
                                            {
                                                string iconpath = Helpers.GetFullFilePathOnDisk(supplier._supplierdataset, supplier._supplierdataset.Supplier[0].InfoImageFileGUID);
                                                propertyTableShort += htlt1 + "<img src='" + iconpath + "' alt='Info'>" + htlt2;
                                            }
                                            propertyTableShort += "</tr></table></td>";

                                        }


                                        if (!renderIntoItemTable && !alreadyRenderedProperties.Contains(brief))
                                        {
                                            propertyTable += "\n<td>";
                                            propertyTableShort += "\n<td>";
                                        }

                                        // In sub-items mode, override rows for this property and
                                        // item replace the value when their Languages matches the
                                        // property row's; the last matching row wins.
                                        if (renderIntoItemTable && _itemsOnSelectItemPage != null && overriddenPropertyDict.Count > 0)
                                        {
                                            SupplierDataset.ItemsRow itemrow = _itemsOnSelectItemPage[i];
                                            if (overriddenPropertyDict.ContainsKey(pinfo.PropertyGUID))
                                            {
                                                foreach (SupplierDataset.OverriddenPropertyValuesRow r in overriddenPropertyDict[pinfo.PropertyGUID])
                                                {
                                                    if (r.ParentGUID == itemrow.GUID && r.Languages == pinfo.PropertyValueRow.Languages)
                                                    {
                                                        value = r.Value;
                                                    }
                                                }
                                            }
                                        }

                                        if (pinfo.ValueTypeGUID == "valuetype_hyperlink")
                                        {
                                            string[] valueparts = value.Split('|');
                                            string valueStr = "<a href='' data-linkaddress='" + WebUtility.HtmlEncode(valueparts[valueparts.Length - 1]) + "' onclick=\"shellExecute(this.getAttribute('data-linkaddress'));\" >" + WebUtility.HtmlEncode(valueparts[0]) + "</a>";
                                            if (renderIntoItemTable)
                                            {
                                                selectItemTable += valueStr;
                                            }
                                            else if (!alreadyRenderedProperties.Contains(brief))
                                            {
                                                propertyTable += valueStr;
                                                propertyTableShort += valueStr;
                                            }

                                            if (hyperlinkScript == "") { hyperlinkScript = "\n\nfunction shellExecute(linkaddress){dotNetInterface.shellExecute(linkaddress);}"; }
                                        }
                                        else if (pinfo.ValueTypeGUID == "valuetype_boolean")
                                        {
                                            // An empty value counts as false. The box is checked
                                            // for "true" in any letter case or "1", after
                                            // trimming, and it is disabled in read-only mode.
                                            string disabledStr = "";
                                            if (String.IsNullOrEmpty(value)) { value = "false"; }
                                            if (pinfo.PropertyValueRow.UIEditingMode == 0) { disabledStr = "disabled"; }
                                            string checkedstr = "";
                                            if (value.ToLower().Trim() == "true" || value.Trim() == "1")
                                            {
                                                checkedstr = "checked";
                                            }

                                            var booleanStr = "<input id='prodlib-propertyinput-" + parameterName + "' type='checkbox' class='prodlib_inputfield prodlib-propertyvalue' name='booleanproperty' data-propertyname='" + parameterName + "' " + checkedstr + " " + disabledStr + " >";

                                            // The value-changed script is built once per page,
                                            // using the renderIntoItemTable flag of the first
                                            // property that needs it; later properties reuse that
                                            // script.
                                            if (valueChangedScript == "")
                                            {
                                                valueChangedScript = getValueChangedScript(renderIntoItemTable);
                                            }

                                            if (renderIntoItemTable)
                                            {
                                                selectItemTable += booleanStr;
                                            }
                                            else if (!alreadyRenderedProperties.Contains(brief))
                                            {
                                                propertyTable += booleanStr;
                                                propertyTableShort += booleanStr;
                                            }
                                        }
                                        else if (pinfo.ValueTypeGUID == "valuetype_multipropertydropdown")
                                        {
                                            // A multi-property dropdown with an empty value
                                            // renders nothing in its cell.
                                            if (!string.IsNullOrEmpty(value))
                                            {

                                                if (valueChangedScript == "")
                                                {
                                                    valueChangedScript = getValueChangedScript(renderIntoItemTable);
                                                }

                                                var str=getMultiPropertySelectWithValueList(pinfo, parameterName, "prodlib_inputfield", false, selectedItemHtmlFilePath);

                                                if (renderIntoItemTable)
                                                {
                                                    selectItemTable += str;
                                                }
                                                else if (!alreadyRenderedProperties.Contains(brief))
                                                {
                                                    propertyTable += str;
                                                    propertyTableShort += str;
                                                }
                                            }
                                        }
                                        else if (pinfo.ValueTypeGUID == "valuetype_dependingpropertydropdown")
                                        {
                                            // Follows the chain of dropdowns that depend on this
                                            // one through the node's properties, taking the first
                                            // child found at each level. With A, then B depending
                                            // on A, then C depending on B, valueLists becomes A,
                                            // B, C. The depth limit allows at most ten links, so
                                            // the chain has at most eleven entries.
                                            string editStr = "";
                                            string valuelistguid = pinfo.ValueListGUID;
                                            List<PropertyValueInfo> valueLists = new List<PropertyValueInfo>();
                                            valueLists.Add(pinfo);
                                            var currpinfo = pinfo;
                                            int depth = 0;
                                            bool foundOne;
                                            do
                                            {
                                                depth++;

                                                foundOne = false;
                                                foreach (var pinf in allPropertyValueInfos)
                                                {
                                                    if (pinf.PropertyValueRow.DependingOnPropertyValueGUID != null && pinf.PropertyValueRow.DependingOnPropertyValueGUID == currpinfo.PropertyValueRow.GUID)
                                                    {
                                                        valueLists.Add(pinf);
                                                        currpinfo = pinf;
                                                        foundOne = true;
                                                        break;
                                                    }
                                                }

                                            } while (foundOne && (depth < 10));

                                            // The option markup for every list in the chain is
                                            // added to the page scripts, so the child dropdowns
                                            // can be filled in the browser.
                                            string valueListsHtmlOptions = getValueListHTMLOptions(supplier._supplierdataset, valuelistguid, valueLists);
                                            htmlScripts += "\n\n" + valueListsHtmlOptions;

                                            editStr = getSelectWithValueList(supplier.SupplierGUID, pinfo, brief, "prodlib_inputfield", false, selectedItemHtmlFilePath, true);

                                            if (valueChangedScript == "")
                                            {
                                                valueChangedScript = getValueChangedScript(renderIntoItemTable);
                                            }

                                            if (renderIntoItemTable)
                                            {
                                                selectItemTable += editStr;
                                            }
                                            else if (!alreadyRenderedProperties.Contains(brief))
                                            {
                                                propertyTable += editStr;
                                                propertyTableShort += editStr;
                                            }


                                            // The browser helper reads data-subvaluelistguid from
                                            // the parent's selected option, looks it up in
                                            // subvaluelists and replaces the child dropdown's
                                            // wrapping div with that markup. It is appended each
                                            // time a depending dropdown is rendered.
                                            string setchildselectitempy = "function setChildSelectItem(parentpropertyname, childpropertyname) {\n" +
                                                "   // get the selected option\n" +
                                                "   var selected = $('select#prodlib-valuelistdropdown-' + parentpropertyname).find('option:selected');\n" +
                                                "   // get subvaluelist guid\n" +
                                                "   var subvaluelistguid = selected.data('subvaluelistguid');\n" +
                                                "   // get the subvaluelist based on the guid data-subvaluelistguid\n" +
                                                "   var subvaluelist = subvaluelists[subvaluelistguid];\n" +
                                                "   // set the subvaluelist to Pituus-select\n" +
                                                "   $('div#prodlib-valuelistdropdown-' + childpropertyname + '_div').html(subvaluelist);\n" +
                                                "}\n";
                                            htmlScripts += "\n\n" + setchildselectitempy;

                                            // For the chain A, B, C, the initializer gets
                                            // setChildSelectItem for A to B and for B to C,
                                            // filling children top-down, and then setPropertyValue
                                            // for A, B and C, sending every starting value to
                                            // .NET.
                                            for (int i2 = 0; i2 < valueLists.Count - 1; i2++)
                                            {
                                                string parentpropname = Helpers.ModifyParameterName(valueLists[i2].PropertyName);
                                                string childpropname = Helpers.ModifyParameterName(valueLists[i2 + 1].PropertyName);
                                                initializeDropdownValuesScript += "   setChildSelectItem('" + parentpropname + "', '" + childpropname + "');\n";
                                            }

                                            for (int i2 = 0; i2 < valueLists.Count; i2++)
                                            {
                                                initializeDropdownValuesScript += "   setPropertyValue('" + Helpers.ModifyParameterName(valueLists[i2].PropertyName) + "');\n";
                                            }

                                            // Each dropdown in the chain gets a change handler
                                            // that refreshes everything below it. For A, B, C, the
                                            // handler for B fills C from B, reapplies msDropDown,
                                            // and then calls setPropertyValue for B and C.
                                            for (int i2 = 0; i2 < valueLists.Count; i2++)
                                            {
                                                string currproppname = Helpers.ModifyParameterName(valueLists[i2].PropertyName);
                                                string changestuff = "function prodlib_valuelistdropdown_" + currproppname + "_change() {\n";
                                                for (int i3 = i2; i3 < valueLists.Count; i3++)
                                                {
                                                    string thisproppname = Helpers.ModifyParameterName(valueLists[i3].PropertyName);
                                                    if (i3 < valueLists.Count - 1)
                                                    {
                                                        string nextproppname = Helpers.ModifyParameterName(valueLists[i3 + 1].PropertyName);

                                                        changestuff = changestuff + "   setChildSelectItem('" + thisproppname + "', '" + nextproppname + "');\n";
                                                        changestuff += "   $('body select').msDropDown();\n";
                                                    }
                                                    changestuff = changestuff + "   setPropertyValue('" + thisproppname + "');\n";
                                                }
                                                changestuff = changestuff + "}\n";
                                                htmlScripts += "\n" + changestuff;
                                            }

                                            // The shared setter sends the dropdown's current value
                                            // to dotNetInterface.setPropertyValue under the
                                            // parameter name.
                                            string saveEditedPropertyFunc = "function setPropertyValue(propertyname) {\n" +
                                                "   var dropdown = document.getElementById('prodlib-valuelistdropdown-' + propertyname);\n" +
                                                "   dotNetInterface.setPropertyValue(propertyname, dropdown.value);\n" +
                                                "}\n";
                                            htmlScripts += "\n\n" + saveEditedPropertyFunc;


                                        }

                                        else
                                        {
                                            string editStr = "";
                                            if (!String.IsNullOrEmpty(pinfo.ValueListGUID))
                                            {
                                                string inputfieldclass = "prodlib_inputfield";


                                                // A property with an attachment filename pattern
                                                // gets the filter input class and the filter script
                                                // instead of the value-changed script, so changes in
                                                // it refilter attachments.
                                                if (pinfo.PropertyValueRow.AttachmentFilenamePattern != null && pinfo.PropertyValueRow.AttachmentFilenamePattern != "")
                                                {
                                                    if (filterScript == "") { filterScript = getValueChangedFilterScript(); }
                                                    inputfieldclass = "prodlib_inputfilterfield";
                                                }
                                                else
                                                {
                                                    if (valueChangedScript == "")
                                                    {
                                                        valueChangedScript = getValueChangedScript(renderIntoItemTable);
                                                    }
                                                }

                                                // usechanges is passed to getSelectWithValueList as
                                                // true when this property depends on another one.
                                                bool usechanges = (pinfo.PropertyValueRow.DependingOnPropertyValueGUID != null && pinfo.PropertyValueRow.DependingOnPropertyValueGUID != "");


                                                editStr = getSelectWithValueList(supplier.SupplierGUID, pinfo, brief, inputfieldclass, true, selectedItemHtmlFilePath, usechanges);

                                                if (valueChangedScript == "")
                                                {
                                                    valueChangedScript = getValueChangedScript(renderIntoItemTable);
                                                }
                                            }
                                            else if (pinfo.PropertyValueRow.UIEditingMode == 0)
                                            {
                                                editStr += WebUtility.HtmlEncode(getLocalizedText(value));
                                            }
                                            else
                                            {
                                                string maxValueStr = "";
                                                string minValueStr = "";
                                                string numericClassStr = "";
                                                if (pinfo.ValueTypeGUID == "valuetype_double" || pinfo.ValueTypeGUID == "valuetype_integer")
                                                {
                                                    numericClassStr = " prodlib_numericfield";

                                                    // Limits accept a comma or a dot as decimal
                                                    // separator, e.g. "2,5" parses as 2.5. The attribute
                                                    // text comes from double's default ToString, which
                                                    // follows the current culture.
                                                    if (pinfo.PropertyValueRow.MinValue != null && pinfo.PropertyValueRow.MinValue != "")
                                                    {
                                                        double mmin;
                                                        if (Double.TryParse(pinfo.PropertyValueRow.MinValue.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out mmin))
                                                        {
                                                            minValueStr = " data-minvalue='" + mmin + "'";
                                                        }
                                                    }
                                                    if (pinfo.PropertyValueRow.MaxValue != null && pinfo.PropertyValueRow.MaxValue != "")
                                                    {
                                                        double mmax;
                                                        if (Double.TryParse(pinfo.PropertyValueRow.MaxValue.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out mmax))
                                                        {
                                                            maxValueStr = " data-maxvalue='" + mmax + "'";
                                                        }
                                                    }
                                                }

                                                // The text input carries the parameter name in its
                                                // id and in data-propertyname, and carries any
                                                // numeric limits as data attributes.
                                                editStr = editStr + "<input id='prodlib-propertyinput-" + parameterName + "' type='text' class='inputfield prodlib_inputfield" + numericClassStr + "' value='" + WebUtility.HtmlEncode(value) + "' data-propertyname='" + parameterName + "'" + minValueStr + maxValueStr + " />";
                                                if (valueChangedScript == "")
                                                {
                                                    valueChangedScript = getValueChangedScript(renderIntoItemTable);
                                                }
                                            }

                                            if (renderIntoItemTable)
                                            {
                                                selectItemTable += editStr;
                                            }
                                            else if (!alreadyRenderedProperties.Contains(brief))
                                            {
                                                propertyTable += editStr;
                                                propertyTableShort += editStr;
                                            }

                                        }

                                        // The value cell and the row are closed only where the
                                        // label cell was opened above, so the markup stays
                                        // balanced for each property.
                                        if (!renderIntoItemTable && !alreadyRenderedProperties.Contains(brief))
                                        {
                                            propertyTable += "\n</td>";
                                            propertyTableShort += "\n</td>";
                                        }

                                        if (!renderIntoItemTable && !alreadyRenderedProperties.Contains(brief))
                                        {
                                            propertyTable += "\n</tr>";
                                            propertyTableShort += "\n</tr>";
                                        }
                                    }
                                }

                                // Every property, hidden or not, fills its <%name%> placeholder.
                                // Since the first replacement removes the placeholder, the first
                                // item processed supplies the value, which is why updateMode moves
                                // the selected item to the front.
                                string propertyValueReplacing = "<%" + brief + "%>";
                                textContents = textContents.Replace(propertyValueReplacing, value);

                                if (renderIntoItemTable && ((pinfo.CADPlatforms & RelatedCadSoftware) > 0) && (pinfo.HideProperty == false))
                                {
                                    selectItemTable += "\n</td>";
                                }


                                // A name is marked only after all of its markup is written, so the
                                // checks above still see it as new during this pass.
                                if (!alreadyRenderedProperties.Contains(pinfo.PropertyName))
                                {
                                    alreadyRenderedProperties.Add(pinfo.PropertyName);
                                }
                            }

                        }

                        // Pads the item row to the header width: with column_count 6 and 3 value
                        // cells, 6 - 3 - 1 gives 2 empty cells, the 1 being the name cell.
                        if (propertyInfoCount < column_count)
                        {
                            for (int empty = 0; empty < (column_count - propertyInfoCount - 1); empty++)
                            {
                                selectItemTable += "<td></td>";
                            }
                        }

                        // Only sub-items mode opens item rows, so only that mode closes them.
                        if (_itemsOnSelectItemPage != null && _itemsOnSelectItemPage.Count > 0)
                        {
                            selectItemTable += "\n</tr>";
                        }

                    }


                    propertyTable += "\n</table> ";
                    selectItemTable += "</table>";
                    propertyTableShort += "</table>";
                    htmlItemGrid += "</ul>";

                    // Each placeholder is accepted with a hyphen or an underscore spelling.
                    textContents = textContents.Replace("<%prodlib-propertytable%>", propertyTable);
                    textContents = textContents.Replace("<%prodlib_propertytable%>", propertyTable);
                    textContents = textContents.Replace("<%prodlib-propertytable-short%>", propertyTableShort);
                    textContents = textContents.Replace("<%prodlib_propertytable-short%>", propertyTableShort);
                    textContents = textContents.Replace("<%prodlib-selectitemtable%>", selectItemTable);
                    textContents = textContents.Replace("<%prodlib_selectitemtable%>", selectItemTable);
                    textContents = textContents.Replace("<%prodlib-selectitemgrid%>", htmlItemGrid);
                    textContents = textContents.Replace("<%prodlib_selectitemgrid%>", htmlItemGrid);

                    // The dropdown initializer is closed here, after every dependent chain has
                    // added its calls. The scripts are then joined: localization variable,
                    // initializer, hyperlink helper, value-changed script and filter script.
                    initializeDropdownValuesScript += "}\n";
                    htmlScripts += "\n\nvar prodlib_selectedlocalization='" + _selectedlocalization + "';";
                    htmlScripts += "\n\n" + initializeDropdownValuesScript;
                    htmlScripts += hyperlinkScript;
                    htmlScripts += "\n\n" + valueChangedScript;
                    htmlScripts += "\n\n" + filterScript;

                    textContents = textContents.Replace("<%prodlib-htmlscripts%>", htmlScripts);
                    textContents = textContents.Replace("<%prodlib_htmlscripts%>", htmlScripts);
                    textContents = textContents.Replace("<%prodlib-bodyparameters%>", bodyparameters);
                    textContents = textContents.Replace("<%prodlib_bodyparameters%>", bodyparameters);

                    // The product image placeholder uses the representor, so a mapped GUID shows
                    // the mapped item's image.
                    string productimage_path = getProductImagePath(supplier._supplierdataset, itemInfo.RepresentorGUID);

                    textContents = textContents.Replace("<%prodlib-productimage%>", productimage_path);
                    textContents = textContents.Replace("<%prodlib_productimage%>", productimage_path);

                    textContents = textContents.Replace("<%prodlib_selectedlocalization%>", _selectedlocalization);
                    textContents = textContents.Replace("<%prodlib_useremail%>", SolriTia.UserManager.ClientLogInController.GetUserEmail());

                    // webroot is the template folder with forward slashes and a trailing slash,
                    // matching the supplier-page branch.
                    string usedir = dir_path + @"\";
                    usedir = usedir.Replace('\\', '/');
                    textContents = textContents.Replace("{{ webroot }}", usedir);
                    textContents = textContents.Replace("{{webroot}}", usedir);


                    // localDefaultBuildUp is always false here, because the true case returned at
                    // the start, so the script tag depends only on hackHappened; otherwise the
                    // placeholder is removed.
                    if (hackHappened && (!localDefaultBuildUp))
                    {
                        textContents = textContents.Replace("<%buildup_script%>",
                            "<script type='text/javascript' src='" + FileHelpers.PathCombine(Helpers.GetSupplierFilesPath(ElreRia.SystemExtension.BuildUpSupplierGUID), "html/js/BuildUp.js") + "'></script>"
                            );
                    } else {
                        textContents = textContents.Replace("<%buildup_script%>", "");
                    }

                    try
                    {
                        // The WebGL page name is the attachment file name up to its first dot,
                        // plus .html, in the public DMD folder, e.g. model.v2.glb becomes
                        // model.html. For a category, or an item without a WebGL attachment, First
                        // throws and the placeholders stay as they are.
                        var file1 = supplier._supplierdataset.Items.Where(
                            i => i.GUID == itemInfo.RepresentorGUID
                            ).First();
                        var attachment = supplier._supplierdataset.Attachments.First(
                            a => a.GUID == file1.WebGLAttachmentGUID
                            );
                        var path_minus_file = Helpers.GetFullFilePathOnDisk(supplier._supplierdataset, attachment.FileGUID).Split('\\').Last().Split('.').First();
                        var fn = path_minus_file + ".html";
                        var wb_uri = Helpers.GetPublicDMDFolderPath() + @"\" + fn;

                        textContents = textContents.Replace("<%prodlib-productwebgl%>"
                        , wb_uri
                        );
                        textContents = textContents.Replace("<%prodlib_productwebgl%>"
                        , wb_uri
                        );
                    } catch { }


                    //save the file with the text contents
                    try
                    {
                        // The old copy is deleted and PreviousHtmlFile updated before writing. A
                        // write failure shows a message box and then rethrows, so the ready notice
                        // below is skipped.
                        if (File.Exists(out_filepath)) { File.Delete(out_filepath); }
                        PreviousHtmlFile = out_filepath;
                        using (StreamWriter outputFile = new StreamWriter(out_filepath))
                        {
                            outputFile.Write((string)textContents);
                        }

                    }
                    catch (Exception ex) { System.Windows.MessageBox.Show("Could not write ~ file. Error: " + ex.Message); throw ex;  }

                    // The ready notice uses the requested itemGUID, not the representor, so the
                    // caller that asked for this node is the one told.
                    _objectForScripting.setNodePageReady(itemGUID);
                }

            }

        }
    }
}
