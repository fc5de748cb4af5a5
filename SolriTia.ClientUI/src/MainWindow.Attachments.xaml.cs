/*
 * Covers the attachment side of the main window: starting a drag of a file into another program,
 * opening a file with its registered program, reading template files from a product card XML, and
 * recording the selected item along with whether its CAD platform allows updates. It also fills
 * the CAD alternative panels for DMD and 3D attachments, groups items under subcategories, builds
 * HTML/JavaScript for nested value-list dropdowns and picks a product image. The static drag and
 * open helpers log each use with the main window's CAD software and version. Instance methods
 * share window state such as updateEnabled, DMDNotInitialized and _selectedlocalization.
 * getValueListHTMLOptions relies on getValueListOptionsRecursively filling its dictionary first.
 */
using CefSharp;
using log4net;
using SolriTia.Logger;
using ProdLib.PDFTools;
using ProdLib.TemplateEngine;
using ElreRia;
using ProdLib_Common;
using DaldeVo;
using SolriTia.UserManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles dragging a centralized attachment using mouse events
        /// </summary>
        /// <param name="filepath">Path of the dragged file</param>
        public static void dragAndDropAttachment(string filepath, string itemGUID)
        {

            string filePath = filepath;

            // A null, empty or missing path ends the method silently, with no log entry and no
            // drag.
            if (filePath == null || filePath == "" || !File.Exists(filePath))
            {
                return;
            }
            // The name is cut after the last backslash and then after the last forward slash, so
            // mixed separators work; e.g. C:\docs/x.pdf gives docs/x.pdf after the first split and
            // x.pdf after the second.
            string fileName = filePath.Split('\\').Last().Split('/').Last();
            // We have to copy the file to some folder to make this to work (otherwise it will be immediately deleted by cefsharp).
            string newPath = Helpers.GetSolriTiaTempFolder() + "\\" + fileName;
            // When the file already sits in the temp folder under this name, source and target
            // match, so the copy is skipped.
            if (filePath != newPath)
            {
                try
                {
                    // Overwrite is on, so files with the same name from different folders replace
                    // each other's temp copy.
                    File.Copy(filePath, newPath, true);
                }
                catch (Exception ex)
                {
                    // After a failed copy the method still goes on to log and drag newPath,
                    // whatever that path holds at that moment.
                    CommonHelpers.WriteLogLine(ex.Message);
                    MessageBox.Show("Could not copy file. Do you already have a file with the same name open?");
                }
            }
            string[] fileAndPath = { newPath };
            // FileDrop data is an array of paths; here it holds only the temp copy.
            DataObject fileDragData = new DataObject(DataFormats.FileDrop, fileAndPath);

            MainWindow mw = GetMainWindow();
            // Gives "<CadSoftware> <SoftwareVersion>" joined by a space, or the unknown enum name
            // when no main window is found.
            string CADInfo = mw != null ? mw.CadSoftware.ToString() + " " + mw.SoftwareVersion.ToString() : ConstsAndEnums.CADSoftware.unknown.ToString();
            // The original path is logged, not the temp copy.
            Logger.Logger.Log(itemGUID, CADInfo, filePath, ConstsAndEnums.StructuralTypes.Attachment);
            // Everything seems to be ok, so let's do as the mouse moves on top of this browser.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // DoDragDrop blocks until the drop or cancel, and Invoke waits for it on the UI
                // thread, so the caller is held for the whole drag. A fresh Border stands in as
                // the drag source element.
                DragDrop.DoDragDrop((new Border()), fileDragData, DragDropEffects.All);
            });
        }

        /// <summary>
        /// Maps each template GUID found under the root's Templates element to its path on disk,
        /// resolved against MainSupplierDataset. Empty GUIDs and GUIDs that give no path are left
        /// out. Any exception, such as a missing or malformed file, is swallowed, and whatever was
        /// collected up to that point is returned.
        /// </summary>
        public static Dictionary<string, string> getProductCardFiles(string productCardXMLPath)
        {
            Dictionary<string, string> outDict = new Dictionary<string, string>();
            try
            {
                XDocument doc = XDocument.Load(productCardXMLPath);
                if (doc.Root == null) return outDict;
                foreach (XNode node in doc.Root.Nodes())
                {
                    // Each root child node is cast to XElement and matched by local name, so
                    // namespaces are ignored. A non-element node makes the cast throw, which the
                    // empty catch absorbs.
                    if (((XElement)node).Name.LocalName == "Templates")
                    {
                        if (((XElement)node).HasElements)
                        {
                            foreach (XElement element in ((XElement)node).Elements())
                            {
                                string templateGUID = element.Value;
                                if (templateGUID != "")
                                {
                                    string filePath = Helpers.GetFullFilePathOnDisk(MainSupplierDataset, templateGUID);
                                    // Dictionary.Add throws on a repeated GUID. That ends the scan
                                    // through the catch, so later templates are not returned.
                                    if (filePath != "") outDict.Add(templateGUID, filePath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Empty when the file cannot be read or has no root.
            return outDict;
        }

        /// <summary>
        /// Logs the use and then hands the path to the shell, which opens it with the program
        /// registered for its type. Unlike the drag helper it does not check that the file exists;
        /// a launch failure is shown to the user instead.
        /// </summary>
        public static void openAttachment(string filepath, string itemGUID)
        {
            if (filepath == null || filepath == "") return;

            MainWindow mw = GetMainWindow();
            string CADInfo = mw != null ? mw.CadSoftware.ToString() + " " + mw.SoftwareVersion.ToString() : ConstsAndEnums.CADSoftware.unknown.ToString();
            Logger.Logger.Log(itemGUID, CADInfo, filepath, ConstsAndEnums.StructuralTypes.Attachment);
            try
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(filepath);
                p.StartInfo.CreateNoWindow = false;
                // Shell execution is what lets documents, not only executables, start in their
                // associated application.
                p.StartInfo.UseShellExecute = true;
                p.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to launch file: " + ex.Message, "Launch error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        /// <summary>
        /// Stores the raw GUID on the supplier window, then resets the per-selection flags and
        /// decides updateEnabled from the category or item row that the mapped GUID finds. Nothing
        /// happens when the supplier window is unknown.
        /// </summary>
        public void setSelectedItemGUID(string supplierGUID, string itemOrCatGUID)
        {
            SupplierWindow sw = GetSupplierWindow(supplierGUID);
            if (sw == null) return;
            sw.SelectedItemGUID = itemOrCatGUID;
            DMDNotInitialized = true;
            // Starts false so a flag from the previous selection cannot carry over.
            updateEnabled = false;

            // Map item to a correct coordinate system if this is a foreign product selection
            SystemExtension.MapExternalGuid(sw.SupplierGUID, sw._supplierdataset, ref itemOrCatGUID);

            // Check if we have the selected category and if the operation mode has an option to enable updates
            SupplierDataset.CategoriesRow category =
                sw._supplierdataset.Categories.FindByGUID(itemOrCatGUID);
            if (category != null && !category.IsCADPlatformsUpdateEnabledNull())
            {
                // CADPlatformsUpdateEnabled is a bit mask tested against the current CAD
                // software's enum value; e.g. mask 6 with value 2 gives 2, so updates are enabled,
                // while value 1 gives 0.
                if ((category.CADPlatformsUpdateEnabled & (int)CadSoftware) != 0)
                {
                    updateEnabled = true;
                }
            }
            // The GUID may name an item rather than a category, so the item row is checked only
            // when the category test did not enable updates.
            if (!updateEnabled)
            {
                // It really should be one of these
                SupplierDataset.ItemsRow item =
                    sw._supplierdataset.Items.FindByGUID(itemOrCatGUID);
                if (item != null && !item.IsCADPlatformsUpdateEnabledNull())
                {
                    if ((item.CADPlatformsUpdateEnabled & (int)CadSoftware) != 0)
                    {
                        updateEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles two attachment file types and leaves others alone. A DMD drawing gets its CAD
        /// properties, may be re-run through its Python script, and gains export and DXF
        /// alternatives in the panels. A 3D model is copied next to a generated HTML viewer. DXF
        /// items go to targetpanel; export items go to StackPanel_CommonAlternatives.
        /// </summary>
        private void DetermineDMDAlternatives(string supplierGUID, SupplierDataset.AttachmentsRow row, StackPanel targetpanel,
            bool isInitialShow, string itemGUID, AlternativeItem alternativeitem, bool isGenericAttachment = false)
        {
            SupplierWindow sw = GetSupplierWindow(supplierGUID);
            if (sw == null) return;
            if (row.FileTypeGUID == "Filetype_dmd")
            {
                // First collect the values (not empty data)
                Dictionary<string, string> dataDict = sw._supplierdataset.ValueListValues.Distinct(new ValueListValuesRowEqualityComparer()).ToDictionary(x => x.Value, x => x.IsDataNull() ? "DBNull" : x.Data);
                // Get everything that has not value null
                List<KeyValuePair<string, PropertyValueInfo>> pt = GetModifiedPropertyValues(sw.SelectedItemGUID, sw.SupplierGUID).Where(x => x.Value.PropertyTypeName != "Other" && x.Value.PropertyTypeName != null).ToList();
                // Now we will only concentrate on those marked for DMD use only (UIEditingMode == 0)
                IEnumerable<KeyValuePair<string, PropertyValueInfo>> freeCADProperties = pt.Where(x => x.Value.PropertyValueRow.UIEditingMode == 1);
                // Mode-0 properties become "Key=value" with spaces in the key turned into
                // underscores, and a value-list value is swapped for its Data; e.g. "Wall
                // thickness" with final value THICK whose Data is 12 gives Wall_thickness=12, and
                // null Data gives DBNull. Mode-1 properties get the same treatment on the next
                // line.
                List<string> cadProperties1 = pt.Where(x => x.Value.PropertyValueRow.UIEditingMode == 0).Select(x => x.Key.Replace(" ", "_") + "=" + (dataDict.ContainsKey(x.Value.FinalValue) ? dataDict[x.Value.FinalValue] : x.Value.FinalValue)).ToList();
                List<string> cadProperties = freeCADProperties.Select(x => x.Key.Replace(" ", "_") + "=" + (dataDict.ContainsKey(x.Value.FinalValue) ? dataDict[x.Value.FinalValue] : x.Value.FinalValue)).ToList();
                string filepath = Helpers.GetFullFilePathOnDisk(sw._supplierdataset, row.FileGUID);
                List<string> currentDmdProperties = FreeCADHelper.getCurrentDxfProperties(filepath);
                // On the first show the properties already stored with the drawing replace the
                // computed list, so the next test treats the drawing as current.
                if (isInitialShow && currentDmdProperties != null) cadProperties = currentDmdProperties;
                // CAD-only means stored properties exist and either match the computed list in the
                // same order or this is the first show. When no stored properties come back, the
                // script is always re-run below.
                bool isCADOnly = currentDmdProperties != null && (cadProperties.SequenceEqual(currentDmdProperties) | isInitialShow);
                List<string> exportFilePaths1 = FreeCADHelper.getExportFilePaths(filepath);

                Grid_CADAlternatives.Visibility = Visibility.Visible;
                StackPanel_OtherAttachments.Visibility = Visibility.Visible;
                StackPanel_CommonAlternatives.Visibility = Visibility.Visible;
                StackPanel_Alternatives.Visibility = Visibility.Visible;

                // Export items are built first but added later: before the DXF items when the
                // drawing is regenerated, after them when it is CAD-only.
                List<AlternativeItem> exportfilealternativeitems = new List<AlternativeItem>();
                // First add the dependencyfree export options
                foreach (string exportFile in exportFilePaths1)
                {
                    // Clear other alternative properties (shared properties are not to be consided here)
                    alternativeitem = new AlternativeItem(sw._supplierdataset, this, sw.SupplierGUID, itemGUID, "", false, "", "");
                    alternativeitem.OnAlternativeClicked += genericalternativeitem_OnAlternativeClicked;
                    // The same export becomes an Export alternative for a current drawing and a
                    // CommonData alternative when the drawing is being regenerated.
                    alternativeitem.AlternativeType = isCADOnly ? AlternativeItem.AlternativeTypes.Export : AlternativeItem.AlternativeTypes.CommonData;
                    alternativeitem.Text = exportFile.Split('/').Last();
                    // Label and extension come from the path; e.g. out/part.step gives part.step
                    // and STEP. The path itself is stored in CADFileGUID.
                    alternativeitem.FileExtension = exportFile.Split('.').Last().ToUpper();
                    alternativeitem.ThumbnailSourcePath = exportFile;
                    alternativeitem.CADFileGUID = exportFile;
                    alternativeitem.isDMD = true;

                    exportfilealternativeitems.Add(alternativeitem);
                }

                // The properties differ from the drawing, so the exports are shown right away and
                // the drawing's Python script is run again with the current values.
                if (!isCADOnly)
                {
                    DMDNotInitialized = true;
                    foreach (AlternativeItem item in exportfilealternativeitems)
                    {
                        StackPanel_CommonAlternatives.Children.Add(item);
                    }

                    // Only lowercase ä and ö are replaced, by a and o; e.g. länge=2 becomes
                    // lange=2.
                    List<string> cadpropertiesplus = cadProperties.Select(x => x.Replace("ä", "a").Replace("ö", "o")).ToList();
                    // The localization entry joins only the mode-1 list; the mode-1 values come
                    // first and the mode-0 values follow them in the script parameters.
                    cadpropertiesplus.Add("prodlib_localization=" + _selectedlocalization);

                    List<string> cadProperties1plus = cadProperties1.Select(x => x.Replace("ä", "a").Replace("ö", "o")).ToList();
                    FreeCADHelper.runPY(FreeCADHelper.getPythonFileName(filepath), FreeCADHelper.getPythonParamsFromStringList(cadpropertiesplus.Concat(cadProperties1plus).ToList()), "");

                }
                
                // Then the dxf exports
                List<string> dxfFilePaths = FreeCADHelper.getDxfFilePaths(filepath);
                if (dxfFilePaths != null)
                {
                    foreach (string item in dxfFilePaths)
                    {
                        alternativeitem = new AlternativeItem(sw._supplierdataset, this, sw.SupplierGUID, itemGUID, "", false, "", "");
                        // Generic attachments route clicks to the generic handler, others to the
                        // item handler, so a click reaches the right consumer.
                        if (isGenericAttachment)
                        {
                            alternativeitem.OnAlternativeClicked += genericalternativeitem_OnAlternativeClicked;
                        }
                        else
                        {
                            alternativeitem.OnAlternativeClicked += alternativeitem_OnAlternativeClicked;
                        }
                        alternativeitem.AlternativeType = isCADOnly ? AlternativeItem.AlternativeTypes.Dxf : AlternativeItem.AlternativeTypes.CommonData;
                        string[] itemsplit = item.Split('/').Last().Split('_');
                        // The label is the second underscore-separated part of the file name, so
                        // names need at least one underscore; e.g. dir/part_Front_1.dxf gives
                        // Front.
                        alternativeitem.Text = itemsplit[1];
                        alternativeitem.FileExtension = "DXF";
                        string finalThumbnailImage = item;
                        FileInfo fi = new FileInfo(item);
                        // A sibling named <name>_THUMBNAIL.dxf, e.g. part_Front_THUMBNAIL.dxf for
                        // part_Front.dxf, is preferred as the preview when it exists.
                        string maybeThumbnailImage = fi.Directory?.ToString() + @"\" + Path.GetFileNameWithoutExtension(item) + "_THUMBNAIL.dxf";
                        if (File.Exists(maybeThumbnailImage)) finalThumbnailImage = maybeThumbnailImage;
                        alternativeitem.ThumbnailSourcePath = finalThumbnailImage;
                        alternativeitem.CADFileGUID = item;
                        alternativeitem.isDMD = true;
                        targetpanel.Children.Add(alternativeitem);
                    }
                }
                // If this is a cad drawing that needs only cad properties, provide also exports with enabled options here
                if (isCADOnly)
                {
                    // For a current drawing the export options follow the DXF items in the common
                    // panel.
                    foreach (AlternativeItem item in exportfilealternativeitems)
                    {
                        StackPanel_CommonAlternatives.Children.Add(item);
                    }
                }
            }
            else if (row.FileTypeGUID == "Filetype_3D")
            {
                // The viewer template's NAMENAMENAME placeholder is filled with the model's base
                // name. The model and its material file are copied into DxfFolder beside the page,
                // so the page can refer to them by plain name.
                string htmltxt = File.ReadAllText(FreeCADHelper.getWebGLGeneratorFile());
                // We cannot escape the file names, so let's have a "temp copy"
                string filepath = FreeCADHelper.fixPath(Helpers.GetFullFilePathOnDisk(sw._supplierdataset, row.FileGUID));
                string infilename = filepath.Split('/').Last();
                File.Copy(filepath, FreeCADHelper.DxfFolder + "/" + infilename, true);
                // The material file is found by swapping .obj for .mtl; e.g. chair.obj brings
                // chair.mtl, and the page becomes chair.html. A missing .mtl makes the copy throw,
                // and nothing here catches it.
                File.Copy(filepath.Replace(".obj", ".mtl"), FreeCADHelper.DxfFolder + "/" + infilename.Replace(".obj", ".mtl"), true);
                string htmltxtfilename = htmltxt.Replace("NAMENAMENAME", infilename.Replace(".obj", ""));
                File.WriteAllText(FreeCADHelper.DxfFolder + "/" + infilename.Replace(".obj", ".html"), htmltxtfilename);
            }
        }

        /// <summary>
        /// Returns one entry per direct child category of startcategory, each with the items
        /// directly under it, minus items excluded for the current localization and sorted by
        /// index. Items directly under startcategory follow as a last entry with a null
        /// CategoriesRow, added only when it has items. Deeper levels are not walked, and every
        /// item is scanned once per child category.
        /// </summary>
        private List<CategoryWithItems> getItemsInSubCategories(SupplierDataset supplierDataset, SupplierDataset.CategoriesRow startcategory)
        {
            List<CategoryWithItems> categoryList = new List<CategoryWithItems>();
            foreach (SupplierDataset.CategoriesRow category in supplierDataset.Categories)
            {
                if (!category.IsParentCategoryGUIDNull() && category.ParentCategoryGUID == startcategory.GUID)
                {
                    CategoryWithItems Cat = new CategoryWithItems();
                    Cat.CategoriesRow = category;
                    categoryList.Add(Cat);
                    foreach (SupplierDataset.ItemsRow itemsrow in supplierDataset.Items)
                    {
                        bool isexcluded = false;
                        if (!itemsrow.IsExcludeFromLanguagesNull())
                        {
                            // Check also wild card
                            isexcluded = CommonHelpers.IsLangExcludedFromLanguages(_selectedlocalization, itemsrow.ExcludeFromLanguages);
                        }

                        if (!itemsrow.IsParentCategoryGUIDNull() && itemsrow.ParentCategoryGUID == category.GUID && !isexcluded)
                        {
                            Cat.ItemsRows.Add(itemsrow);
                        }
                    }
                    Cat.ItemsRows.Sort(new ItemsRowIndexComparer());
                }
            }
            categoryList.Sort(new CategoryWithItemsCategoriesIndexComparer()); // This is not really required, because we add them by index automatically
            // The null row marks the group of items that belong to the start category itself.
            CategoryWithItems CatNull = new CategoryWithItems();
            CatNull.CategoriesRow = null;
            foreach (SupplierDataset.ItemsRow itemsrow in supplierDataset.Items)
            {
                bool isexcluded = false;
                if (!itemsrow.IsExcludeFromLanguagesNull())
                {
                    isexcluded = CommonHelpers.IsLangExcludedFromLanguages(_selectedlocalization, itemsrow.ExcludeFromLanguages);
                }
                if (!itemsrow.IsParentCategoryGUIDNull() && itemsrow.ParentCategoryGUID == startcategory.GUID && !isexcluded)
                {
                    CatNull.ItemsRows.Add(itemsrow);
                }
            }
            if (CatNull.ItemsRows.Count > 0)
            {
                CatNull.ItemsRows.Sort(new ItemsRowIndexComparer());
                categoryList.Add(CatNull);
            }
            return categoryList;
        }

        /// <summary>
        /// Runs a nested dispatcher loop until a Render-priority callback ends it. Pending work at
        /// Render priority or higher is processed first, so the window repaints during long work on
        /// the UI thread. It uses the current thread's dispatcher, so it must be called from the UI
        /// thread.
        /// </summary>
        private void AllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter) { frame.Continue = false; return null; }), null);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Builds a JavaScript object literal, var subvaluelists = {...};, mapping
        /// "list_&lt;guid&gt;" to the HTML of a select element for each sub-list reachable from
        /// valuelistGUID. The starting list gets no entry of its own, since only sub-lists are
        /// gathered. With no sub-lists the result is var subvaluelists = {}; plus a newline.
        /// </summary>
        private string getValueListHTMLOptions(SupplierDataset supplierDataset, string valuelistGUID,
            List<PropertyValueInfo> dependingOnList)
        {
            string retstr = "var subvaluelists = {";
            Dictionary<string, LevelAndListGUIDs> valuelistguids = new Dictionary<string, LevelAndListGUIDs>();
            getValueListOptionsRecursively(supplierDataset, valuelistGUID, valuelistguids, 0);

            foreach (var kvp in valuelistguids)
            {
                string valuelistguid = kvp.Key;
                LevelAndListGUIDs levelandlistguids = kvp.Value;
                // This is the way to go
                // Get the actual level the current valuelistguid is at
                // Is there sub level on dependingOnList
                // If yes, then use the next property as a reference
                // In order to support array type componentids, let's modify the propertyname here
                PropertyValueInfo pv = dependingOnList[levelandlistguids.Level];
                if (dependingOnList.Count > levelandlistguids.Level + 1)
                {
                    pv = dependingOnList[levelandlistguids.Level + 1];
                }
                retstr += "\n\"list_" + HttpUtility.JavaScriptStringEncode(valuelistguid) + "\" : \"";
                string propertyname = HttpUtility.HtmlEncode(Helpers.ModifyParameterName(pv.PropertyName));
                // The encoded property name sits in the id, a data attribute and the onchange
                // call, so the page must define a matching prodlib_valuelistdropdown_<name>_change
                // function.
                string selecthtml = "<select id='prodlib-valuelistdropdown-" + propertyname + "' class='inputfield prodlib_inputfield' data-propertyname='" + propertyname + "' onchange='prodlib_valuelistdropdown_" + propertyname + "_change();'>";
                // Options follow table order here, unlike the sorted walk that finds the lists.
                foreach (SupplierDataset.ValueListValuesRow row in supplierDataset.ValueListValues.Cast<SupplierDataset.ValueListValuesRow>().Where(valuesrow => valuesrow.ValueListGUID == valuelistguid))
                {
                    string subvaluelist = "";
                    if (!row.IsSubValueListGUIDNull() && row.SubValueListGUID != "" && row.SubValueListGUID != "<none>")
                    {
                        subvaluelist = " data-subvaluelistguid='list_" + HttpUtility.HtmlEncode(row.SubValueListGUID) + "'";
                    }
                    string indivstr = "";
                    string indivstr_desc = "";
                    // The description attribute is written only when the value also has an image.
                    if (!row.IsImageFileGUIDNull() && row.ImageFileGUID != "")
                    {
                        string guid = row.ImageFileGUID;
                        string fullpath = Helpers.GetFullFilePathOnDisk(supplierDataset, guid);
                        indivstr = " data-image='" + HttpUtility.HtmlEncode(fullpath.Replace("\\", "/")) + "'";
                        if (!row.IsDataNull())
                        {
                            indivstr_desc = " data-description='" + HttpUtility.HtmlEncode(row.Data) + "'";
                        }
                    }
                    // value can be separated to uppercase and normal readable text
                    string[] values = row.Value.Split('|');
                    string uppercase = values[0];
                    string visibletext = values[0];
                    if (values.Length > 1)
                    {
                        visibletext = values[1];
                    }
                    selecthtml += "<option value='" + HttpUtility.HtmlEncode(uppercase) + "'" + subvaluelist + indivstr + indivstr_desc + " >" + HttpUtility.HtmlEncode(getLocalizedText(visibletext)) + "</option>";
                }
                selecthtml += "</select>";
                // The whole select is encoded as a JavaScript string and placed inside the quotes
                // opened above.
                retstr += HttpUtility.JavaScriptStringEncode(selecthtml);
                retstr += "\",";
            }
            if (retstr.EndsWith(","))
            {
                // Drops the comma after the last entry so the object literal stays valid.
                retstr = retstr.Substring(0, retstr.Length - 1); // Replace last ,
            }
            retstr += "};\n";
            return retstr;
        }

        /// <summary>
        /// Walks sub-lists depth-first in the order set by ValueListValuesRowComparer, recording
        /// each under the level of the list that refers to it, so direct children of the start list
        /// get level 0. Because a GUID is recorded before it is walked, a list that refers back to
        /// an earlier one ends the recursion instead of looping.
        /// </summary>
        private void getValueListOptionsRecursively(SupplierDataset supplierDataset, string valuelistGUID, Dictionary<string,LevelAndListGUIDs> valuelistguids, int level)
        {
            SupplierDataset.ValueListsRow listrow = supplierDataset.ValueLists.FindByGUID(valuelistGUID);
            List<SupplierDataset.ValueListValuesRow> values =
                supplierDataset.ValueListValues.Cast<SupplierDataset.ValueListValuesRow>().Where(valuesrow => valuesrow.ValueListGUID == valuelistGUID).ToList();
            // Value list ordering is defined with integers, thus all manipulation must be done with integers
            // To compare two numbers => needs to create a class with IComparer interface and pass it as an argument in Sort method:
            values.Sort(new ValueListValuesRowComparer());
            foreach (SupplierDataset.ValueListValuesRow valuerow in values)
            {
                if (!valuerow.IsSubValueListGUIDNull() && valuerow.SubValueListGUID != "" && valuerow.SubValueListGUID != "<none>")
                {
                    // We need to check if this subvalue already exists, because in that case we cannot add
                    // it a second time
                    if (!valuelistguids.ContainsKey(valuerow.SubValueListGUID))
                    {
                        // A sub-list reached more than once keeps the level and position of its
                        // first visit, and is walked only then.
                        valuelistguids.Add(valuerow.SubValueListGUID, new LevelAndListGUIDs(level, valuerow.SubValueListGUID));
                        getValueListOptionsRecursively(supplierDataset, valuerow.SubValueListGUID, valuelistguids, level + 1);
                    }
                }
            }
        }

        /// <summary>
        /// The first translation row for the current localization and this property type GUID wins.
        /// Otherwise the name passed through getLocalizedText is returned.
        /// </summary>
        private string getLocalizedPropertyTypeName(SolriTiaDataset prodlibdataset, string propertyTypeGUID, string propertytypename)
        {
            propertytypename = getLocalizedText(propertytypename);
            foreach (SolriTiaDataset.PropertyTypeTranslationsRow row in prodlibdataset.PropertyTypeTranslations)
            {
                if (row.LanguageName == _selectedlocalization && row.PropertyTypeGUID == propertyTypeGUID)
                {
                    return row.Translation;
                }
            }
            return propertytypename;
        }

        private string getProductImagePath(SupplierDataset supplierDataset, string catoritemguid)
        {
            // Each step below takes the first matching row in the order this call returns them. A
            // row with no image GUID passes an empty GUID to the path lookup.
            List<SupplierDataset.ProductImagesRow> pirows = Helpers.GetAllProductImages(supplierDataset, catoritemguid);
            // We should have a logic to decide which image to display and which not to display
            //Is the same as: SELECT TOP 1 WHERE Language=x AND IsImage1=true
            IEnumerable<SupplierDataset.ProductImagesRow> suitablerows =
                    pirows.Cast<SupplierDataset.ProductImagesRow>().Where(row => !row.IsLanguageNull() && row.Language == _selectedlocalization && !row.IsIsImage1Null() && row.IsImage1);
            // if there are no such, then
            if (suitablerows.Count() > 0)
            {
                return Helpers.GetFullFilePathOnDisk(supplierDataset, suitablerows.First().IsImageFileGUIDNull() ? "" : suitablerows.First().ImageFileGUID);
            }
            // Second part: SELECT TOP 1 WHERE IsImage1=true
            suitablerows = pirows.Cast<SupplierDataset.ProductImagesRow>().Where(row => !row.IsIsImage1Null() && row.IsImage1);
            // if there are no such, then
            if (suitablerows.Count() > 0)
            {
                return Helpers.GetFullFilePathOnDisk(supplierDataset, suitablerows.First().IsImageFileGUIDNull() ? "" : suitablerows.First().ImageFileGUID);
            }
            // Third: SELECT TOP 1 WHERE Language=X which can be any language
            suitablerows = pirows.Cast<SupplierDataset.ProductImagesRow>().Where(row => !row.IsLanguageNull() && row.Language == _selectedlocalization);
            // if there are no such, then
            if (suitablerows.Count() > 0)
            {
                return Helpers.GetFullFilePathOnDisk(supplierDataset, suitablerows.First().IsImageFileGUIDNull() ? "" : suitablerows.First().ImageFileGUID);
            }
            // Finally try to pick at least something
            if (pirows.Count() > 0)
            {
                return Helpers.GetFullFilePathOnDisk(supplierDataset, pirows.First().IsImageFileGUIDNull() ? "" : pirows.First().ImageFileGUID);
            }
            // Reached only when the item or category has no product image rows at all.
            return ""; // None was found
        }
    }
}
