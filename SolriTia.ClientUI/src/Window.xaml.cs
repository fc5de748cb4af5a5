using CefSharp;
using log4net;
using SolriTia.CADTools;
using ProdLib.PDFTools;
using ElreRia;
using ProdLib_Common;
using DaldeVo;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.Collections.Concurrent;
using SolriTia.UserManager;
using System.Windows.Controls.Primitives;
using SolriTia.Logger;
using ProdLib.TemplateEngine;
using System.Runtime.InteropServices;
using Point = System.Windows.Point;
using ColorConverter = System.Windows.Media.ColorConverter;
using System.Security;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static string writePdfFile(string itemGuid, Dictionary<string, PropertyValueInfo> propvalues, string pdffileguid, SupplierDataset supplierdataset)
        {
            // Properties with an empty name or a null value are skipped. A duplicate name would
            // make Add throw.
            Dictionary<string, object> _parametersOfTemplate = new Dictionary<string, object>();

            foreach (PropertyValueInfo pvi in propvalues.Values)
            {
                if (pvi.PropertyName != "" && pvi.FinalValue != null)
                {
                    _parametersOfTemplate.Add(pvi.PropertyName, pvi.FinalValue);
                }
            }
            string _fullPathFile = "";
            // The argument may already be a path on disk. Otherwise it is treated as a file GUID
            // and resolved inside the supplier's data.
            if (File.Exists(pdffileguid))
            {
                _fullPathFile = pdffileguid;
            }
            else
                _fullPathFile = Helpers.GetFullFilePathOnDisk(supplierdataset, pdffileguid);

            FileInfo _templateFile = new FileInfo(_fullPathFile);
            string _normalTemplatePath = Path.GetFileNameWithoutExtension(_fullPathFile);
            DirectoryInfo _templateDirectory = _templateFile.Directory;
            bool _requiresSigningForOutput = Helpers.SupplierRequiresSigning(supplierdataset?.Supplier.FirstOrDefault()?.GUID);
            CrossSection.Output _firstOutputWritten;
            string _message = CrossSection.ReadShapesAndDrawingPrimitives(_normalTemplatePath, _templateDirectory.FullName, _parametersOfTemplate, false, false, "Filetype_pdf", getLocalizedTranslations(), _requiresSigningForOutput, out _firstOutputWritten);
            if (_message != "")
                MessageBox.Show(_message);
            HashSet<string> _fileNamesOfAttachmentsLowercase = Helpers.GetAllFileNamesOfAttachmentsLowercase(supplierdataset, itemGuid);
            // The output name comes from the first rendered cross-section and is placed in the
            // temp folder. The suffix helper is given the item's attachment file names, in lower
            // case, for its check.
            string _templateName = FileHelpers.AddSuffixIfCanNotWrite(FileHelpers.UnescapePath(FileHelpers.PathCombine(
                        Helpers.GetSolriTiaTempFolder(),
                        _firstOutputWritten._crosssectioname + ".pdf")), _fileNamesOfAttachmentsLowercase);

            // Any stale output must be removed first. If the delete fails, the locking processes
            // are listed for the user and an empty string is returned instead of a path.
            try
            {
                if (File.Exists(_templateName))
                    File.Delete(_templateName);
            }
            catch
            {
                List<Process> _processes = FileUtil.WhoIsLocking(_templateName);
                string _processesString = "";
                foreach (Process proc in _processes)
                {
                    _processesString += proc.MainModule.FileName + ", ";
                }
                // Removes the trailing ", " added after the last process name.
                if (_processesString.Length > 0)
                    _processesString = _processesString.Substring(0, _processesString.Length - 2);
                MessageBox.Show("The file " + _templateName + " is locked by another process: " + _processesString, "File Access Denied", MessageBoxButton.OK, MessageBoxImage.Hand);

                return "";
            }
            PDFSharpHelpers.ExportPDFFile(_templateName, _firstOutputWritten._templatePath, _firstOutputWritten._drawingprimitives);
            return _templateName;
        }
        /// <summary>
        /// The dropdown check runs first. The first list value whose label, the text before '|',
        /// equals the dropdown value decides the answer on its own, and the file-name regex is not
        /// tried. If no value matches, the file name is tested against the alternative's name
        /// filter.
        /// </summary>
        bool DoesFilenamePatternMatch(string supplierGUID, SupplierDataset.AttachmentsRow row, string alternativenamefilter, bool isCheckboxFiltered, string valueListGUID, string filteringdropdownvalue)
        {
            SupplierWindow _supplierwnd = GetSupplierWindow(supplierGUID);
            if (_supplierwnd == null) return false;
            if (isCheckboxFiltered && row.IsConnectToValuesNull() == false && row.ConnectToValues != "")
            {
                foreach (SupplierDataset.ValueListValuesRow vlvr in _supplierwnd._supplierdataset.ValueListValues.Cast<SupplierDataset.ValueListValuesRow>().Where(vlvr => vlvr.ValueListGUID == valueListGUID).ToArray())
                {
                    if (vlvr.IsValueNull() == false)
                    {
                        if (filteringdropdownvalue == vlvr.Value.Split('|').First())
                        {
                            string vlvrGUID = vlvr.GUID;
                            // This is a substring test on the stored connection text, not a lookup
                            // in a parsed list.
                            if (row.ConnectToValues.Contains(vlvrGUID))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            if(row.IsFileGUIDNull() == false)
            {
                SupplierDataset.FilesRow _filesrow = _supplierwnd._supplierdataset.Files.FindByGUID(row.FileGUID);
                if (_filesrow != null)
                {
                    if (new System.Text.RegularExpressions.Regex(alternativenamefilter, RegexOptions.IgnoreCase).IsMatch(_filesrow.Filename))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private string getFileNameWithoutVersionTagOrNetCoreSuffix(string filename)
        {
            // Only the last underscore is looked at. The tail before the first dot is removed when
            // it is exactly four digits, "netcore" or "net10". For example, "Plugin_2023.dll"
            // becomes "Plugin.dll" and "Plugin_netcore.dll" becomes "Plugin.dll". "Plugin_v2.dll"
            // and names with no underscore are returned unchanged.
            int _posOfPenultimateUnderscore = filename.LastIndexOf('_');
            if (_posOfPenultimateUnderscore > -1)
            {
                string _nameWithoutLast = filename.Substring(0, _posOfPenultimateUnderscore);
                string _nameLast = filename.Substring(_posOfPenultimateUnderscore + 1);
                string _nameLastWithoutExtension = _nameLast.Split('.').First();
                // Split('.').Last() keeps only the last extension segment, so "a_2023.tar.gz"
                // becomes "a.gz".
                string _extension = _nameLast.Split('.').Last();

                if (_nameLastWithoutExtension.Length == 4 && _nameLastWithoutExtension.All(c => Char.IsNumber(c))
                    || _nameLastWithoutExtension.ToLower() == "netcore" || _nameLastWithoutExtension.ToLower() == "net10")
                    return _nameWithoutLast + "." + _extension;
            }
            return filename;
        }
        /// <summary>
        /// Returns false as soon as any rule excludes the attachment. Only attachments that pass
        /// every rule are active.
        /// </summary>
        bool IsAlternativeActive(SupplierWindow supplierWnd, SupplierDataset.AttachmentsRow att, List<SupplierDataset.AttachmentsRow> allattachments, Dictionary<string, PropertyValueInfo> propertyvalues)
        {
            //rule: orbix elements are only allowed in two ways: as ml+oxml and sketchup plugin 
            //Glass component is exception, as it needs to be added as sat-file even it is for archicad or revit,
            // but item component case makes this boolean value FALSE, so it will return true always.
            if (!RelatedCadSoftware.HasFlag(ProdLib_Common.ConstsAndEnums.CADSoftware.Orbix)
                && supplierWnd._supplierdataset.OpenAttachmentBlacklist.FindByExtension(att.FileTypeGUID.Split('_').Last()) != null)
            {
                return false;
            }

            ElreRia.Alternative.AlternativeTypes _itemAlternativeType = default(ElreRia.Alternative.AlternativeTypes);
            ProdLib_Common.ConstsAndEnums.StructuralTypes _structuralType = default(ProdLib_Common.ConstsAndEnums.StructuralTypes);
            // Both values are filled by reference. They stay at their enum defaults if the
            // file-type GUID is not recognised.
            Alternative.getAlternativeTypesWithFileTypeGUID(att.FileTypeGUID, out _itemAlternativeType, out _structuralType);

            //rule: 'dwg/dxf element and no plugin' or 'dwg instance and automatic orbix file creation': 
            //MXP file has to be omitted, because it will be exported.
            if (this.CadSoftware != ProdLib_Common.ConstsAndEnums.CADSoftware.Orbix
                && IsAlternativeSupportedBy(att, ProdLib_Common.ConstsAndEnums.CADSoftware.Orbix, 0.0M)
                && !supplierWnd._isCustomLibrary)
            {
                return false;
            }

            //check if CAD Engine of the current Software that it is running has attachment filter for alternative
            if (CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.Rhino)
            {
                if (!IsAlternativeSupportedBy(att, this.CadSoftware, this.SoftwareVersion))
                {
                    return false;
                }
            }
            else if (_itemAlternativeType == ElreRia.Alternative.AlternativeTypes.Rhino)
            {
                return false;
            }

            // Currently Orbix, Sketchup, Tekla Structures and ArchiCAD plugins allow to open only one file with element data.
            // When there are more than one alternatives that open element data then it is because alternatives are determined by 
            // other factors like language, software versions, cross-sections etc. but those alternatives do not open element data.
            // In such case only first alternative that opens element data will be opened.
            if (CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.Archicad
                || CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.SketchUp
                || CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.Orbix
                || CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.Jetcad
                || CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.AllianceEST)
            {
            }
            else
            {
                if (_itemAlternativeType == ElreRia.Alternative.AlternativeTypes.ItemAdjuster || _itemAlternativeType == ElreRia.Alternative.AlternativeTypes.BuildupAdjuster)
                {
                    return false;
                }
            }
            return true;
        }
        void filterAttachmentsByRules(SupplierWindow supplierWnd, List<SupplierDataset.AttachmentsRow> allattachments, Dictionary<string, PropertyValueInfo> propertyvalues)
        {
            // Returns true to drop an attachment. The rules run in order (version, language,
            // file-name filter, value-list filter) and the first one that decides wins.
            allattachments.RemoveAll(att =>
            {
                // first check if the currently running cad software
                if ((CadSoftware.HasFlag(ProdLib_Common.ConstsAndEnums.CADSoftware.SketchUp) ||
                    CadSoftware.HasFlag(ProdLib_Common.ConstsAndEnums.CADSoftware.Orbix) ||
                    CadSoftware.HasFlag(ProdLib_Common.ConstsAndEnums.CADSoftware.Archicad)) &&
                    (att.SoftwareVersion > _softwareVersion ||
                    // if the alternative has the same name with another file that has higher software version 
                    // that is lower than the current software version
                    allattachments.Exists(att2 => att2.GUID != att.GUID && att2.IsFileGUIDNull() == false &&
                    getFileNameWithoutVersionTagOrNetCoreSuffix(supplierWnd._supplierdataset.Files.FindByGUID(att2.FileGUID).Filename) == 
                    getFileNameWithoutVersionTagOrNetCoreSuffix(supplierWnd._supplierdataset.Files.FindByGUID(att.FileGUID).Filename) &&
                    att2.SoftwareVersion > att.SoftwareVersion && att2.SoftwareVersion <= _softwareVersion)))
                {
                    return true;
                }

                // Spaces are removed before splitting, so a list like "en, fi" still matches "fi".
                // An empty or null language list means the attachment is not tied to any language.
                if (att.IsLanguagesNull() == false && att.Languages != "" && 
                    !att.Languages.Replace("  ", "").Replace(" ", "").Split(',').Contains(_selectedlocalization))
                {
                    return true;
                }

                // FileNameFilter has to be read from database
                bool filefiltering_expected = false;
                SupplierDataset.ItemsRow itemrow = supplierWnd._supplierdataset.Items.FindByGUID(att.ParentGUID);
                if (itemrow != null && !itemrow.IsFileNameFilterNull())
                {
                    string alternativeFileFilter = itemrow.FileNameFilter;
                    // An empty filter leaves filefiltering_expected false, so the attachment is
                    // kept whatever the match result.
                    if (alternativeFileFilter != "")
                    {
                        filefiltering_expected = true;
                    }

                    foreach (PropertyValueInfo pvi in propertyvalues.Values)
                    {
                        // The <%Name%> placeholders in the filter are replaced with the current
                        // property values before the filter is compiled as a regex. Any regex
                        // characters inside those values stay active in the pattern.
                        alternativeFileFilter = alternativeFileFilter.Replace("<%" + pvi.PropertyName + "%>", pvi.FinalValue);
                    }
                    Regex r = new Regex(alternativeFileFilter, RegexOptions.IgnoreCase);
                    // Only a file name that matches the filter clears the expectation. An
                    // attachment with no file GUID is dropped whenever the filter is non-empty.
                    if (!string.IsNullOrEmpty(att.FileGUID))
                    {
                        Match m = r.Match(supplierWnd._supplierdataset.Files.FindByGUID(att.FileGUID).Filename);
                        if (m.Success)
                            filefiltering_expected = false;
                    }
                }
                if(filefiltering_expected)
                {
                    return true;
                }

                // Only the first attachment-filter property that the attachment has connections
                // for decides the outcome. The break stops the loop after that property even when
                // none of its list values equals the current value, and in that case the
                // attachment is kept.
                foreach (PropertyValueInfo pvi in propertyvalues.Values)
                {
                    if (pvi.PropertyValueRow != null && pvi.PropertyValueRow.ValueListGUID != null && pvi.PropertyValueRow.IsAttachmentFilter)
                    {
                        // and alternative attachment filters are defined
                        if (!att.IsConnectToValuesNull() && att.ConnectToValues != "")
                        {
                            foreach (SupplierDataset.ValueListValuesRow vlvr in supplierWnd._supplierdataset.ValueListValues.Cast<SupplierDataset.ValueListValuesRow>().Where(vlvr => vlvr.ValueListGUID == pvi.PropertyValueRow.ValueListGUID).ToArray())
                            {
                                if (vlvr.IsValueNull() == false)
                                {
                                    if (pvi.FinalValue == vlvr.Value.Split('|').First())
                                    {
                                        // and current property value is not connected to attachment
                                        return !att.ConnectToValues.Contains(vlvr.GUID);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
                return false;
            }
            );
        }
        void filterAlternativesByRules(SupplierWindow supplierWnd, List<Alternative> alternatives)
        {
            // Returns true to drop an alternative. The decision depends on the other alternatives
            // in the same list, so removing items in a different order does not change what is
            // kept.
            alternatives.RemoveAll(alt =>
            {
                // Rule: If there are other similar alternatives than "Schematic" and it is a dxf or dwg or pdf then remove Schematic.
                // If there are some other alternatives that are similar to schematic alternative, then drop it.
                if (alt.SupplierGUID == ElreRia.SystemExtension.BuildUpSupplierGUID && alt.AlternativeType == Alternative.AlternativeTypes.Schematic && alt.StructuralType != ProdLib_Common.ConstsAndEnums.StructuralTypes.PostBeam)
                {
                    Alternative altOther = null;
                    if (alt.Filetype == "dxf" || alt.Filetype == "dwg")
                    {
                        // A dwg 2D drawing is preferred as the replacement, and a dxf drawing is
                        // the fallback. The other alternative must have the same structural type.
                        altOther = alternatives.FirstOrDefault(x => x.AlternativeType == Alternative.AlternativeTypes.Drawing2D && x.Filetype == "dwg" && x.StructuralType == alt.StructuralType);
                        if (altOther == null)
                            altOther = alternatives.FirstOrDefault(x => x.AlternativeType == Alternative.AlternativeTypes.Drawing && x.Filetype == "dxf" && x.StructuralType == alt.StructuralType);
                    }
                    else if (alt.Filetype == "pdf")
                        altOther = alternatives.FirstOrDefault(x => x.AlternativeType == Alternative.AlternativeTypes.OutputsPdf && x.Filetype == "pdf" && x.StructuralType == alt.StructuralType);
                    if(altOther != null)
                        return true;
                }
                // Sketchup plugins have been developed so that there has to be the material library files present at the same folder as the model SAT file. If the model SAT files are not included with
                // the other stuff, then these tcmxml and cvmxml attachments either crash OrbixLink or appear as hollow in SketchUp, so it does not make sense to include them when there is no such SAT alternative available.
                // build up does not have requiresatalternative type, so it must be checked based on not having supplierguid to make sure that we are not looking customobject elements.
                if (alt.AlternativeType == Alternative.AlternativeTypes.RequiresSatAlternative && alt.SupplierGUID != ElreRia.SystemExtension.BuildUpSupplierGUID)
                {
                    // Only the first build-up component is compared. A matching component with a
                    // different structural type further down the list is not considered.
                    Alternative satalt = alternatives.FirstOrDefault(x => x.AlternativeType == Alternative.AlternativeTypes.Component && x.SupplierGUID == ElreRia.SystemExtension.BuildUpSupplierGUID);
                    if (satalt == null || satalt.StructuralType != alt.StructuralType)
                        return true;
                }
                return false;
            }
            );
        }
        public bool downloadAttachmentFiles(Alternative alternative)
        {
            if (alternative == null)
                return false;
            SupplierWindow supplierWnd = GetSupplierWindow(alternative.SupplierGUID);
            if (supplierWnd == null)
                return false;
            bool _retVal = true;
            // If the attachment GUID is not found, currentAttRow is null and the code below fails
            // on it.
            var currentAttRow = supplierWnd._supplierdataset.Attachments.FirstOrDefault(x => x.GUID == alternative.AttachmentGUID);
            List<SupplierDataset.AttachmentsRow> attrows = new List<SupplierDataset.AttachmentsRow>();
            // Need to store all attachments that are related only if we are dealing with Archicad. Orbix, Sketchup and others can not force update 
            // a specific attachment among attachments that has different attachment type or filetype.
            // The related attachments are loaded for component and csharp attachments and property type connections.
            if (CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.Archicad)
            {
                // In Archicad, every attachment with the same parent, name and file type is
                // downloaded together, because they are updated as one set.
                attrows = Helpers.GetAllAttachments(supplierWnd._supplierdataset, alternative.ItemGUID, alternative.SupplierGUID).Where( x => 
                    x.ParentGUID == currentAttRow.ParentGUID && x.Name == currentAttRow.Name && x.FileTypeGUID == currentAttRow.FileTypeGUID).ToList();
            }
            else
            {
                attrows.Add(currentAttRow);
            }
            foreach(var attRow in attrows)
            {
                // Item-extension and C# attachments need their whole folder. They also need the
                // parent folder's files, and C# attachments need the subfolders as well.
                if(attRow.AttachmentTypeGUID == "atttype_itemextension" || attRow.FileTypeGUID == "Filetype_csharp")
                {
                    var filesRow = supplierWnd._supplierdataset.Files.FirstOrDefault(x => x.GUID == attRow.FileGUID);

                    // fetch all files in the same folder, e.g. dll and glbdata files. Currently they are joint into one package when exporting from OrbixDesignStudio.
                    List<SupplierDataset.FilesRow> filerows = supplierWnd._supplierdataset.Files.Where(x => x.FolderGUID == filesRow.FolderGUID).ToList();

                    // fetch all supplier folders in the same level, e.g. dll, TST308C. Theoretically supplier could have done it wrong that
                    // the contents could be just in one folder, but that is currently beyond control, and testing to make sure, that TST type
                    // folder contains dll file and ... is a good thing to have. But for the general case it should not be checked as in such 
                    // case the parent folder must be defined to the attachment to achieve the contents.
                    SupplierDataset.FoldersRow fileFolder = supplierWnd._supplierdataset.Folders.FirstOrDefault(x => x.GUID == filesRow.FolderGUID);
                    // Without a parent folder, only the files next to the attachment are fetched.
                    if (fileFolder.IsParentFolderGUIDNull() == false)//Folder shouldn't be null, because csharp files are only in this folder. 
                    {
                        filerows.AddRange(supplierWnd._supplierdataset.Files.Where(x => x.FolderGUID == fileFolder.ParentFolderGUID).ToList());
                        if (attRow.FileTypeGUID == "Filetype_csharp")
                        {
                            foreach (var sameParentRow in supplierWnd._supplierdataset.Folders.Where(x => x.ParentFolderGUID == fileFolder.GUID).ToList())
                            {
                                filerows.AddRange(supplierWnd._supplierdataset.Files.Where(x => x.FolderGUID == sameParentRow.GUID).ToList());
                            }
                        }
                    }

                    foreach (var filerow in filerows)
                    {
                        // The &= keeps going after a failure, so every file is still attempted and
                        // the result reports whether all of them succeeded.
                        _retVal &= Helpers.checkAndDownload(alternative.SupplierGUID, filerow.GUID, Helpers.GetFullFilePathOnDisk(supplierWnd._supplierdataset, filerow.GUID));
                    }
                }
                else if (attRow.FileTypeGUID == "Filetype_productcard")
                {
                    var filesRow = supplierWnd._supplierdataset.Files.FirstOrDefault(x => x.GUID == attRow.FileGUID);
                    string localPath = Helpers.GetFullFilePathOnDisk(supplierWnd._supplierdataset, filesRow.GUID);
                    // The product-card parts can only be listed after the card itself is on disk.
                    // That is why a failed card download skips its parts.
                    if (Helpers.checkAndDownload(alternative.SupplierGUID, attRow.FileGUID, localPath))
                    {
                        Dictionary<string, string> files = getProductCardFiles(localPath);
                        foreach (var fileKey in files.Keys)
                        {
                            _retVal &= Helpers.checkAndDownload(alternative.SupplierGUID, fileKey, files[fileKey]);
                        }
                    }
                    else
                    {
                        _retVal = false;
                    }
                }
                else
                {
                    var filesRow = supplierWnd._supplierdataset.Files.FirstOrDefault(x => x.GUID == attRow.FileGUID);
                    _retVal &= Helpers.checkAndDownload(alternative.SupplierGUID, attRow.FileGUID, Helpers.GetFullFilePathOnDisk(supplierWnd._supplierdataset, filesRow.GUID));

                }
            }
            // The thumbnail belongs only to the attachment that was asked for, not to the related
            // rows loaded for Archicad.
            if (currentAttRow.IsThumbnailImageFileGUIDNull() == false && currentAttRow.ThumbnailImageFileGUID != "")
            {
                _retVal &= Helpers.checkAndDownload(alternative.SupplierGUID, currentAttRow.ThumbnailImageFileGUID, Helpers.GetFullFilePathOnDisk(supplierWnd._supplierdataset, currentAttRow.ThumbnailImageFileGUID));
            }
            return _retVal;
        }

    }
}
