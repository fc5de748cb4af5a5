/*
 * Builds the ordered list of Alternative entries (action buttons) for one selected item or
 * category of a supplier. CreateAlternatives looks up the supplier window, checks the category's
 * display flags and loads property values and filtered attachments. It then turns each attachment
 * and structural type into an Alternative through createAlternative, which picks an image through
 * getAlternativeImage and filetypeToImage. The list is then changed in order: DMD entries are
 * expanded into one entry per derived file, update mode keeps and labels update actions, and
 * entries unsupported by the current CAD software get a large Index offset. Finally the list is
 * sorted by Index. Window state such as CadSoftware, SoftwareVersion, updateMode,
 * updateAttachmentName, DMDNotInitialized and PlaceholderCanvas steers every stage.
 */
namespace SolriTia.ClientUI {
    using System;
    using ElreRia;
    using ProdLib_Common;
    using System.Windows;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using Microsoft.Win32;
    using System.Linq;
    using static ProdLib_Common.ConstsAndEnums;
    using static ProdLib_Common.CrossSection;
    using Path = System.IO.Path;
    using System.Web.Script.Serialization;
    using static ElreRia.Alternative.AlternativeCategories;
    using static ElreRia.Alternative.AlternativeFunctionalities;
    using static ElreRia.Alternative.AlternativeTypes;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Returns null when no supplier window exists for supplierGUID. Returns an empty list when
        /// a category is found whose DisplaySubItemsAsPage and ShowAttachments are both unset or
        /// false, or when buildUpInPage reports pdfEmbedAsLink. Otherwise returns the sorted
        /// alternatives. recomputeDMD decides whether alternatives derived from DMD files get real
        /// file paths and preview images or only the loading icon.
        /// </summary>
        public List<Alternative> CreateAlternatives(string supplierGUID, string itemOrCatGUID, bool alwaysHideAlternatives, string alternativenamefilter = "", string translation = "", bool isInitialShow = true, bool recomputeDMD = false) {
            SupplierWindow supwnd = GetSupplierWindow(supplierGUID);
            if (supwnd == null) {
                return null;
            }
            List<Alternative> alternatives = new List<Alternative>();
            supwnd.SelectedItemGUID = itemOrCatGUID;

            // If the GUID is not a category of this supplier, it may be an external GUID.
            // MapExternalGuid rewrites mappedGuid by ref when a mapping through the main supplier
            // exists. If no category is found either way, the GUID is treated as an item and the
            // category checks below are skipped.
            var categoryRow = supwnd._supplierdataset.Categories.FindByGUID(itemOrCatGUID);
            if (categoryRow == null) {
                string mappedGuid = itemOrCatGUID;
                // check guid in main supplier
                if (SystemExtension.MapExternalGuid(MainSupplierGUID, supwnd._supplierdataset, ref mappedGuid)) {
                    categoryRow = supwnd._supplierdataset.Categories.FindByGUID(mappedGuid);
            }

            }
            if (categoryRow != null) {
                // Null flags count as false. For example, DisplaySubItemsAsPage null and
                // ShowAttachments false gives an empty list, while ShowAttachments true lets the
                // method go on to build the page.
                if (categoryRow.IsDisplaySubItemsAsPageNull() || !categoryRow.DisplaySubItemsAsPage) {
                    if (categoryRow.IsShowAttachmentsNull() || !categoryRow.ShowAttachments) {
                        return new List<Alternative>();
                    }
                }

                //build up page in specific webview not managed by alternative buttons
                buildUpInPage(supplierGUID, itemOrCatGUID, out bool pdfEmbedAsLink, out bool pdfOpenWithExtReader);
                // When the page shows the PDF as a link, that link acts as the alternative button,
                // so no regular alternatives are produced.
                if (pdfEmbedAsLink) {
                    //opened as alternative button
                    return new List<Alternative>();
                }
            }

            supwnd._propertyValuesWithInfos = Helpers.GetPropertyValuesWithInfo(supwnd._supplierdataset, supwnd._prodlibdataset, itemOrCatGUID, _selectedlocalization, MainSupplierGUID, true);
            var propertyvalues = GetModifiedPropertyValues(supwnd.SelectedItemGUID, supwnd.SupplierGUID);
            var attachments = Helpers.GetAllAttachments(supwnd._supplierdataset, itemOrCatGUID, MainSupplierGUID);
            filterAttachmentsByRules(supwnd, attachments, propertyvalues);
            Helpers.SolveAreaProperties(supwnd._supplierdataset, propertyvalues, attachments, itemOrCatGUID);

            // ADD ATTACHMENTS

            int rvtAttachmentIndex = 0;
            // rvtAttachmentIndex counts only the alternatives actually added. createAlternative
            // uses it for the fallback Index (1000 + count) when an attachment has no Index of its
            // own.
            foreach (SupplierDataset.AttachmentsRow attachmentrow in attachments) {
                if (attachmentrow.IsFileGUIDNull()) {
                    continue;
                }
                
                // Activity is decided once per attachment and shared by every structural-type
                // alternative created from it.
                var alternativeIsActive = IsAlternativeActive(supwnd, attachmentrow, attachments, propertyvalues);
                Alternative.AlternativeTypes altType;
                ConstsAndEnums.StructuralTypes defaultStrType;
                // The FileTypeGUID gives both the alternative type and a default structural type.
                // When the attachment lists no structural types, that default is used, so each
                // attachment with a file yields at least one candidate.
                Alternative.getAlternativeTypesWithFileTypeGUID(attachmentrow.FileTypeGUID, out altType, out defaultStrType);
                var strTypes = ConstsAndEnums.StructuralTypesFromString(attachmentrow.StructuralTypes);
                if (strTypes.Count == 0) {
                    strTypes.Add(defaultStrType);
                }
                foreach(var strType in strTypes) { 
                    // One alternative is made per structural type, so an attachment listing two
                    // types produces two entries with consecutive fallback indices. A null result
                    // (for example, a Revit update that is not enabled) is skipped without
                    // advancing the counter.
                    var alt = createAlternative(supwnd._supplierdataset, propertyvalues, attachmentrow, altType, strType, rvtAttachmentIndex, itemOrCatGUID, supplierGUID, alternativeIsActive);
                    if (alt != null) {
                        alternatives.Add(alt);
                        rvtAttachmentIndex++;
                    }
                }
            }

            // ADD STUB PROPERTIES

            if (CadSoftware == CADSoftware.Stub) {
                var creationSettings = new List<StructuralTypes>();
                if (propertyvalues.ContainsKey("IsStructuralFloorObject")) {
                    creationSettings.Add(StructuralTypes.Floor);
                }
                if (propertyvalues.ContainsKey("IsStructuralRoofObject")) {
                    creationSettings.Add(StructuralTypes.Roof);
                }
                if (propertyvalues.ContainsKey("IsStructuralWallObject")) {
                    creationSettings.Add(StructuralTypes.Wall);
                }
                foreach(var strType in creationSettings) {
                    var existingSetting = alternatives.Find(x => x.AlternativeType == Alternative.AlternativeTypes.StructuralProperties
                    && x.StructuralType == strType);
                    if (existingSetting == null) {
                        // Passing a null attachment row selects the branch in createAlternative
                        // that builds a RevitSwitch entry with Insert functionality and an "Insert
                        // as ..." text.
                        var alt = createAlternative(supwnd._supplierdataset, propertyvalues, null, Alternative.AlternativeTypes.StructuralProperties,
                            strType, rvtAttachmentIndex, itemOrCatGUID, supplierGUID, true);
                        if (alt != null) {
                            alternatives.Add(alt);
                            rvtAttachmentIndex++;
                        }
                    }
                }
            }

            //POPULATE "Filtered" DMD ATTACHMENTS

            if (alternatives.Any(x => x.Filetype == "dmd")) {
                List<Alternative> newalternatives = new List<Alternative>();
                foreach (var a in alternatives) {
                    if (a.Filetype == "dmd") {
                        // Until DMD support is initialized, each DMD entry becomes a single
                        // loading placeholder. It keeps the DMD entry's Index, ItemGUID and
                        // functionality, so it sorts and behaves in its place.
                        if (DMDNotInitialized) {
                            // Add placeholder for Loading gif
                            var loadingalternative = new Alternative();
                            loadingalternative.Text = "Loading...";
                            loadingalternative.ImagePath = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "webUI\\resources\\icons\\solritia_loadingicon_transparent.gif");
                            loadingalternative.Filetype = "";
                            loadingalternative.AlternativeType = Alternative.AlternativeTypes.Unknown;
                            loadingalternative.AlternativeFunctionality = a.AlternativeFunctionality;
                            loadingalternative.AttachmentGUID = "";
                            loadingalternative.FilePath = "";
                            loadingalternative.ItemGUID = a.ItemGUID;
                            loadingalternative.Index = a.Index;
                            newalternatives.Add(loadingalternative);
                        }
                        else {
                            // GET FILES FROM COMPUTED FILE PATHS
                            var dxfFilePaths = FreeCADHelper.getDxfFilePaths(a.FilePath);
                            var exportFilePaths = FreeCADHelper.getExportFilePaths(a.FilePath);
                            foreach (var dxfpath in dxfFilePaths.Concat(exportFilePaths).ToList()) {
                                    var alt = new Alternative();
                                    var filenamewithoutextension = Path.GetFileNameWithoutExtension(dxfpath);
                                    // The label is the second underscore-separated part of the
                                    // file name, upper-cased. For example, "part_front_v2" gives
                                    // "FRONT", and a name without an underscore such as "plain" is
                                    // used as is.
                                    string[] splitted = filenamewithoutextension.Split( new char[] { '_' } );
                                    if (splitted.Length > 1) {
                                        alt.Text = splitted[1].ToUpperInvariant();
                                    }
                                    else {
                                        alt.Text = filenamewithoutextension;
                                    }
                                    // The extension without its dot (".dxf" gives "dxf") sets
                                    // Filetype, and "Filetype_dxf" then sets the alternative and
                                    // structural type.
                                    alt.Filetype = System.IO.Path.GetExtension(dxfpath).Replace(".","");
                                    getAlternativeTypesWithFileTypeGUID("Filetype_" + alt.Filetype, alt);
                                    alt.setAlternativeFunctionality(CadSoftware, SoftwareVersion);
                                    // Only when recomputing are real previews and file paths set.
                                    // Without recomputing, the entry shows the loading icon and
                                    // has an empty FilePath.
                                    if (recomputeDMD) {
                                        if (alt.AlternativeType == Alternative.AlternativeTypes.Curves2D) {
                                            // The thumbnail is a sibling file with "_THUMBNAIL"
                                            // added to its name. For example, "C:\d\part_top.dxf"
                                            // gives "C:\d\part_top_THUMBNAIL.dxf", which is
                                            // converted to a new uniquely named PNG in the temp
                                            // folder.
                                            string thumbnail = Path.GetDirectoryName(dxfpath) + "\\" + Path.GetFileNameWithoutExtension(dxfpath) + "_THUMBNAIL" + Path.GetExtension(dxfpath);
                                            string tmpimagepath = Helpers.GetSolriTiaTempFolder() + "\\" + Helpers.CreateGUID() + ".png";
                                            var success = dxfToPng(thumbnail, tmpimagepath);
                                            // If the conversion fails, the generic file.png from
                                            // the assembly folder is shown instead.
                                            alt.ImagePath = success ? tmpimagepath : FileHelpers.PathCombine(AssemblyDirectory, "resources\\file.png");
                                        }
                                        else {
                                            alt.ImagePath = filetypeToImage(alt.Filetype);
                                        }
                                    }
                                    else {
                                        alt.ImagePath = FileHelpers.PathCombine(Helpers.GetPublicSolritiaDataFolderPath(), "webUI\\resources\\icons\\solritia_loadingicon_transparent.gif");

                                    }
                                    alt.AttachmentGUID = "";
                                    alt.FilePath = recomputeDMD ? dxfpath : "";
                                    alt.ItemGUID = a.ItemGUID;
                                    // Every file derived from one DMD entry takes its Index, so
                                    // they sort together at the DMD's position.
                                    alt.Index = a.Index;
                                    // DXF text and its position are passed on only to Curves2D
                                    // entries. Other types get an empty text and the position
                                    // "0;0".
                                    alt.TextInDXF = alt.AlternativeType == Alternative.AlternativeTypes.Curves2D ? a.TextInDXF : "";
                                    alt.TextPositionInDXF = alt.AlternativeType == Alternative.AlternativeTypes.Curves2D ? a.TextPositionInDXF : "0;0";
                                    alt.SupplierGUID = supplierGUID;
                                    alt.setAlternativeCategory();
                                    newalternatives.Add(alt);
                            }
                        }
                    }
                    else {
                        newalternatives.Add(a);
                    }
                }
                alternatives = newalternatives;
            }

