/*
 * Shows the attachments of the item or category the user selects in a supplier window, and builds
 * the insertion choices for the active CAD platform. setSelectedItem first resolves the item's
 * name, DXF text, filename filter and update flag. It then merges property values and solves area
 * properties, and sorts the attachment rows into CAD, parameter and general lists by file type,
 * language, software version, blacklist and filename pattern. For Revit it fills
 * StackPanel_Alternatives with radio buttons for component, beam, column, wall, floor and roof
 * insertion. For the AutoCAD and BricsCAD flags it fills that panel with AlternativeItem tiles,
 * and it lists general files as tiles in StackPanel_CommonAlternatives. The method leaves state on
 * the supplier window (SelectedItemGUID, _propertyValuesWithInfos) and on the main window
 * (updateEnabled, RevitTypeToAdd, StructuralType) for the click handlers to read.
 */
using CefSharp;
using CefSharp.WinForms;
using Microsoft.Win32;
using ProdLib_Common;
using ElreRia;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Xsl;
using DaldeVo;
using static ProdLib_Common.ConstsAndEnums;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using Keyboard = System.Windows.Input.Keyboard;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = System.Windows.MessageBox;
using MouseButtons = System.Windows.Forms.MouseButtons;
using RadioButton = System.Windows.Controls.RadioButton;
using TreeNode = System.Windows.Controls.TreeViewItem;
using System.Data.Common;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace SolriTia.ClientUI
{
    public partial class MainWindow : Window
    {


        /// <summary>
        /// Rebuilds both alternatives panels for one item or category. alternativenamefilter is
        /// overwritten when an item carries its own FileNameFilter. translation selects which
        /// language-tagged attachments are kept. isInitialShow and recomputeDMD decide whether DMD
        /// and 3D attachments are read and expanded again. alwaysHideAlternatives is not read in
        /// this body.
        /// </summary>
        public void setSelectedItem(string supplierGUID, string itemGUID, bool isCategory, bool alwaysHideAlternatives, string alternativenamefilter = "", string translation = "", bool isInitialShow = true, bool recomputeDMD = false)
        {
            // Both panels are cleared before the supplier lookup. If the supplier GUID is unknown,
            // the method returns and leaves the panels empty rather than showing the previous
            // selection.
            StackPanel_Alternatives.Children.Clear();
            StackPanel_CommonAlternatives.Children.Clear();
            SupplierWindow sw = GetSupplierWindow(supplierGUID);
            if (sw == null) return;

            // The GUID is stored before any lookup because the property-value calls below read it
            // back through sw.SelectedItemGUID.
            sw.SelectedItemGUID = itemGUID;
            // The flag is reset on every selection, so a previous item's state cannot carry over.
            // Only an item row whose platform mask matches the current CAD software sets it true
            // again.
            updateEnabled = false;
            bool showattachments = false;
            SupplierDataset.CategoriesRow catrow = null;
            SupplierDataset.ItemsRow itemrow = null;
            string textinDXF = "";
            string itemname = "";
            if (isCategory)
            {
                catrow = sw._supplierdataset.Categories.FindByGUID(itemGUID);
                if (catrow != null)
                {

                    // A category normally shows no attachments. It shows them only when
                    // ShowAttachments or DisplaySubItemsAsPage is set and not null, and this flag
                    // is checked again before any panel is filled.
                    showattachments = ((!catrow.IsShowAttachmentsNull() && catrow.ShowAttachments) ||
                                     (!catrow.IsDisplaySubItemsAsPageNull() && catrow.DisplaySubItemsAsPage));
                    if (!catrow.IsTextInDXFNull())
                    {
                        textinDXF = catrow.TextInDXF;
                    }
                    if (!catrow.IsNameNull())
                    {
                        itemname = catrow.Name;
                    }


                }
            }
            else
            {
                itemrow = sw._supplierdataset.Items.FindByGUID(itemGUID);

                if (itemrow != null)
                {
                    if (!itemrow.IsTextInDXFNull())
                    {
                        textinDXF = itemrow.TextInDXF;
                    }
                    if (!itemrow.IsNameNull())
                    {
                        itemname = itemrow.Name;
                    }
                    // A non-blank FileNameFilter on the item replaces the caller's filter. A
                    // whitespace-only value is ignored, and the caller's filter is kept.
                    if (!itemrow.IsFileNameFilterNull() && itemrow.FileNameFilter.Trim() != "")
                    {

                        alternativenamefilter = itemrow.FileNameFilter;
                        // Property values are recomputed and cached on the supplier window only in
                        // this branch. For other selections the later merge uses whatever list the
                        // window already holds.
                        sw._propertyValuesWithInfos = ElreRia.Helpers.GetPropertyValuesWithInfo(sw._supplierdataset, sw._prodlibdataset, sw.SelectedItemGUID, _selectedlocalization, null, false);
                        Dictionary<string, PropertyValueInfo> changedvalues = GetModifiedPropertyValues(sw.SelectedItemGUID, sw.SupplierGUID);
                        // Each placeholder of the form <%Name%> in the filter is replaced with
                        // that property's final value. For example, "Door_<%Width%>" with Width =
                        // "900" becomes "Door_900". Placeholders with no matching modified
                        // property stay in the string.
                        foreach (PropertyValueInfo pvi in changedvalues.Values)
                        {
                            if (changedvalues.ContainsKey(pvi.PropertyName))
                            {
                                pvi.FinalValue = changedvalues[pvi.PropertyName].FinalValue;
                            }
                            alternativenamefilter = alternativenamefilter.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                        }
                    }

                    // CADPlatformsUpdateEnabled is a bit mask tested against the current
                    // CadSoftware value. For example, a mask of 0b0110 and a platform value of
                    // 0b0010 give a non-zero AND, so updates are enabled.
                    if (!itemrow.IsCADPlatformsUpdateEnabledNull() && (itemrow.CADPlatformsUpdateEnabled & (int)CadSoftware) != 0)
                    {
                        updateEnabled = true;
                    }

                }

            }

            // These modified values are fetched for every selection, including categories, and are
            // used only to find an attachment filter property.
            Dictionary<string, PropertyValueInfo> modifiedvalues = GetModifiedPropertyValues(itemGUID, supplierGUID);
            string attachmentfilterpropValuelist = "";
            bool attachmentfilterproplistfilte = false;
            string attachBlacklist = "";





            // Only the first modified property whose value row has a value list and is marked
            // IsAttachmentFilter is used. Its list GUID and final value become the value-list
            // filter and the blacklist passed to DoesFilenamePatternMatch. The break ignores any
            // further such properties.
            foreach (PropertyValueInfo pvi in modifiedvalues.Values)
            {
                if (pvi.PropertyValueRow != null && pvi.PropertyValueRow.ValueListGUID != null && pvi.PropertyValueRow.IsAttachmentFilter)
                {
                    attachmentfilterproplistfilte = true;
                    attachmentfilterpropValuelist = pvi.PropertyValueRow.ValueListGUID;
                    attachBlacklist = pvi.FinalValue;
                    break;
                }
            }

            // All attachment rows for the item are gathered with MainSupplierGUID as the extra
            // scope, and the later filtering and the area solving both work on this one list.
            List<SupplierDataset.AttachmentsRow> attachmentRows = ElreRia.Helpers.GetAllAttachments(sw._supplierdataset, itemGUID, MainSupplierGUID);
            // The nested property lists are flattened into a dictionary keyed by property name.
            // When a name appears in several lists, the first occurrence wins and later ones are
            // skipped, which keeps Add from throwing on duplicates.
            Dictionary<string, PropertyValueInfo> solved_propvalues_with_vis = new Dictionary<string, PropertyValueInfo>();
            if (sw._propertyValuesWithInfos != null)
            {
                foreach (List<PropertyValueInfo> PropertyValuesWithInfo in sw._propertyValuesWithInfos)
                {
                    foreach (PropertyValueInfo pv in PropertyValuesWithInfo)
                    {
                        if (!solved_propvalues_with_vis.ContainsKey(pv.PropertyName))
                        {
                            solved_propvalues_with_vis.Add(pv.PropertyName, pv);
                        }
                    }
                }
            }

            // Area properties are solved against the merged dictionary and the attachment rows
            // before the structural flags below read from that dictionary.
            ElreRia.Helpers.SolveAreaProperties(sw._supplierdataset, solved_propvalues_with_vis, attachmentRows, itemGUID);

            // ST_values_present records each structural flag property that exists at all.
            // ST_values_with_set_True records those whose final value is anything other than "1".
            // The second set later disables the matching Revit radio button, so a beam flag of "0"
            // shows "Insert as beam" greyed out.
            HashSet<StructuralTypes> ST_values_present = new HashSet<StructuralTypes>();
            HashSet<StructuralTypes> ST_values_with_set_True = new HashSet<StructuralTypes>();
            if (solved_propvalues_with_vis.ContainsKey("IsComponentObject"))
            {
                ST_values_present.Add(StructuralTypes.Component);
                if (solved_propvalues_with_vis["IsComponentObject"].FinalValue != "1") ST_values_with_set_True.Add(StructuralTypes.Component);
            }
            if (solved_propvalues_with_vis.ContainsKey("IsStructuralBeamObject"))
            {
                ST_values_present.Add(StructuralTypes.Beam);
                if (solved_propvalues_with_vis["IsStructuralBeamObject"].FinalValue != "1") ST_values_with_set_True.Add(StructuralTypes.Beam);
            }
            if (solved_propvalues_with_vis.ContainsKey("IsStructuralColumnObject"))
            {
                ST_values_present.Add(StructuralTypes.Column);
                if (solved_propvalues_with_vis["IsStructuralColumnObject"].FinalValue != "1") ST_values_with_set_True.Add(StructuralTypes.Column);
            }
            if (solved_propvalues_with_vis.ContainsKey("IsStructuralWallObject"))
            {
                ST_values_present.Add(StructuralTypes.Wall);
                if (solved_propvalues_with_vis["IsStructuralWallObject"].FinalValue != "1") ST_values_with_set_True.Add(StructuralTypes.Wall);
            }
            if (solved_propvalues_with_vis.ContainsKey("IsStructuralFloorObject"))
            {
                ST_values_present.Add(StructuralTypes.Floor);
                if (solved_propvalues_with_vis["IsStructuralFloorObject"].FinalValue != "1") ST_values_with_set_True.Add(StructuralTypes.Floor);
            }
            if (solved_propvalues_with_vis.ContainsKey("IsStructuralRoofObject"))
            {
                ST_values_present.Add(StructuralTypes.Roof);
                if (solved_propvalues_with_vis["IsStructuralRoofObject"].FinalValue != "1") ST_values_with_set_True.Add(StructuralTypes.Roof);
            }
            // Both flags stay false unless the platform is exactly RevitAPI.
            // allowForFloorRoofsWall lets the Revit choices appear even when no attachments
            // survive filtering.
            bool allowForFloorRoofsWall = false;
            bool allowStructuralWall = false;
            if (this.CadSoftware == CADSoftware.RevitAPI)
            {
                if (ST_values_present.Contains(StructuralTypes.Floor) || ST_values_present.Contains(StructuralTypes.Roof) || ST_values_present.Contains(StructuralTypes.Wall)) allowForFloorRoofsWall = true;
                if (ST_values_present.Contains(StructuralTypes.Column) || ST_values_present.Contains(StructuralTypes.Beam) || ST_values_present.Contains(StructuralTypes.Component)) allowStructuralWall = true;
            }

            // The file-type GUIDs listed here are the only ones that can become CAD rows; any
            // other type falls through to the parameter or general lists. Flags are tested with
            // HasFlag, so a combined platform value collects the types of every matching platform.
            var fileTypeGUIDsModifiedByFilters = new List<string>();
            if (this.CadSoftware.HasFlag(CADSoftware.AutoCAD))
            {
                fileTypeGUIDsModifiedByFilters.Add("Filetype_dwg");
                fileTypeGUIDsModifiedByFilters.Add("Filetype_csharp");
                fileTypeGUIDsModifiedByFilters.Add("Filetype_vb");
                fileTypeGUIDsModifiedByFilters.Add("Filetype_dxf");
                fileTypeGUIDsModifiedByFilters.Add("Filetype_dmd");
            }
            if (this.CadSoftware.HasFlag(CADSoftware.RevitAPI))
            {
                fileTypeGUIDsModifiedByFilters.Add("Filetype_rfa");
                // The Revit-only types (schedules, curtain parts, beam and column families and the
                // like) are added only when the platform is exactly RevitAPI, not merely when the
                // Revit flag is set.
                if (this.CadSoftware == CADSoftware.RevitAPI)
                {
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_revittxt");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_revitpset");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_revititemdll");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_rfabeam");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_rfacolumn");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_rfabrace");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_rvtschedule");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_rfacurtainpanel");
                    fileTypeGUIDsModifiedByFilters.Add("Filetype_rfacurtainmullion");
                }
            }
            if (this.CadSoftware.HasFlag(CADSoftware.BrickCAD))
            {
                fileTypeGUIDsModifiedByFilters.Add("Filetype_bcaditemdll");
            }

            List<SupplierDataset.AttachmentsRow> cadRows = new List<SupplierDataset.AttachmentsRow>();
            List<SupplierDataset.AttachmentsRow> normalRows = new List<SupplierDataset.AttachmentsRow>();
            List<SupplierDataset.AttachmentsRow> paramRows = new List<SupplierDataset.AttachmentsRow>();
            // DMD overrides are applied only on the first display of a selection, so values the
            // user changes afterwards are not replaced by the file's values on a refresh.
            if(isInitialShow)
            {
                // read and apply changes of a .dmd if there is one
                if (attachmentRows.Any(x=>x.FileTypeGUID == "Filetype_dmd"))
                {
                    // Only the first DMD attachment is read, even if several exist.
                    var  dmdrow = attachmentRows.First(x => x.FileTypeGUID == "Filetype_dmd");
                    // The helper returns entries shaped "Name=Value", such as "Width=600". Each
                    // entry whose name is already in the dictionary overwrites that property's
                    // final value, and unknown names are ignored. A null result skips the step.
                    List<string> dxfProps = FreeCADHelper.getCurrentDxfProperties(ElreRia.Helpers.GetFullFilePathOnDisk(sw._supplierdataset, dmdrow.FileGUID));
                    if(dxfProps != null)
                    {
                        foreach (var propAndValue in dxfProps)
                        {
                            var tmp = propAndValue.Split('=');
                            if (solved_propvalues_with_vis.ContainsKey(tmp[0]))
                            {
                                var pvi = solved_propvalues_with_vis[tmp[0]];
                                pvi.FinalValue = tmp[1];
                                // Storing pvi back under the same key keeps the dictionary entry
                                // updated whether PropertyValueInfo is a reference or a value
                                // type.
                                solved_propvalues_with_vis[tmp[0]] = pvi;
                            }
                        }
                    }
                }
            }


            // Each attachment row is sorted into at most one of three lists: CAD rows for
            // insertion, parameter rows that travel with the Revit choices, and normal rows shown
            // as files to open.
            foreach (SupplierDataset.AttachmentsRow row in attachmentRows)
            {
                // This is true when the row's file type appears in the platform list built above.
                bool filtertypematch = fileTypeGUIDsModifiedByFilters.Any(filetype => filetype == row.FileTypeGUID);

                // A row with no language, or an empty one, is kept for every translation.
                // Otherwise its comma-separated list must contain the translation exactly. For
                // example, "en,de" matches "de" but not "de-AT".
                if ((row.IsLanguagesNull() || row.Languages == "" || row.Languages.Split(',').Any(language => language == translation)))
                {
                    // A null SoftwareVersion is written back into the dataset row as 0. The
                    // comparison below and the later version sorts then treat such rows as fitting
                    // any installed version.
                    if (row.IsSoftwareVersionNull()) row.SoftwareVersion = 0;
                    // A CAD row must be a CAD model or item extension, have a platform file type,
                    // and not require a newer software version than the running one. A CAD-type
                    // row that fails any of these tests drops through to the general list.
                    if ((row.AttachmentTypeGUID == "atttype_cadmodel" || row.AttachmentTypeGUID == "atttype_itemextension") & filtertypematch && row.SoftwareVersion <= this.SoftwareVersion)
                    {
                        // On Revit every qualifying CAD row is accepted here without name
                        // filtering; the filter is applied later, only to the rows of the first
                        // software version. Elsewhere the row is kept when no filter is active or
                        // DoesFilenamePatternMatch accepts it.
                        if ((alternativenamefilter == "" && !attachmentfilterproplistfilte) || CadSoftware == CADSoftware.RevitAPI)
                        {
                            cadRows.Add(row);
                        }
                        else
                        {

                            if (DoesFilenamePatternMatch(supplierGUID, row, alternativenamefilter, attachmentfilterproplistfilte, attachmentfilterpropValuelist, attachBlacklist))
                            {
                                cadRows.Add(row);
                            }
                        }
                    }
                    else if (row.AttachmentTypeGUID == "atttype_parameters")
                    {
                        paramRows.Add(row);
                    }
                    else
                    {
                        // The file's extension is lower-cased without the dot, so "Manual.PDF" is
                        // looked up as "pdf" in OpenAttachmentBlacklist. A row whose file record
                        // is missing is not treated as blacklisted.
                        bool fileisblacklisted = false;
                        SupplierDataset.FilesRow filerow = sw._supplierdataset.Files.FindByGUID(row.FileGUID);
                        if (filerow != null)
                        {
                            string extension = System.IO.Path.GetExtension(filerow.Filename).Replace(".", "").ToLower();
                            if (sw._supplierdataset.OpenAttachmentBlacklist.FindByExtension(extension) != null)
                            {
                                fileisblacklisted = true;
                            }
                        }
                        if (!fileisblacklisted)
                        {
                            // Non-blacklisted general rows go through the same name and value-list
                            // filter as the non-Revit CAD rows.
                            if (alternativenamefilter == "" && !attachmentfilterproplistfilte)
                            {
                                normalRows.Add(row);
                            }
                            else
                            {
                                if (DoesFilenamePatternMatch(supplierGUID, row, alternativenamefilter, attachmentfilterproplistfilte, attachmentfilterpropValuelist, attachBlacklist))
                                {
                                    normalRows.Add(row);
                                }
                            }
                        }
                    }
                }
            }


            // Items always reach the panel-building step. Categories reach it only when
            // showattachments was set above.
            if ((!isCategory || showattachments))
            {
                // Revit may show choices without any attachments when a floor, roof or wall flag
                // property exists. Other platforms need at least one CAD or general row.
                if (cadRows.Count() > 0 || normalRows.Count() > 0 || (this.CadSoftware == CADSoftware.RevitAPI && allowForFloorRoofsWall))
                {
                    // ToList makes new lists, so sorting with AttachmentRowSoftwareVersionComparer
                    // leaves cadRows and normalRows in their original order.
                    List<SupplierDataset.AttachmentsRow> filteredCadRows = cadRows.ToList();
                    filteredCadRows.Sort(new AttachmentRowSoftwareVersionComparer());
                    List<SupplierDataset.AttachmentsRow> filteredNormalRows = normalRows.ToList();
                    filteredNormalRows.Sort(new AttachmentRowSoftwareVersionComparer());
                    if (CadSoftware == CADSoftware.RevitAPI)
                    {
                        List<SupplierDataset.FilesRow> familyfilerows = new List<SupplierDataset.FilesRow>();
                        if (filteredCadRows.Count > 0)
                        {
                            // The version of the first sorted row is the reference, and only CAD
                            // rows with exactly that version are considered further.
                            Decimal newestversion = filteredCadRows.First().SoftwareVersion;
                            List<SupplierDataset.AttachmentsRow> justnewestVersions = new List<SupplierDataset.AttachmentsRow>();
                            foreach (SupplierDataset.AttachmentsRow newestrow in filteredCadRows)
                            {
                                if (newestrow.SoftwareVersion == newestversion)
                                {
                                    // This is where the Revit name filter takes effect, since
                                    // Revit rows skipped it when cadRows was built.
                                    if (alternativenamefilter == "" && !attachmentfilterproplistfilte)
                                    {
                                        justnewestVersions.Add(newestrow);
                                    }
                                    else
                                    {
                                        if (DoesFilenamePatternMatch(supplierGUID, newestrow, alternativenamefilter, attachmentfilterproplistfilte, attachmentfilterpropValuelist, attachBlacklist))
                                        {
                                            justnewestVersions.Add(newestrow);
                                        }
                                    }

                                }
                            }
                            // The surviving rows are ordered by AttachmentRowIndexComparer, and
                            // only the first one supplies the family file.
                            justnewestVersions.Sort(new AttachmentRowIndexComparer());

                            // The message appears when every row of the reference version was
                            // rejected by the filter. The method still goes on and may show
                            // structural choices from the flag properties.
                            if (justnewestVersions.Count() == 0)
                            {
                                MessageBox.Show("No attachments specified or all filtered out");
                            }
                            else
                            {
                                SupplierDataset.AttachmentsRow firstrow = justnewestVersions.First();
                                // familyfilerows holds the file records whose GUID equals the
                                // chosen row's FileGUID, normally zero or one entry.
                                familyfilerows = sw._supplierdataset.Files
                                    .Cast<SupplierDataset.FilesRow>()
                                    .Where(familyfilerow => familyfilerow.GUID == firstrow.FileGUID)
                                    .ToList();

                                // Structural types declared on the chosen attachment are added to
                                // those found in the property flags. They can make a beam or
                                // column choice appear even without the matching property, and
                                // such added types are never disabled, because only the property
                                // flags fill ST_values_with_set_True.
                                ST_values_present.UnionWith(ProdLib_Common.ConstsAndEnums.StructuralTypesFromString(firstrow.StructuralTypes));

                            }
                        }

                        // Revit choices appear when a flag property or a family file exists.
                        if (allowForFloorRoofsWall || allowStructuralWall || familyfilerows.Count() > 0)
                        {
                            // The item name becomes the Revit type to add. StructuralType is reset
                            // to Standard only outside update mode, so an update keeps the type
                            // already chosen.
                            if (itemname != "")
                            {
                                RevitTypeToAdd = itemname;
                                if (!updateMode)
                                {
                                    StructuralType = StructuralTypes.Standard;
                                }
                            }

                            // "Insert as component" is offered only with a family file and when
                            // neither beam nor column placement is available. Each radio button's
                            // Tag carries its structural type and the parameter rows for the
                            // insertion code.
                            if (familyfilerows.Count() > 0 && ! ST_values_present.Contains(StructuralTypes.Beam) && !ST_values_present.Contains(StructuralTypes.Column))
                            {
                                RadioButton rb = new RadioButton();
                                rb.Content = "Insert as component";
                                rb.Margin = new Thickness(10, 0, 10, 0);
                                rb.VerticalAlignment = VerticalAlignment.Center;
                                rb.Tag = new AlternativeInfo(StructuralTypes.Standard, paramRows);
                                StackPanel_Alternatives.Children.Add(rb);
                            }

                            if (ST_values_present.Contains(StructuralTypes.Beam))
                            {
                                RadioButton rb = new RadioButton();
                                rb.Content = "Insert as beam";
                                rb.Margin = new Thickness(10, 0, 10, 0);
                                rb.VerticalAlignment = VerticalAlignment.Center;
                                rb.Tag = new AlternativeInfo(StructuralTypes.Beam, paramRows);
                                StackPanel_Alternatives.Children.Add(rb);

                                if (ST_values_with_set_True.Contains(StructuralTypes.Beam))
                                {
                                    rb.IsEnabled = false;
                                }
                            }

                            if (ST_values_present.Contains(StructuralTypes.Column))
                            {
                                RadioButton rb = new RadioButton();
                                rb.Content = "Insert as column";
                                rb.Margin = new Thickness(10, 0, 10, 0);
                                rb.VerticalAlignment = VerticalAlignment.Center;
                                rb.Tag = new AlternativeInfo(StructuralTypes.Column, paramRows);
                                StackPanel_Alternatives.Children.Add(rb);

                                if (ST_values_with_set_True.Contains(StructuralTypes.Column))
                                {
                                    rb.IsEnabled = false;
                                }
                            }

                            if (ST_values_present.Contains(StructuralTypes.Wall))
                            {
                                RadioButton rb = new RadioButton();
                                // From software version 2015 the wording offers direct insertion;
                                // below it, the choice adds the type to the project's wall types
                                // instead.
                                if (_softwareVersion >= 2015)
                                {
                                    rb.Content = "Insert as wall";
                                }
                                else
                                {
                                    rb.Content = "Add to project wall types";
                                }
                                rb.Margin = new Thickness(10, 0, 10, 0);
                                rb.VerticalAlignment = VerticalAlignment.Center;
                                rb.Tag = new AlternativeInfo(StructuralTypes.Wall, paramRows);
                                StackPanel_Alternatives.Children.Add(rb);

                                if (ST_values_with_set_True.Contains(StructuralTypes.Wall))
                                {
                                    rb.IsEnabled = false;
                                }
                            }

                            if (ST_values_present.Contains(StructuralTypes.Floor))
                            {
                                RadioButton rb = new RadioButton();

                                // The same 2015 threshold switches the floor label between
                                // inserting and adding to project types.
                                if (_softwareVersion >= 2015)
                                {
                                    rb.Content = "Insert as floor";
                                }
                                else
                                {
                                    rb.Content = "Add to project floor types";
                                }
                                rb.Margin = new Thickness(10, 0, 10, 0);
                                rb.VerticalAlignment = VerticalAlignment.Center;
                                rb.Tag = new AlternativeInfo(StructuralTypes.Floor, paramRows);
                                StackPanel_Alternatives.Children.Add(rb);

                                if (ST_values_with_set_True.Contains(StructuralTypes.Floor))
                                {
                                    rb.IsEnabled = false;
                                }
                            }

                            if (ST_values_present.Contains(StructuralTypes.Roof))
                            {
                                RadioButton rb = new RadioButton();
                                // The roof label follows the same 2015 threshold as walls and
                                // floors.
                                if (_softwareVersion >= 2015)
                                {
                                    rb.Content = "Insert as roof";
                                }
                                else
                                {
                                    rb.Content = "Add to project roof types";
                                }
                                rb.Margin = new Thickness(10, 0, 10, 0);
                                rb.VerticalAlignment = VerticalAlignment.Center;
                                rb.Tag = new AlternativeInfo(StructuralTypes.Roof, paramRows);
                                StackPanel_Alternatives.Children.Add(rb);
                                if (ST_values_with_set_True.Contains(StructuralTypes.Roof))
                                {
                                    rb.IsEnabled = false;
                                }
                            }

                            // The first radio button added is checked, whether or not it is
                            // enabled, so one choice is always preselected when any exist.
                            foreach (RadioButton rb in StackPanel_Alternatives.Children)
                            {
                                rb.IsChecked = true;
                                break;
                            }
                        }
                    }
                    else if (this.CadSoftware.HasFlag(CADSoftware.AutoCAD) || this.CadSoftware == CADSoftware.AutoCADLessThanV2024 || this.CadSoftware.HasFlag(CADSoftware.BrickCADLessThanV25))
                    {
                        // No name filter is applied here because these CAD rows were already
                        // filtered when cadRows was built.
                        var currentVersionRows = filteredCadRows;
                        if (currentVersionRows.Count > 0)
                        {
                            // Only rows sharing the first sorted row's software version are shown.
                            decimal version = currentVersionRows.First().SoftwareVersion;
                            var currentVersionList = currentVersionRows
                                .Cast<SupplierDataset.AttachmentsRow>()
                                .Where(newestrow => newestrow.SoftwareVersion == version)
                                .ToList();
                            // Null indexes are written as 0 in the rows themselves. The index sort
                            // runs only when at least one row already had an index; otherwise the
                            // version-sorted order is kept.
                            bool indexerror = false;
                            foreach (var row in currentVersionList)
                            {
                                if (row.IsIndexNull())
                                {
                                    row.Index = 0;
                                }
                                else
                                {
                                    indexerror = true;
                                }
                            }
                            if (indexerror) currentVersionList.Sort(new AttachmentRowIndexComparer());
                            foreach (SupplierDataset.AttachmentsRow row in currentVersionList)
                            {
                                string dxftextpos = "";
                                if (!row.IsTextPositionInDXFNull() && row.TextPositionInDXF != "")
                                {
                                    dxftextpos = row.TextPositionInDXF;
                                }
                                // Each row gets its own tile, which carries the item name, the DXF
                                // text and the row's text position, and is wired to
                                // alternativeitem_OnAlternativeClicked.
                                AlternativeItem altItem = new AlternativeItem(sw._supplierdataset, this, sw.SupplierGUID, itemGUID, itemname, !isCategory, textinDXF, dxftextpos);
                                altItem.OnAlternativeClicked += new System.EventHandler(alternativeitem_OnAlternativeClicked);

                                // DMD and 3D rows are handed to DetermineDMDAlternatives, which
                                // receives the panel and the prepared tile. When neither
                                // recomputeDMD nor isInitialShow is set, such rows add nothing to
                                // the panel.
                                if (row.FileTypeGUID == "Filetype_dmd" || row.FileTypeGUID == "Filetype_3D")
                                {
                                    if (recomputeDMD || isInitialShow)
                                    {
                                        DetermineDMDAlternatives(supplierGUID, row, StackPanel_Alternatives, isInitialShow, itemGUID, altItem);
                                    }

                                }
                                else if (row.FileTypeGUID == "Filetype_csharp" || row.FileTypeGUID == "Filetype_vb")
                                {
                                    // C# and VB rows become shape-file tiles labelled DWG. The
                                    // script file's own path is set as the thumbnail source, and
                                    // the tile is added even when no file record matches.
                                    if (!row.IsNameNull())
                                    {
                                        altItem.Text = row.Name;
                                    }
                                    altItem.AlternativeType = AlternativeItem.AlternativeTypes.ShapeFile;

                                    altItem.FileExtension = "DWG";
                                    var attachedCadFiles = sw._supplierdataset.Files
                                        .Cast<SupplierDataset.FilesRow>()
                                        .Where(row2 => row2.GUID == row.FileGUID);
                                    if (attachedCadFiles.Count() > 0)
                                    {
                                        var attachedCadFile = attachedCadFiles.First();
                                        altItem.ThumbnailSourcePath = ElreRia.Helpers.GetFullFilePathOnDisk(sw._supplierdataset, attachedCadFile.GUID);
                                        altItem.CADFileGUID = attachedCadFile.GUID;
                                    }
                                    StackPanel_Alternatives.Children.Add(altItem);
                                }
                                else if (row.FileTypeGUID == "Filetype_dxf")
                                {
                                    // DXF tiles are added only when the file record exists;
                                    // otherwise the user sees an error box and the row is skipped.
                                    altItem.AlternativeType = AlternativeItem.AlternativeTypes.DxfFile;
                                    if (!row.IsNameNull())
                                    {
                                        altItem.Text = row.Name;
                                    }

                                    var attachedCadFiles = sw._supplierdataset.Files
                                                   .Cast<SupplierDataset.FilesRow>()
                                                   .Where(row2 => row2.GUID == row.FileGUID);
                                    if (attachedCadFiles.Count() > 0)
                                    {
                                        var attachedCadFile = attachedCadFiles.First();
                                        altItem.FileExtension = "DWG";
                                        altItem.CADFileGUID = attachedCadFile.GUID;
                                        StackPanel_Alternatives.Children.Add(altItem);
                                    }
                                    else
                                    {
                                        MessageBox.Show("No file associated with the item", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                    }

                                }
                                else
                                {

                                    // The preview image is the file whose GUID equals the row's
                                    // ThumbnailImageFileGUID. With a null GUID no file matches,
                                    // and the tile gets no thumbnail.
                                    var previewImages = sw._supplierdataset.Files
                                                    .Cast<SupplierDataset.FilesRow>()
                                                    .Where(row2 => !row.IsThumbnailImageFileGUIDNull() && row.ThumbnailImageFileGUID == row2.GUID);
                                    if (previewImages.Count() > 0)
                                    {
                                        altItem.ThumbnailSourcePath = ElreRia.Helpers.GetFullFilePathOnDisk(sw._supplierdataset, previewImages.First().GUID);
                                    }
                                    if (!row.IsNameNull())
                                    {
                                        altItem.Text = row.Name;
                                    }

                                    var attachedCadFiles = sw._supplierdataset.Files
                                                    .Cast<SupplierDataset.FilesRow>()
                                                    .Where(row2 => row2.GUID == row.FileGUID);
                                    if (attachedCadFiles.Count() > 0)
                                    {
                                        var attachedCadFile = attachedCadFiles.First();
                                        altItem.CADFileGUID = attachedCadFile.GUID;
                                        // The tile's extension label is the upper-cased file
                                        // extension without its dot, so "Chair.rfa" shows "RFA".
                                        altItem.FileExtension = System.IO.Path.GetExtension(attachedCadFile.Filename).Replace(".", "").ToUpper();
                                        StackPanel_Alternatives.Children.Add(altItem);
                                    }
                                    else
                                    {
                                        MessageBox.Show("No file associated with the item", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                    }
                                }
                            }
                        }
                        // A lone tile is selected automatically. The cast assumes the single child
                        // is an AlternativeItem, which holds for tiles added in this branch and
                        // for whatever DetermineDMDAlternatives puts in the panel.
                        if (StackPanel_Alternatives.Children.Count == 1)
                        {
                            ((AlternativeItem)StackPanel_Alternatives.Children[0]).IsSelected = true;
                        }
                    }

                    // General files are listed for every platform, including Revit. normalRows
                    // being non-empty guarantees that the sorted copy has a first row.
                    if (normalRows.Count > 0)
                    {
                        StackPanel_CommonAlternatives.Children.Clear();
                        SupplierDataset.AttachmentsRow newestNormalRow = filteredNormalRows.First();
                        // As with CAD rows, only rows sharing the first sorted row's software
                        // version are shown, and null indexes are normalized to 0 before the
                        // conditional index sort.
                        decimal version = newestNormalRow.SoftwareVersion;
                        var currentVersionList = filteredNormalRows
                                .Cast<SupplierDataset.AttachmentsRow>()
                                .Where(newestrow => newestrow.SoftwareVersion == version)
                                .ToList();
                        bool indexerror = false;
                        foreach (var row in currentVersionList)
                        {
                            if (row.IsIndexNull())
                            {
                                row.Index = 0;
                            }
                            else
                            {
                                indexerror = true;
                            }
                        }
                        if (indexerror) currentVersionList.Sort(new AttachmentRowIndexComparer());
                        foreach (SupplierDataset.AttachmentsRow row in currentVersionList)
                        {
                            string dxftextpos = "";
                            if (!row.IsTextPositionInDXFNull() && row.TextPositionInDXF != "")
                            {
                                dxftextpos = row.TextPositionInDXF;
                            }
                            AlternativeItem altItem = new AlternativeItem(sw._supplierdataset, this, sw.SupplierGUID, itemGUID, itemname, !isCategory, textinDXF, dxftextpos);
                            // Tiles in this panel use genericalternativeitem_OnAlternativeClicked,
                            // and their tooltip says the file opens in its default program rather
                            // than being inserted.
                            altItem.OnAlternativeClicked += new System.EventHandler(genericalternativeitem_OnAlternativeClicked);

                            altItem.ToolTip = "Open file in default program";
                            if (row.FileTypeGUID == "Filetype_dmd" || row.FileTypeGUID == "Filetype_3D")
                            {
                                if (recomputeDMD || isInitialShow)
                                {
                                    // The extra true argument tells DetermineDMDAlternatives that
                                    // it is filling the common panel; the same initial-show and
                                    // recompute rule applies.
                                    DetermineDMDAlternatives(supplierGUID, row, StackPanel_CommonAlternatives, isInitialShow, itemGUID, altItem, true);
                                }

                            }
                            else if (row.FileTypeGUID == "Filetype_csharp" || row.FileTypeGUID == "Filetype_vb")
                            {
                                if (!row.IsNameNull())
                                {
                                    altItem.Text = row.Name;
                                }
                                altItem.AlternativeType = AlternativeItem.AlternativeTypes.ShapeFile;

                                altItem.FileExtension = "DWG";
                                // Unlike the CAD panel, shape-file tiles here get no thumbnail
                                // path, only the file GUID when a record exists.
                                var attachedCadFiles = sw._supplierdataset.Files
                                    .Cast<SupplierDataset.FilesRow>()
                                    .Where(row2 => row2.GUID == row.FileGUID);
                                if (attachedCadFiles.Count() > 0)
                                {
                                    var attachedCadFile = attachedCadFiles.First();
                                    altItem.CADFileGUID = attachedCadFile.GUID;
                                }
                                StackPanel_CommonAlternatives.Children.Add(altItem);
                            }
                            else if (row.FileTypeGUID == "Filetype_dxf")
                            {
                                altItem.AlternativeType = AlternativeItem.AlternativeTypes.DxfFile;
                                if (!row.IsNameNull())
                                {
                                    altItem.Text = row.Name;
                                }

                                var attachedCadFiles = sw._supplierdataset.Files
                                               .Cast<SupplierDataset.FilesRow>()
                                               .Where(row2 => row2.GUID == row.FileGUID);
                                if (attachedCadFiles.Count() > 0)
                                {
                                    var attachedCadFile = attachedCadFiles.First();
                                    altItem.FileExtension = "DWG";
                                    altItem.CADFileGUID = attachedCadFile.GUID;
                                    StackPanel_CommonAlternatives.Children.Add(altItem);
                                }
                                else
                                {
                                    MessageBox.Show("No file associated with the item", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                }

                            }
                            else
                            {

                                // Thumbnail, name, extension and missing-file handling match the
                                // last CAD branch, but the tile is added to
                                // StackPanel_CommonAlternatives.
                                var previewImages = sw._supplierdataset.Files
                                                .Cast<SupplierDataset.FilesRow>()
                                                .Where(row2 => !row.IsThumbnailImageFileGUIDNull() && row.ThumbnailImageFileGUID == row2.GUID);
                                if (previewImages.Count() > 0)
                                {
                                    altItem.ThumbnailSourcePath = ElreRia.Helpers.GetFullFilePathOnDisk(sw._supplierdataset, previewImages.First().GUID);
                                }
                                if (!row.IsNameNull())
                                {
                                    altItem.Text = row.Name;
                                }

                                var attachedCadFiles = sw._supplierdataset.Files
                                                .Cast<SupplierDataset.FilesRow>()
                                                .Where(row2 => row2.GUID == row.FileGUID);
                                if (attachedCadFiles.Count() > 0)
                                {
                                    var attachedCadFile = attachedCadFiles.First();
                                    altItem.CADFileGUID = attachedCadFile.GUID;
                                    altItem.FileExtension = System.IO.Path.GetExtension(attachedCadFile.Filename).Replace(".", "").ToUpper();
                                    StackPanel_CommonAlternatives.Children.Add(altItem);
                                }
                                else
                                {
                                    MessageBox.Show("No file associated with the item", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
