/*
 * Drains a queue of UI actions posted by other parts of the client and carries each one out on the
 * window, one action per timer tick. Each action is matched to the supplier window named in it,
 * falling back to the main supplier window, and logged before it is handled. Most actions end in
 * setSelectedItem, the alternatives builder, an insert or open call, an update or restart, or a
 * settings write. Shared state flows through UserEditedPropertyValues, each supplier window's
 * _propertyValuesWithInfos and _objectForScripting, which the browser page reads back. When the
 * queue is empty the tick instead watches the external FreeCAD helper process and refreshes every
 * supplier window once after it exits. A few static helpers set window ownership across WPF and
 * WinForms, decide group membership of items and expose the current localization.
 */
using CefSharp;
using SolriTia.Logger;
using ElreRia;
using ProdLib_Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CADSoftware = ProdLib_Common.ConstsAndEnums.CADSoftware;

namespace SolriTia.ClientUI
{
    public partial class MainWindow : Window
    {
        #region Events

        /// <summary>
        /// Handles at most one queued action per call, so a burst of queued actions is spread over
        /// several ticks in queue order.
        /// </summary>
        private void _actionTimer_Tick(object sender, EventArgs e)
        {
            // Empty queue: detect the moment the helper process goes from running to exited.
            // processWasActive holds the state seen on the previous tick. Example: tick 1 sees it
            // running and stores true; tick 2 sees it exited, refreshes, then stores false; tick 3
            // does nothing.
            if (ThreadMessageHandler.MessageQueue.Count == 0)
            {
                if (processWasActive && ProdLib_Common.FreeCADHelper.process != null && ProdLib_Common.FreeCADHelper.process.HasExited)
                {
                    foreach (var supw in _suppliersWindows)
                    {
                        // Re-renders each supplier window's current item with no filename filter
                        // and no localization, so values changed by the helper process are picked
                        // up.
                        setSelectedItem(supw.SupplierGUID, supw.SelectedItemGUID, false, false, "", "", false, false);
                    }

                    // Started without waiting for the script to finish.
                    this.wb_documents.ExecuteScriptAsync("updateItemPage();");
                    DMDNotInitialized = false;
                }

                // Recomputed on every empty tick, so it is false both when there is no process and
                // after the exit has been handled.
                processWasActive = ProdLib_Common.FreeCADHelper.process != null && !ProdLib_Common.FreeCADHelper.process.HasExited;

                return;
            }

            ActionInformation actioninfo = ThreadMessageHandler.MessageQueue.Dequeue();

            // An action with no window name, or a name no open supplier window has, is applied to
            // the main supplier window.
            var curSupWindow = _suppliersWindows.Find(x => x.Name == actioninfo.SupplierWindowName);
            if (curSupWindow == null) curSupWindow = MainSupplierWindow;

            var mainWindow = MainWindow.GetMainWindow();
            // Text for the log, either the stand-alone name or the host CAD software followed by a
            // space and its version.
            string cadInfo = mainWindow == null
                ? CADSoftware.StandAlone.ToString()
                : mainWindow.CadSoftware + " " + mainWindow.SoftwareVersion;

            // Every dequeued action is logged here before dispatch, including ones the switch
            // later ignores or abandons.
            Logger.MaterialInsertsLogger.LogMaterialInserts(cadInfo,
                                                            curSupWindow.SupplierGUID,
                                                            curSupWindow.SelectedItemGUID,
                                                            actioninfo,
                                                            curSupWindow._propertyValuesWithInfos);

            switch (actioninfo.Action)
            {
                // Data holds script text, which runs in the documents browser without awaiting a
                // result.
                case ActionInformation.Actions.JavaScript:
                    this.wb_documents.ExecuteScriptAsync(actioninfo.Data);
                    break;
                case ActionInformation.Actions.setSelectedItemGUID:
                case ActionInformation.Actions.SetSelectedItemGUID_FromHTMLPage:
                    // Data holds the item GUID; only the selection is changed here, with no
                    // refresh of property infos.
                    this.setSelectedItemGUID(curSupWindow.SupplierGUID, actioninfo.Data);
                    break;
                case ActionInformation.Actions.setSelectedItem:
                case ActionInformation.Actions.SelectItemByGUID_FromHTMLPage:

                    string itemguid = actioninfo.Data;

                    // Get propertyvalueinfos
                    curSupWindow._propertyValuesWithInfos = ElreRia.Helpers.GetPropertyValuesWithInfo(curSupWindow._supplierdataset, curSupWindow._prodlibdataset, itemguid, _selectedlocalization);

                    setSelectedItem(curSupWindow.SupplierGUID, itemguid, false, true, "", _selectedlocalization, true, false);
                    break;
                case ActionInformation.Actions.renderItemFromResults:
                case ActionInformation.Actions.SelectItemByIndex_FromHTMLPage:
                    // Data must be a decimal index into _itemsOnSelectItemPage; a null or empty
                    // list skips the action.
                    if (_itemsOnSelectItemPage != null && _itemsOnSelectItemPage.Count > 0)
                    {
                        var item = _itemsOnSelectItemPage[Int32.Parse(actioninfo.Data)];

                        // Get propertyvalueinfos
                        curSupWindow._propertyValuesWithInfos = ElreRia.Helpers.GetPropertyValuesWithInfo(curSupWindow._supplierdataset, curSupWindow._prodlibdataset, item.GUID, _selectedlocalization);

                        // Get dependent fileamefilter
                        var filenamefilter = "";

                        // Get modified pvals
                        Dictionary<string, PropertyValueInfo> modpvals = GetModifiedPropertyValues(item.GUID, curSupWindow.SupplierGUID);

                        // Overlays the user's modified values onto the fresh infos and builds the
                        // attachment filename filter from them.
                        foreach (List<PropertyValueInfo> pvaluewithinfos in curSupWindow._propertyValuesWithInfos)
                        {
                            foreach (var propertyvaluewithinfo in pvaluewithinfos)
                            {
                                if (modpvals.ContainsKey(propertyvaluewithinfo.PropertyName))
                                {
                                    // The modified value replaces FinalValue before the pattern
                                    // below is applied, so the filter reflects the user's edit.
                                    propertyvaluewithinfo.FinalValue = modpvals[propertyvaluewithinfo.PropertyName].FinalValue;
                                }

                                if (propertyvaluewithinfo.PropertyValueRow.AttachmentFilenamePattern != null &&
                                    propertyvaluewithinfo.PropertyValueRow.AttachmentFilenamePattern != "")
                                {
                                    // Each property with a pattern overwrites the filter, so the
                                    // last one found wins. Example: pattern "part_<%value%>" with
                                    // FinalValue "M8" gives "part_M8".
                                    filenamefilter = propertyvaluewithinfo.PropertyValueRow.AttachmentFilenamePattern.Replace("<%value%>", propertyvaluewithinfo.FinalValue);
                                }
                            }
                        }

                        setSelectedItem(curSupWindow.SupplierGUID, item.GUID, false, true, filenamefilter, _selectedlocalization, false, false);
                    }
                    break;
                case ActionInformation.Actions.reopen:
                    // Data is used as the filename filter for reopening the currently selected
                    // item.
                    setSelectedItem(curSupWindow.SupplierGUID, curSupWindow.SelectedItemGUID, false, false, actioninfo.Data, "", true, false);
                    break;
                case ActionInformation.Actions.reopenWithFilenameFilter:

                    // Uses the filter stored on the item row instead; if the item is not found or
                    // has no filter, nothing happens.
                    ElreRia.SupplierDataset.ItemsRow di = curSupWindow._supplierdataset.Items.FindByGUID(curSupWindow.SelectedItemGUID);

                    if (di != null && !di.IsFileNameFilterNull() && di.FileNameFilter != "")
                        setSelectedItem(curSupWindow.SupplierGUID, curSupWindow.SelectedItemGUID, false, false, di.FileNameFilter, "", true, false);
                    break;

                case ActionInformation.Actions.showLoading:
                    TextBlock_Loading.Visibility = Visibility.Hidden;
                    break;

                case ActionInformation.Actions.ResetPropertyValues:
                    // Same refresh of the current item as after an edit, but with the last flag
                    // set to true.
                    setSelectedItem(curSupWindow.SupplierGUID, curSupWindow.SelectedItemGUID, false, false, "", "", false, true);
                    break;

                case ActionInformation.Actions.UpdateUserEditedPropertyValue:
                case ActionInformation.Actions.SetPropertyValue_FromHTMLPage:

                    // Get modified pvals
                    string updpropitemGUID = curSupWindow.SelectedItemGUID;
                    var updpropname = actioninfo.Data != null ? actioninfo.Data : "";
                    var updpropvalue = actioninfo.Data2;
                    string updpropguid = null;

                    // Looks up the property GUID by name. The break leaves only the inner loop, so
                    // if a later group holds the same name its GUID is the one kept.
                    foreach (var pvwis in curSupWindow._propertyValuesWithInfos)
                    {
                        foreach (var pi in pvwis)
                        {
                            if (pi.PropertyName == updpropname)
                            {
                                updpropguid = pi.PropertyGUID;
                                break;
                            }
                        }
                    }

                    // The edit is forwarded to the build-up extension only when the name resolved
                    // to a GUID and the supplier has build-up enabled; the null-conditional calls
                    // skip it quietly when the extension or its context is missing.
                    if (updpropguid != null && ElreRia.Helpers.IsBuildUpEnabledSupplier(curSupWindow.SupplierGUID))
                    {
                        (SystemExtension.Get(SystemExtension.BuildUpSupplierGUID) as ISystemExtension)?.
                            SetSupplierContext(curSupWindow.SupplierGUID)?.
                            SetPropertyValue(updpropitemGUID, updpropguid, updpropvalue);
                    }

                    // UserEditedPropertyValues maps item GUID to property name to value; this adds
                    // or overwrites one entry. Example: editing "Length" twice on one item leaves
                    // only the second value.
                    if (!UserEditedPropertyValues.ContainsKey(updpropitemGUID))
                    {
                        UserEditedPropertyValues.Add(updpropitemGUID, new Dictionary<string, string>());
                    }
                    if (UserEditedPropertyValues[updpropitemGUID].ContainsKey(updpropname))
                    {
                        UserEditedPropertyValues[updpropitemGUID][updpropname] = updpropvalue;
                    }
                    else UserEditedPropertyValues[updpropitemGUID].Add(updpropname, updpropvalue);

                    // Re-renders the current item so the stored edit shows on the page.
                    setSelectedItem(curSupWindow.SupplierGUID, curSupWindow.SelectedItemGUID, false, false, "", "", false, false);
                    break;
                case ActionInformation.Actions.ResizeUI:

                    // Forces a layout pass on the background border at its current actual size.
                    Size size = new Size(Border_WindowBackground.ActualWidth, Border_WindowBackground.ActualHeight);
                    Border_WindowBackground.Measure(size);
                    Border_WindowBackground.Arrange(new Rect(new System.Windows.Point(), size));
                    Border_WindowBackground.UpdateLayout();
                    break;

                case ActionInformation.Actions.UpdateSinglePropertyValue:

                    // Data is an index into _itemsOnSelectItemPage, Data2 the property name and
                    // Data3 the value. The entry is keyed by the GUID of the item at that index
                    // and, unlike the edit above, nothing is re-rendered.
                    if (_itemsOnSelectItemPage != null && _itemsOnSelectItemPage.Count > 0)
                    {
                        string propGUID = _itemsOnSelectItemPage[Int32.Parse(actioninfo.Data)].GUID;
                        string propname = actioninfo.Data2;
                        string propvalue = actioninfo.Data3;

                        if (!UserEditedPropertyValues.ContainsKey(propGUID))
                        {
                            UserEditedPropertyValues.Add(propGUID, new Dictionary<string, string>());
                        }
                        if (UserEditedPropertyValues[propGUID].ContainsKey(propname))
                        {
                            UserEditedPropertyValues[propGUID][propname] = propvalue;
                        }
                        else UserEditedPropertyValues[propGUID].Add(propname, propvalue);
                    }
                    break;
                case ActionInformation.Actions.showAlternativesWorkaround:
                    renderItemPage(curSupWindow.SupplierGUID, actioninfo.Data, null);
                    break;
                // Builds the alternatives list for the selected item and hands it to the page
                // through _objectForScripting.
                case ActionInformation.Actions.CreateAlternatives:
                    {
                        // DataDict must hold an int under "requestId" and a bool under
                        // "alwaysHideAlternatives", or the casts throw.
                        int requestid = (int)actioninfo.DataDict["requestId"];

                        // alternativeRequestId is the page's newest request; a request superseded
                        // while queued is dropped, and the return leaves the whole handler.
                        if (_objectForScripting.alternativeRequestId != requestid) return;
                        bool alwaysHideAlternatives = (bool)actioninfo.DataDict["alwaysHideAlternatives"];
                        List<Alternative> results = CreateAlternatives(curSupWindow.SupplierGUID, curSupWindow.SelectedItemGUID, alwaysHideAlternatives, "", "", true, false);

                        // Only the presence of the key counts, not its value.
                        if (actioninfo.DataDict.ContainsKey("addBuildUpAlternatives"))      // not for non native alternatives 
                        {
                            try
                            {
                                ISystemExtension.RepresentorInfo repinfo = new ISystemExtension.RepresentorInfo();
                                // GetRepresentorGuid fills repinfo; build-up alternatives are
                                // added only when it returns a value and repinfo asks for build-up
                                // attachments.
                                if (((ISystemExtension)SystemExtension.Get(SystemExtension.BuildUpSupplierGUID)).GetRepresentorGuid(curSupWindow.SelectedItemGUID, repinfo) != null &&
                                    repinfo._addBuildUpAttachments)
                                {
                                    List<Alternative> alternativesbuildup = CreateAlternatives(SystemExtension.BuildUpSupplierGUID, curSupWindow.SelectedItemGUID, alwaysHideAlternatives, "", "", true, false);

                                    // Any exception while merging is swallowed, leaving results as
                                    // the native list.
                                    if (alternativesbuildup != null)
                                    {
                                        results = ((ISystemExtension)SystemExtension.Get(SystemExtension.BuildUpSupplierGUID)).MergeAlternatives(results, alternativesbuildup);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Rules are applied to the merged list, so build-up alternatives are
                        // filtered too.
                        filterAlternativesByRules(curSupWindow, results);

                        // Remove 3D alternatives unavailable in context of selected part
                        if (results.FirstOrDefault(x => x.AlternativeCategory == Alternative.AlternativeCategories.ThreeD) != null)
                        {
                            ElreRia.SupplierDataset.ItemsRow itemCad3D = curSupWindow._supplierdataset.Items.FindByGUID(curSupWindow.SelectedItemGUID);

                            // Drops every 3D alternative when the item's CADPlatforms flags lack
                            // the Default bit. Example: CADPlatforms 0 removes them; a null value
                            // or a set bit keeps them.
                            if (itemCad3D != null && !itemCad3D.IsCADPlatformsNull() && (itemCad3D.CADPlatforms & (int)CADSoftware.Default) == 0)      // hide 3D when component does not offer it for cad default
                                results.RemoveAll(x => x.AlternativeCategory == Alternative.AlternativeCategories.ThreeD);
                        }

                        // Checked again before publishing, so a superseded request never
                        // overwrites the page's alternatives; the response id tells the page which
                        // request these results answer.
                        if (_objectForScripting.alternativeRequestId != requestid) return;
                        _objectForScripting.alternativeResponseId = requestid;
                        _objectForScripting.alternatives = results;
                    }
                    break;
                // Differs from CreateAlternatives in the last argument to the native call and in
                // that rule filtering, 3D removal and sorting happen only inside the build-up
                // branch; without "addBuildUpAlternatives" the native list is published as
                // returned.
                case ActionInformation.Actions.CreateAlternativesGroupClean:
                    {
                        int requestid = (int)actioninfo.DataDict["requestId"];

                        if (_objectForScripting.alternativeRequestId != requestid) return;
                        bool alwaysHideAlternatives = (bool)actioninfo.DataDict["alwaysHideAlternatives"];
                        List<Alternative> results = CreateAlternatives(curSupWindow.SupplierGUID, curSupWindow.SelectedItemGUID, alwaysHideAlternatives, "", "", true, true);

                        if (actioninfo.DataDict.ContainsKey("addBuildUpAlternatives"))      // not for non native alternatives 
                        {
                            try
                            {
                                ISystemExtension.RepresentorInfo repinfo = new ISystemExtension.RepresentorInfo();
                                if (((ISystemExtension)SystemExtension.Get(SystemExtension.BuildUpSupplierGUID)).GetRepresentorGuid(curSupWindow.SelectedItemGUID, repinfo) != null &&
                                    repinfo._addBuildUpAttachments)
                                {
                                    // The build-up list is still built with the last argument
                                    // false.
                                    List<Alternative> alternativesbuildup = CreateAlternatives(SystemExtension.BuildUpSupplierGUID, curSupWindow.SelectedItemGUID, alwaysHideAlternatives, "", "", true, false);

                                    if (alternativesbuildup != null)
                                    {
                                        results = ((ISystemExtension)SystemExtension.Get(SystemExtension.BuildUpSupplierGUID)).MergeAlternatives(results, alternativesbuildup);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            filterAlternativesByRules(curSupWindow, results);

                            // Remove 3D alternatives unavailable in context of selected part
                            if (results.FirstOrDefault(x => x.AlternativeCategory == Alternative.AlternativeCategories.ThreeD) != null)
                            {
                                ElreRia.SupplierDataset.ItemsRow itemCadClean3D = curSupWindow._supplierdataset.Items.FindByGUID(curSupWindow.SelectedItemGUID);

                                if (itemCadClean3D != null && !itemCadClean3D.IsCADPlatformsNull() && (itemCadClean3D.CADPlatforms & (int)CADSoftware.Default) == 0)      // hide 3D when component does not offer it for cad default
                                    results.RemoveAll(x => x.AlternativeCategory == Alternative.AlternativeCategories.ThreeD);
                            }

                            // Orders by ascending Index; List.Sort is not stable, so alternatives
                            // with equal Index may change places.
                            results.Sort((Alternative x, Alternative y) => { if (x.Index == y.Index) return 0; return x.Index < y.Index ? -1 : 1; });
                        }

                        if (_objectForScripting.alternativeRequestId != requestid) return;
                        _objectForScripting.alternativeResponseId = requestid;
                        _objectForScripting.alternatives = results;
                    }
                    break;
                case ActionInformation.Actions.StartExternalDownload:
                    {
                        // In shell mode Data is opened by the system shell only when it parses as
                        // an absolute http or https URI; anything else is just logged, and both
                        // paths return without touching the page.
                        if (ObjectForScripting.ShellExecuteDownloads)
                        {
                            Uri downloadUri;
                            if (Uri.TryCreate(actioninfo.Data, UriKind.Absolute, out downloadUri) &&
                                (downloadUri.Scheme == Uri.UriSchemeHttp || downloadUri.Scheme == Uri.UriSchemeHttps))
                            {
                                Process pr = new Process();
                                pr.StartInfo = new ProcessStartInfo(downloadUri.AbsoluteUri);
                                pr.StartInfo.CreateNoWindow = false;
                                pr.StartInfo.UseShellExecute = true;
                                pr.Start();
                            }
                            else
                            {
                                CommonHelpers.WriteLogLine("External download ignored, not an http(s) address: " + actioninfo.Data);
                            }
                            return;
                        }

                        // Otherwise Data is treated as a file path and wrapped into a single
                        // alternative for the page.
                        Alternative alt = new Alternative();

                        // Extension without its dot. Example: a path ending in "b.step" gives
                        // "step"; a path with no extension gives "".
                        var filetypeVar = string.Concat(Path.GetExtension(actioninfo.Data).Where(c => c != '.'));
                        if (filetypeVar is null) filetypeVar = "";

                        alt.Filetype = filetypeVar;
                        // Looks up the alternative types under a key such as "Filetype_step".
                        getAlternativeTypesWithFileTypeGUID("Filetype_" + filetypeVar, alt);
                        alt.setAlternativeFunctionality(CadSoftware, SoftwareVersion);

                        alt.ItemGUID = "external_download";
                        alt.FilePath = actioninfo.Data;
                        alt.ImagePath = filetypeToImage(alt.Filetype);
                        alt.Index = 0;
                        alt.Text = Path.GetFileName(actioninfo.Data);
                        // Cleared first, so the page sees exactly this one alternative.
                        _objectForScripting.alternatives.Clear();
                        _objectForScripting.alternatives.Add(alt);

                        // The page is told the download is ready without waiting for the script's
                        // result.
                        this.wb_documents.EvaluateScriptAsync("notifyDownloadReady();");
                        break;
                    }
                case ActionInformation.Actions.dragAlternative:
                    {
                        dragAlternative(curSupWindow._supplierdataset, actioninfo.Alternative);
                        break;
                    }
                case ActionInformation.Actions.OpenAlternative:
                case ActionInformation.Actions.TriggerOpenAttachment:
                    {
                        // A failure while changing the DXF text is logged and the open still goes
                        // ahead with the alternative's previous TextInDXF.
                        try
                        {
                            actioninfo.Alternative.TextInDXF = ChangeTextInDxf(actioninfo.Alternative);
                        }
                        catch (Exception ex)
                        {
                            CommonHelpers.WriteLogLine(ex.Message);
                        }

                        openAlternative(curSupWindow._supplierdataset, actioninfo.Alternative);
                        break;
                    }
                case ActionInformation.Actions.InsertAlternative:
                case ActionInformation.Actions.TriggerInsertAttachment:
                    // An alternative without a supplier GUID is inserted under the current
                    // window's supplier; the action must carry a non-null Alternative.
                    if (string.IsNullOrEmpty(actioninfo.Alternative.SupplierGUID))
                    {
                        actioninfo.Alternative.SupplierGUID = curSupWindow.SupplierGUID;
                    }
                    insertAlternative(actioninfo.Alternative);
                    break;

                case ActionInformation.Actions.InsertAlternativePropertyValues:
                case ActionInformation.Actions.TriggerInsertModule:
                    // The "alt" entry must hold an Alternative, since its SupplierGUID is read
                    // right away; "pvals" may come out null through the as cast and is passed on
                    // as it is.
                    Alternative altobj = actioninfo.DataDict["alt"] as Alternative;
                    Dictionary<string, PropertyValueInfo> propvalobj = actioninfo.DataDict["pvals"] as Dictionary<string, PropertyValueInfo>;

                    if (string.IsNullOrEmpty(altobj.SupplierGUID))
                    {
                        altobj.SupplierGUID = curSupWindow.SupplierGUID;
                    }

                    insertAlternative(altobj, propvalobj);
                    break;

                case ActionInformation.Actions.DownloadUpdateManually:
                    // Runs on the thread pool, so the handler returns at once while the updater
                    // works.
                    Task.Run(() =>
                    {
                        StartUpdaterAndDoUpdateAction(false, true, 0);
                    });
                    break;
                case ActionInformation.Actions.DownloadAndInstallUpdate:
                    {
                        // Starts the download and install, then closes this window.
                        UpdateManager um = new UpdateManager();
                        um.DownloadAndInstallLatestSetup();
                        Close();
                        break;
                    }
                case ActionInformation.Actions.AutoUpdateSuppliers:
                    {
                        var inf = actioninfo;
                        // Data must be the GUID of a supplier in the window's prodlib dataset; the
                        // updater is started only when it is found, and the GUID itself is not
                        // passed on.
                        var supplier = curSupWindow._prodlibdataset.Suppliers.FindByGUID(inf.Data);

                        if (supplier != null)
                        {
                            Task.Run(() =>
                            {
                                StartUpdaterAndDoUpdateAction(true, false, 0);
                            });
                        }
                    }
                    break;
                case ActionInformation.Actions.CancelRestartUI:

                    try
                    {
                        // In stand-alone mode the window is closed before the restart event is
                        // raised; any exception from either step is swallowed.
                        if (CadSoftware == CADSoftware.StandAlone)
                            Close();

                        OnRestartUI?.Invoke(this, actioninfo.RestartUIEventArgs);
                    }
                    catch (Exception)
                    {
                        // Nothing..
                    }
                    break;
                case ActionInformation.Actions.UpdateLibraryFinished:
                    {
                        // Data is the supplier GUID; it must exist in the supplier dataset, since
                        // its Name is read without a null check.
                        string supplierguid = actioninfo.Data;
                        string suppliername = curSupWindow._supplierdataset.Supplier.FindByGUID(supplierguid).Name;

                        if (!UseCentralizedDataStorage)
                        {
                            // A stand-alone client with a build-up supplier hands the update to
                            // the post-installer and kills its own process, so nothing after it
                            // runs; if the executable is missing the normal update below is used.
                            if (CadSoftware == CADSoftware.StandAlone && UpdateManager.IsBuildUpEnabledSupplier(supplierguid))
                            {
                                // Restart PostInstaller with Supplier = supplierguid
                                String postinstallerexe = FileHelpers.PathCombine(AssemblyDirectory, "ProdLib_PostInstaller.exe");
                                if (File.Exists(postinstallerexe))
                                {
                                    System.Diagnostics.Process.Start(postinstallerexe, "/updatesupplier " + "/restartstandalone " + supplierguid);
                                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                                    return;
                                }
                            }

                            UpdateManager um = new UpdateManager();
                            um.runFrom = CadSoftware;

                            // A failed database update returns without closing or restarting. For
                            // a custom library the window closes first and the result of the
                            // update is not checked.
                            if (!curSupWindow._isCustomLibrary)
                            {
                                if (!um.UpdateSupplierDatabase(supplierguid, suppliername))
                                {
                                    return;
                                }
                            }
                            else
                            {
                                Close();
                                um.UpdateMyLibSupplierDatabase(supplierguid);
                            }

                            // Restarts in the way the host needs: stand-alone restarts the
                            // application, AutoCAD receives the supplier name only, and other
                            // hosts receive name and GUID.
                            switch (CadSoftware)
                            {
                                case CADSoftware.StandAlone:
                                    System.Windows.Forms.Application.Restart();
                                    break;
                                case CADSoftware.AutoCAD:
                                    Close();
                                    OnRestartUI?.Invoke(this, new RestartUIEventArgs() { SupplierName = suppliername });
                                    break;
                                default:
                                    Close();
                                    OnRestartUI?.Invoke(this, new RestartUIEventArgs() { SupplierName = suppliername, SupplierGUID = supplierguid });
                                    break;
                            }
                        }
                        else
                        {
                            MessageBox.Show("While connected to centralized data storage you do not have the privileges to update libraries.", "ProdLib");
                        }
                    }
                    break;
                case ActionInformation.Actions.OnConfigurationSubmitted:
                    {
                        LibrarySettingsData configdata = actioninfo.LibrarySettingsData;

                        // Supplier languages come from a comma-separated list, trimmed and
                        // lowercased. Example: " EN, de" gives "en" and "de".
                        var supplierlanguages = curSupWindow._prodlibdataset.Suppliers.FindByGUID(curSupWindow.SupplierGUID).Languages.Split(',').Select(l => l.Trim().ToLower()).ToList();
                        var availablelanguages = configdata.localization.available.ToList();

                        // The chosen language is accepted when either the supplier or the page's
                        // available list contains it; the match is exact, so "DE" does not match
                        // "de". Otherwise the localization stays as it was.
                        if (supplierlanguages.Contains(configdata.localization.selected))
                        {
                            _selectedlocalization = configdata.localization.selected;
                        }
                        else if (availablelanguages.Contains(configdata.localization.selected))
                        {
                            _selectedlocalization = configdata.localization.selected;
                        }

                        // Adds a settings row for a supplier seen for the first time, otherwise
                        // updates its localization, then writes the whole dataset to XML.
                        var librow = _librarysettingsdataset.Libraries.FindBySupplierGUID(curSupWindow.SupplierGUID);
                        if (librow == null)
                        {
                            librow = _librarysettingsdataset.Libraries.AddLibrariesRow(curSupWindow.SupplierGUID, _selectedlocalization, 0, 0);
                        }
                        else librow.Localization = _selectedlocalization;

                        // Write Settings to XML
                        _librarysettingsdataset.WriteXml(_librarysettingspath);
                    }
                    break;
                case ActionInformation.Actions.OnSoftwareSettingsSubmitted:
                    {
                        SoftwareSettingsData usconfigdata = actioninfo.SoftwareSettingsData;

                        // Singles must already hold at least one row.
                        _usersettings.Singles[0].ReOpenUIAfterInsert = usconfigdata.reopenAfterInsertion.selected;
                        _usersettings.Singles[0].UseProxy = usconfigdata.useProxy.selected;

                        // Construct proxy address.. taking care of an existing chance that user provided incomplete proxy address
                        if (usconfigdata.proxyAddress.selected == "") _usersettings.Singles[0].ProxyServerAndPort = "";
                        else
                        {
                            try
                            {
                                UriBuilder uribuilder = new UriBuilder(new Uri(usconfigdata.proxyAddress.selected));
                                uribuilder.Port = usconfigdata.proxyPort.selected;
                                _usersettings.Singles[0].ProxyServerAndPort = uribuilder.Uri.AbsoluteUri;
                            }
                            catch (Exception exc)
                            {
                                CommonHelpers.WriteLogLine(exc.Message);

                                if (usconfigdata.proxyAddress.selected.Length > 1 &&
                                    !usconfigdata.proxyAddress.selected.StartsWith("http://") &&
                                    !usconfigdata.proxyAddress.selected.StartsWith("https://"))
                                {
                                    try
                                    {
                                        UriBuilder uribuilder = new UriBuilder(new Uri("https://" + usconfigdata.proxyAddress.selected));
                                        uribuilder.Port = usconfigdata.proxyPort.selected;
                                        _usersettings.Singles[0].ProxyServerAndPort = uribuilder.Uri.AbsoluteUri;
                                    }
                                    catch (Exception ex)
                                    {
                                        CommonHelpers.WriteLogLine(ex.Message);
                                        _usersettings.Singles[0].ProxyServerAndPort = "";
                                    }
                                }
                                else _usersettings.Singles[0].ProxyServerAndPort = "";
                            }
                        }

                        _usersettings.Singles[0].ProxyUsername = usconfigdata.proxyUsername.selected;
                        _usersettings.Singles[0].ProxyPassword = usconfigdata.proxyPassword.selected;

                        // Save settings
                        writeUserSettings();

                        // Keeps this session in step with the stored setting.
                        _reopenUI = usconfigdata.reopenAfterInsertion.selected;
                    }
                    break;

                case ActionInformation.Actions.SelectUiTab:
                case ActionInformation.Actions.SwitchProject:
                // These three actions all make the window visible and raise OnShow with true.
                case ActionInformation.Actions.ShowWindow: this.Visibility = Visibility.Visible; this.OnShow?.Invoke(this, true); break;
                case ActionInformation.Actions.ShowAbout:
                    {
                        AboutBox frm = new AboutBox(SolriTiaVersion.GetVersionString());
                        // Modal, so the handler waits until the dialog is closed and later actions
                        // stay queued.
                        frm.ShowDialog();
                        break;
                    }
                case ActionInformation.Actions.ShowExtensionDocument:
                    {
                        // Data is the request GUID; the request is dropped when it has no call
                        // data or no handler is attached yet.
                        var requestGUID = actioninfo.Data;
                        if (!ThreadMessageHandler.ExtensionCallDatas.ContainsKey(requestGUID)) break;
                        if (_onCADExtensionRequested == null) break; // no libs docking loaded yet
                        var data = ThreadMessageHandler.ExtensionCallDatas[requestGUID];
                        _onCADExtensionRequested(this, new CADRequestEventArgs() { RequestGUID = requestGUID, Data = data });
                        break;
                    }
                case ActionInformation.Actions.ShowExtensionDocumentSameProcess:
                    {
                        // Same lookup, but the request is handled directly in this process without
                        // the handler check.
                        var requestGUID = actioninfo.Data;
                        if (!ThreadMessageHandler.ExtensionCallDatas.ContainsKey(requestGUID)) break;
                        var data = ThreadMessageHandler.ExtensionCallDatas[requestGUID];
                        SameProcess_OnCADEXtensionRequested(new CADRequestEventArgs() { RequestGUID = requestGUID, Data = data});
                        break;
                    }
                case ActionInformation.Actions.DownloadAttachment:
                    // Download runs synchronously, and the page is told about it only afterwards,
                    // by attachment GUID.
                    downloadAttachmentFiles(actioninfo.Alternative);
                    _objectForScripting.attachmentDownloadFinished(actioninfo.Alternative.AttachmentGUID);
                    break;
                case ActionInformation.Actions.ActivateConfigurator:
                    {
                        var itemGUID = actioninfo.Data;
                        var title = actioninfo.Data2;
                        activateConfiguratorBrowser(itemGUID, title);
                        break;
                    }
                case ActionInformation.Actions.HideConfigurators:
                    hideConfiguratorBrowsers(actioninfo.Data);
                    break;
                case ActionInformation.Actions.TriggerDXFToPNG:
                    // Renders the drawing under "drawing" on the placeholder canvas with
                    // interaction and line types off, zoomed to its extents, and saves a PNG to
                    // the URI under "target".
                    PlaceholderCanvas.MouseActionsEnabled = false;
                    PlaceholderCanvas.DisplayLineTypes = false;
                    PlaceholderCanvas.Objects = (DrawingObjectDictionary)actioninfo.DataDict["drawing"];
                    PlaceholderCanvas.RefreshItems();
                    PlaceholderCanvas.ZoomExtents();
                    PlaceholderCanvas.DrawGraphics();
                    // Lets the UI process the pending redraw so the snapshot captures the drawn
                    // graphics.
                    AllowUIToUpdate();
                    SnapShotPNG(PlaceholderCanvas, new Uri((string)actioninfo.DataDict["target"]), 1.0);
                    // Cleared so the canvas does not keep the drawing after the snapshot.
                    PlaceholderCanvas.Objects.Clear();
                    break;
            }
        }

        /// <summary>
        /// Records the finished flag and result for a pending extension request; an unknown request
        /// GUID is ignored.
        /// </summary>
        public static void UpdateExtensionCallData(string requestGUID, bool finished, string result)
        {
            ExtensionCallData data = null;
            ThreadMessageHandler.ExtensionCallDatas.TryGetValue(requestGUID, out data);

            if (data != null)
            {
                data.HasFinished = finished;
                data.ResultValue = result;
            }
        }
        #endregion

        #region functions

        private void wb_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            MessageBox.Show("Console message: " + e.Message);
        }

        /// <summary>
        /// Makes a WinForms form the owner of a WPF window through the interop helper's Owner
        /// handle.
        /// </summary>
        public static void setOwner(System.Windows.Forms.Form ownerForm, System.Windows.Window window)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            helper.Owner = ownerForm.Handle;
        }

        /// <summary>
        /// Makes the WinForms form a child of the WPF window through the Win32 SetParent call.
        /// </summary>
        public static void setOwner(System.Windows.Window ownerwindow, System.Windows.Forms.Form childForm)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(ownerwindow);
            SetParent(childForm.Handle.ToInt32(), helper.Handle.ToInt32());
        }

        /// <summary>
        /// An empty group includes every item; an item with no group bindings is always included;
        /// an item with bindings is included only when one of them is the selected group. Example:
        /// an item bound only to "A" is excluded when "B" is selected.
        /// </summary>
        private bool includeItem(string selectedgroup, string itemguid, Dictionary<string, Dictionary<string, ElreRia.SupplierDataset.GroupBindingsRow>> allgroupbindings)
        {
            if (selectedgroup == "") return true;

            if (allgroupbindings.ContainsKey(itemguid))
            {
                if (allgroupbindings[itemguid].ContainsKey(selectedgroup))
                {
                    return true;
                }
                else return false;
            }
            else return true;
        }

        #endregion

        #region localsettings

        /// <summary>
        /// Returns the shared localization that OnConfigurationSubmitted changes.
        /// </summary>
        public static string getLocalization()
        {
            return _selectedlocalization;
        }
        #endregion
    }
}