            // FILTER BY UPDATE MODE
            if (updateMode) {
                bool hasconfiguratorupdate = false;
                bool hasupdatealtenrative = false;
                var newalternatives = new List<Alternative>();
                foreach (var a in alternatives) {
                    if (a.AlternativeFunctionality == Alternative.AlternativeFunctionalities.Insert) {
                        if (!string.IsNullOrEmpty(updateAttachmentName)) {
                            if (a.Text == updateAttachmentName) {
                                a.FunctionalityText = "Update";
                                newalternatives.Add(a);
                                hasupdatealtenrative = true;
                            }
                        }
                        else {
                            //update configurator
                            if (a.AlternativeType == Alternative.AlternativeTypes.Windows_Exe && !a.Text.ToLower().Contains("legend")) {
                                if (hasconfiguratorupdate) {
                                    continue;
                                }
                                if (!Helpers.IsRevitUpdateEnabledForItem(supwnd._supplierdataset, supplierGUID, itemOrCatGUID)) {
                                    continue;
                                }
                                a.FunctionalityText = "Update"; 
                                hasconfiguratorupdate = true;
                                hasupdatealtenrative = true;
                            }
                            newalternatives.Add(a);
                        }
                    }
                    else {
                        newalternatives.Add(a);
                    }
                }
                // If nothing got an "Update" label, it is first applied to matching Windows_Exe
                // Insert entries in the filtered list. Failing that, it is applied to every Insert
                // entry of the unfiltered list. Both lists hold the same Alternative instances, so
                // that label shows up on any of them that were kept.
                if (!hasupdatealtenrative) {
                    foreach (var a in newalternatives) {
                        if (a.AlternativeFunctionality == Alternative.AlternativeFunctionalities.Insert && a.AlternativeType == Alternative.AlternativeTypes.Windows_Exe && !a.Text.ToLower().Contains("legend")) {
                            a.FunctionalityText = "Update";
                            hasupdatealtenrative = true;
                        }
                    }
                    if (!hasupdatealtenrative) {
                        foreach (var a in alternatives) {
                            if (a.AlternativeFunctionality == Alternative.AlternativeFunctionalities.Insert) {
                                a.FunctionalityText = "Update";
                                hasupdatealtenrative = true;
                            }
                        }
                    }
                }
                alternatives = newalternatives;
            }

            // For these CAD targets, an unsupported entry gets 100000 added to its Index so it
            // sorts after all supported ones. For example, an attachment Index of 5 gives 10005,
            // or 110005 when unsupported.
            if (CadSoftware == CADSoftware.Stub || CadSoftware == CADSoftware.Revit || CadSoftware == CADSoftware.Microstation || CadSoftware == CADSoftware.Archicad) {
                alternatives.ForEach(a => {
                    if (!a.IsAlternativeSupportedBy(CadSoftware, SoftwareVersion)) {
                        a.Index = a.Index + 100000;
                    }
                });
            }

            // SORT ALTERNATIVES

            alternatives.Sort((a, b) => a.Index.CompareTo(b.Index));

            return alternatives;
        }

        /// <summary>
        /// Writes both outputs of the static lookup into the given alternative, so the type and
        /// structural type always change together.
        /// </summary>
        private void getAlternativeTypesWithFileTypeGUID(string fileTypeGUID, Alternative alternative) {
            Alternative.AlternativeTypes altType;
            ConstsAndEnums.StructuralTypes defaultStrType;
            Alternative.getAlternativeTypesWithFileTypeGUID(fileTypeGUID, out altType, out defaultStrType);
            alternative.AlternativeType = altType;
            alternative.StructuralType = defaultStrType;
        }

        /// <summary>
        /// Returns false when the attachment has no file type. Otherwise it returns true as soon as
        /// any listed structural type, or the default one when none are listed, is supported by the
        /// CAD software and version.
        /// </summary>
        private bool IsAlternativeSupportedBy(SupplierDataset.AttachmentsRow att, CADSoftware cadSoftware, decimal cadSoftwareVersion = 0) {
            if (att.IsFileTypeGUIDNull()) { return false; }
            Alternative.AlternativeTypes typ;
            ConstsAndEnums.StructuralTypes str;
            Alternative.getAlternativeTypesWithFileTypeGUID(att.FileTypeGUID, out typ, out str);
            var strTypes = ConstsAndEnums.StructuralTypesFromString(att.StructuralTypes);
            if (strTypes.Count == 0) {
                strTypes.Add(str);
            }
            foreach (var strType in strTypes) {
                if (Alternative.IsAlternativeSupportedBy(typ, strType, cadSoftware, cadSoftwareVersion)) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The alternative must be supported by the CAD software, and its functionality must be
        /// Insert or WindowsAppExe.
        /// </summary>
        private bool IsAlternativeSupportedForInsertion(Alternative alt, CADSoftware cadSoftware, decimal cadSoftwareVersion = 0) {
            return alt.IsAlternativeSupportedBy(cadSoftware, cadSoftwareVersion) && ((alt.AlternativeFunctionality == Alternative.AlternativeFunctionalities.Insert) ||
                (alt.AlternativeFunctionality == Alternative.AlternativeFunctionalities.WindowsAppExe));
        }
        
        /// <summary>
        /// Combined CAD flags add up their file types. The extra Revit family and schedule types
        /// are added only when cadSoftware is exactly Revit. For example, Autocad|Revit gives the
        /// five AutoCAD types plus only "Filetype_rfa".
        /// </summary>
        private List<string> getCADFileTypeGUIDs_(CADSoftware cadSoftware) {
            var ret = new List<string>();

            if (cadSoftware.HasFlag(CADSoftware.Autocad)) {
            ret.Add("Filetype_dwg");
            ret.Add("Filetype_csharp");
            ret.Add("Filetype_vb");
            ret.Add("Filetype_dxf");
            ret.Add("Filetype_dmd");
        }
            if (cadSoftware.HasFlag(CADSoftware.Revit)) {
            ret.Add("Filetype_rfa");
                if (cadSoftware == CADSoftware.Revit) {
                ret.Add("Filetype_revittxt");
                ret.Add("Filetype_revitpset");
                ret.Add("Filetype_revititemdll");
                ret.Add("Filetype_rfabeam");
                ret.Add("Filetype_rfacurtainpanel");
                ret.Add("Filetype_rfacurtainmullion");
                ret.Add("Filetype_rfacolumn");
                ret.Add("Filetype_rfabrace");
                ret.Add("Filetype_rvtschedule");
                }
        }
            if (cadSoftware.HasFlag(CADSoftware.Sketchup)) {
            ret.Add("Filetype_skp");
        }
            if (cadSoftware.HasFlag(CADSoftware.Microstation)) {
                ret.Add("Filetype_bcaditemdll");
        }
            if (cadSoftware.HasFlag(CADSoftware.Tekla)) {
                ret.Add("Filetype_teklaitemuel");
                ret.Add("Filetype_teklatsepinstaller");
    }


            return ret;
}

        private Alternative createAlternative(SupplierDataset supplierDataset, Dictionary<string, PropertyValueInfo> propertyvalues, SupplierDataset.AttachmentsRow attachmentsrow, Alternative.AlternativeTypes alternativetype, ConstsAndEnums.StructuralTypes structuralType, int index, string itemOrCatGUID, string supplierGUID, bool isActive) {
            Alternative alt = new Alternative();
            alt.ItemGUID = itemOrCatGUID;
            alt.SupplierGUID = supplierGUID;
            alt.IsActive = isActive;
            alt.AlternativeCategory = Alternative.AlternativeCategories.Attachment;

            //To add Revit
            if (attachmentsrow == null) {
                alt.AlternativeType = alternativetype;
                alt.AlternativeFunctionality = Alternative.AlternativeFunctionalities.Insert;
                alt.Index = index;
                alt.StructuralType = structuralType;
                alt.Text = getLocalizedText("Revit file");
                alt.Filetype = "";
                alt.AlternativeCategory = Alternative.AlternativeCategories.RevitSwitch;
            }
            else { //Standard branch
                // A missing software version is stored as -1.
                alt.SoftwareVersion = attachmentsrow.IsSoftwareVersionNull() ? -1 : (int)attachmentsrow.SoftwareVersion;
                // A null Name is written back to the dataset row as "". Text is set only for a
                // non-empty name, so a nameless attachment keeps the default Text.
                if (attachmentsrow.IsNameNull()) { attachmentsrow.Name = ""; }
                if ((!attachmentsrow.IsNameNull()) && (attachmentsrow.Name != "")) {
                    alt.Text = getLocalizedText(attachmentsrow.Name);
                }
                alt.FilePath = Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID);
                alt.AlternativeType = alternativetype;
                alt.StructuralType = structuralType;
                alt.AttachmentGUID = attachmentsrow.GUID;
                alt.setAlternativeFileTypeAndCategory(attachmentsrow.AttachmentTypeGUID);
                alt.setAlternativeFunctionality(CadSoftware, SoftwareVersion);
                // Attachments without an Index get 1000 plus the running count, and indexed ones
                // get 10000 plus their Index. For example, count 3 gives 1003 and row Index 7
                // gives 10007, so unindexed attachments sort first while the count stays below
                // 9000.
                if (attachmentsrow.IsIndexNull()) {
                    alt.Index = 1000 + index;
                }
                else {
                    alt.Index = 10000 + attachmentsrow.Index;
                }
                // TEXT IN DXF
                var item = supplierDataset.Items.FindByGUID(attachmentsrow.ParentGUID);
                var cat = (item == null) ? supplierDataset.Categories.FindByGUID(attachmentsrow.ParentGUID) : null;
                var textindxf = "";
                if (item != null) {
                    textindxf = item.IsTextInDXFNull() ? null : item.TextInDXF;
                }
                else {
                    textindxf = cat.IsTextInDXFNull() ? null : cat.TextInDXF;
                }
                if (textindxf != null && textindxf != "") {
                    // Each "<%Name%>" placeholder is replaced by that property's localized final
                    // value. For example, "W=<%Width%>" with Width "120" becomes "W=120". An empty
                    // or null template leaves TextInDXF and TextPositionInDXF unset.
                    foreach (var pv in propertyvalues.Values) {
                        textindxf = textindxf.Replace("<%" + pv.PropertyName + "%>", getLocalizedText(pv.FinalValue));
                    }
                    alt.TextInDXF = textindxf;
                    alt.TextPositionInDXF = (!attachmentsrow.IsTextPositionInDXFNull() && attachmentsrow.TextPositionInDXF != "") ? attachmentsrow.TextPositionInDXF : "0;0";
                }

                if (!attachmentsrow.IsFunctionalityTextNull() && attachmentsrow.FunctionalityText!="") {
                    alt.FunctionalityText = attachmentsrow.FunctionalityText;
                }
                // In update mode, a Revit attachment is shown as "Update" only when updating is
                // enabled for the item. Otherwise null is returned, and the caller skips it.
                if (updateMode && alt.AlternativeType == Alternative.AlternativeTypes.Revit) {
                    if (Helpers.IsRevitUpdateEnabledForItem(supplierDataset, supplierGUID, itemOrCatGUID)) {
                        alt.FunctionalityText = "Update";
                    }
                    else {
                        return null;
                    }
                }
                if (!attachmentsrow.IsFunctionalityImageGUIDNull() && attachmentsrow.FunctionalityImageGUID!="" && attachmentsrow.FunctionalityImageGUID!="<none>") {
                    alt.FunctionalityImagePath = Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FunctionalityImageGUID);
                }
            }

            // The && binds first, so the condition is (FunctionalityText starts with "insert",
            // case-insensitively) or (no attachment row). Structural types outside these six cases
            // keep their current Text.
            if ((!string.IsNullOrEmpty(alt.FunctionalityText)) && alt.FunctionalityText.ToLower().StartsWith("insert") || attachmentsrow == null) {
                switch(alt.StructuralType) {
                    case StructuralTypes.Wall:
                        alt.Text = getLocalizedText("Insert as wall"); break;
                    case StructuralTypes.Floor:
                        alt.Text = getLocalizedText("Insert as floor"); break;
                    case StructuralTypes.Ceiling:
                        alt.Text = getLocalizedText("Insert as ceiling"); break;
                    case StructuralTypes.Roof:
                        alt.Text = getLocalizedText("Insert as roof"); break;
                    case StructuralTypes.Beam:
                        alt.Text = getLocalizedText("Insert as beam"); break;
                    case StructuralTypes.Column:
                        alt.Text = getLocalizedText("Insert as column"); break;

                }
            }

            // The image is chosen last because it depends on AlternativeType, StructuralType and
            // SupplierGUID, which are set above.
            alt.ImagePath = getAlternativeImage(supplierDataset, attachmentsrow, alt);
            return alt;
        }

    

        /// <summary>
        /// Checks run in this order. A thumbnail GUID other than "" or "none" wins. Revit and
        /// StructuralProperties types use icons by structural type, and a missing row uses the
        /// generic icon. C# and VB attachments are rendered from their drawing primitives, and DXF
        /// files are converted to PNG. Revit or Microstation file types use CAD icons, and any
        /// other file gets an icon chosen from its file extension.
        /// </summary>
        private string getAlternativeImage(SupplierDataset supplierDataset, SupplierDataset.AttachmentsRow attachmentsrow, Alternative alternative) {
            if ((attachmentsrow != null) && !attachmentsrow.IsThumbnailImageFileGUIDNull() &&
                (attachmentsrow.ThumbnailImageFileGUID != "") && (attachmentsrow.ThumbnailImageFileGUID!="none")) {
                return Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.ThumbnailImageFileGUID);
            }
            switch (alternative.AlternativeType) {
                case Alternative.AlternativeTypes.Revit:
                case Alternative.AlternativeTypes.RevitExe:
                    return getIcon(new List<string> { alternative.StructuralType.ToString().ToLowerInvariant() }, "revit", "generic");
                case Alternative.AlternativeTypes.StructuralProperties:
                    return getIcon(new List<string> { alternative.StructuralType.ToString().ToLowerInvariant() }, "structural_properties", "generic");
                default:
                    if (attachmentsrow == null) { return getIcon(null, "generic"); }
                    if ((attachmentsrow.FileTypeGUID == "Filetype_csharp") || (attachmentsrow.FileTypeGUID == "Filetype_vb")) {
                        CrossSection cs = new CrossSection();
                        Dictionary<string, object> AllInputs = new Dictionary<string, object>();
                        // Script inputs are the parent's modified property values that have a name
                        // and a non-null value. Dictionary.Add throws if two values share a
                        // PropertyName.
                        foreach (var pv in GetModifiedPropertyValues(attachmentsrow.ParentGUID, alternative.SupplierGUID).Values) {
                            if (pv.PropertyName != "" && pv.FinalValue != null) {
                                AllInputs.Add(pv.PropertyName, pv.FinalValue);
                            }
                        }
                        // The inputs are gathered first, but an attachment without a file still
                        // yields an empty image path.
                        if (attachmentsrow.IsFileGUIDNull()) {
                            return "";
                        }
                        var filepath = Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID);
                        FileInfo fi = new FileInfo(filepath);
                        var nameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filepath);
                        DirectoryInfo di = fi.Directory;
                        // Signing is decided from the first supplier row's GUID. The
                        // null-conditional operators pass null when the dataset or row is missing.
                        var needsToBeSigned = Helpers.SupplierRequiresSigning(supplierDataset?.Supplier.FirstOrDefault()?.GUID);
                        // We ignore the defaultVisibility settings of the drawingprimitive on purpose, in this case the user is not interested to see whether the rule of the defaultVisibility is fulfilled
                        List<Shape2D> allshapes = null;
                        List<DrawingPrimitiveBase> alldrawingprimitives = null;
                        var predefinedPropertiesSerialized = "";
                        // The shapes are read with the given inputs. A non-empty error is only
                        // written to the console, and rendering continues with whatever was
                        // returned; only a null primitive list gives "".
                        var error = ProdLib_Common.CrossSection.ReadShapesAndDrawingPrimitives(nameWithoutExtension, di.FullName, AllInputs, false, true, null, needsToBeSigned, out allshapes, out alldrawingprimitives, out predefinedPropertiesSerialized);
                        if (error != "") {
                            Console.WriteLine(error);
                        }
                        cs.Shapes = allshapes;
                        if (alldrawingprimitives == null) { return ""; }
                        var pdo = new DrawingObjectDictionary();
                        foreach (var dp in alldrawingprimitives) {
                            pdo.Add(dp);
                        }

                        // The PNG path is the temp folder plus the attachment GUID, with no
                        // extension, so rendering the same attachment again overwrites the earlier
                        // image.
                        string pngfilepath = Helpers.GetSolriTiaTempFolder() + @"\" + attachmentsrow.GUID;

                        // The shared PlaceholderCanvas is set up, zoomed to its contents and
                        // drawn. AllowUIToUpdate runs before the snapshot at scale 1.0, and the
                        // objects are cleared afterwards whether or not the snapshot succeeds.
                        PlaceholderCanvas.MouseActionsEnabled = false;
                        PlaceholderCanvas.DisplayLineTypes = false;
                        PlaceholderCanvas.Objects = pdo;
                        PlaceholderCanvas.RefreshItems();
                        PlaceholderCanvas.ZoomExtents();
                        PlaceholderCanvas.DrawGraphics();
                        AllowUIToUpdate();
                        var success = SnapShotPNG(PlaceholderCanvas, new Uri(pngfilepath), 1.0);
                        PlaceholderCanvas.Objects.Clear();
                        if (success) {
                            return pngfilepath;
                        }
                        else {
                            return "";
                        }
                    }
                    else if (attachmentsrow.FileTypeGUID == "Filetype_dxf") {
                        // Uses the same temp path scheme as the script preview. A failed
                        // conversion falls back to the generic file.png.
                        string pngfilepath = Helpers.GetSolriTiaTempFolder() + @"\" + attachmentsrow.GUID;
                        var sucess = dxfToPng(Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID), pngfilepath);
                        if (sucess) {
                            return pngfilepath;
                        }
                        else {
                            return FileHelpers.PathCombine(AssemblyDirectory, "resources\\file.png");
                        }
                    }
                    else {
                        if (!attachmentsrow.IsFileTypeGUIDNull()) {
                            // For these Revit and Microstation file types, the icon family is
                            // "revit" when AlternativeType is Revit or RevitExe and "microstation"
                            // otherwise. For example, "Filetype_bcaditemdll" with a non-Revit type
                            // gets the microstation icon for its structural type.
                            if ((attachmentsrow.FileTypeGUID == "Filetype_rfa") || (attachmentsrow.FileTypeGUID == "Filetype_rvt") || (attachmentsrow.FileTypeGUID == "Filetype_revittxt")
                                 || (attachmentsrow.FileTypeGUID == "Filetype_revitpset") || (attachmentsrow.FileTypeGUID == "Filetype_revititemdll") || (attachmentsrow.FileTypeGUID == "Filetype_bcaditemdll")) {
                                var typ = alternative.AlternativeType.ToString().ToLowerInvariant();
                                var type = typ == "revit" || typ == "revitexe" ? "revit" : "microstation";
                                return getIcon(new List<string> { alternative.StructuralType.ToString().ToLowerInvariant() }, type, "generic");
                            }
                        }
                        var filepath = Helpers.GetFullFilePathOnDisk(supplierDataset, attachmentsrow.FileGUID);
                        var extension = System.IO.Path.GetExtension(filepath);
                        return filetypeToImage(extension);
                    }
            }
        }

        /// <summary>
        /// Matches exact lower-case extension strings. "dwg" and "dxf" share one icon, and "ifc",
        /// "rfa" and "rvt" share another. Anything else, including upper-case input such as "PDF",
        /// gets icon_file.png.
        /// </summary>
        private string filetypeToImage(string filetype) {
            string iconfolder = Helpers.GetPublicSolritiaDataFolderPath() + "\\webUI\\resources\\icons";
            switch (filetype) {
                case "pdf":
                    return FileHelpers.PathCombine(iconfolder, "icon_pdf.png");
                case "ifc":
                    return FileHelpers.PathCombine(iconfolder, "icon_revit.png");
                case "obj":
                    return FileHelpers.PathCombine(iconfolder, "icon_3d.png");
                case "iges":
                    return FileHelpers.PathCombine(iconfolder, "icon_3d.png");
                case "dwg":
                    return FileHelpers.PathCombine(iconfolder, "icon_autocad.png");
                case "dxf":
                    return FileHelpers.PathCombine(iconfolder, "icon_autocad.png");
                case "rfa":
                    return FileHelpers.PathCombine(iconfolder, "icon_revit.png");
                case "rvt":
                    return FileHelpers.PathCombine(iconfolder, "icon_revit.png");
                case "html":
                    return FileHelpers.PathCombine(iconfolder, "icon_html.png");
                default:
                    return FileHelpers.PathCombine(iconfolder, "icon_file.png");
            }
        }
    }
}
