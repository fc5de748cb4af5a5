using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElreRia;
using ProdLib_Common;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// The "dotNetInterface" object of the documents browser. The page's JavaScript calls it; each
    /// request that needs the window is queued as an ActionInformation for the owner supplier
    /// window and handled by MainWindow's action timer. Answers the window has for the page
    /// (alternatives, a finished download, a ready node page) are kept here for the page to poll.
    /// </summary>
    public class ObjectForScripting
    {
        /// <summary>
        /// When set, downloads started in the browser are handed to the default browser.
        /// </summary>
        public static bool ShellExecuteDownloads = false;

        private ElreRia.CADData _caddata;
        private ElreRia.LibrarySettings _librarysettingsdataset;
        private ElreRia.PropertyValues _usereditedpropertyvalues;
        private ConstsAndEnums.CADSoftware _cadSoftware;
        private decimal _softwareVersion;
        private ElreRia.UserSettings _usersettings;
        private string _ownerWindowGUID = null;
        private string supplierGUID = null;
        private string preselectedItemGuid = "";
        private string preselectedLocalization = "";
        private string readyNodePageGUID = "";
        private HashSet<string> downloadedAttachmentGUIDs = new HashSet<string>();

        /// <summary>
        /// Requests and responses are matched by id, as in TemplateNetScripting: while they differ,
        /// pollAlternatives returns an empty string.
        /// </summary>
        public int alternativeRequestId = -1;
        public int alternativeResponseId = -1;
        public List<Alternative> alternatives = new List<Alternative>();

        public ObjectForScripting(ElreRia.CADData caddata, ElreRia.LibrarySettings librarysettingsdataset, ElreRia.PropertyValues usereditedpropertyvalues, ConstsAndEnums.CADSoftware cadSoftware, decimal softwareVersion, ElreRia.UserSettings usersettings)
        {
            this._caddata = caddata;
            this._librarysettingsdataset = librarysettingsdataset;
            this._usereditedpropertyvalues = usereditedpropertyvalues;
            this._cadSoftware = cadSoftware;
            this._softwareVersion = softwareVersion;
            this._usersettings = usersettings;
        }

        private void enqueue(ActionInformation actioninfo)
        {
            ThreadMessageHandler.MessageQueue.Enqueue(actioninfo);
        }

        /// <summary>
        /// Actions queued afterwards belong to this supplier's window. Nothing changes when no
        /// supplier window is open for the GUID.
        /// </summary>
        public void setSupplierGUID(string GUID)
        {
            SupplierWindow sw = MainWindow.GetSupplierWindow(GUID);
            if (sw == null) return;
            this.supplierGUID = GUID;
            this._ownerWindowGUID = sw.InstanceGUID;
        }

        public string getSupplierGUID()
        {
            return this.supplierGUID;
        }

        public void setPreselectedLocalization(string localization)
        {
            this.preselectedLocalization = localization;
        }

        public string getPreselectedLocalization()
        {
            return this.preselectedLocalization;
        }

        public void setPreselectedItemGuid(string itemGuid)
        {
            this.preselectedItemGuid = itemGuid;
        }

        public string getPreselectedItemGuid()
        {
            return this.preselectedItemGuid;
        }

        /// <summary>
        /// A user configuration is the JSON of a PropertyValues (item GUID -> property name ->
        /// value), given as the text itself or as the path of a file holding it. Its values become
        /// the user's edited values, and the first item GUID is returned to be preselected. Null
        /// when the configuration cannot be read or names no item.
        /// </summary>
        public string loadUserConfiguration(string configuration)
        {
            try
            {
                string json = File.Exists(configuration) ? File.ReadAllText(configuration) : configuration;
                PropertyValues values = JsonHelpers.Deserialize<PropertyValues>(json);
                if (values == null || values.Count == 0) return null;
                foreach (var item in values)
                {
                    _usereditedpropertyvalues[item.Key] = item.Value;
                }
                return values.Keys.First();
            }
            catch (Exception ex)
            {
                CommonHelpers.WriteLogLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The dataset of an open supplier window, or null.
        /// </summary>
        public SupplierDataset GetSupplierDataset(string supplierGUID)
        {
            return MainWindow.GetSupplierWindow(supplierGUID)?._supplierdataset;
        }

        /// <summary>
        /// Called by the window when the "~" page of a node has been written.
        /// </summary>
        public void setNodePageReady(string nodeGUID)
        {
            this.readyNodePageGUID = nodeGUID;
        }

        public bool isNodePageReady(string nodeGUID)
        {
            return this.readyNodePageGUID == nodeGUID;
        }

        /// <summary>
        /// Called by the window when the files of an attachment have been downloaded.
        /// </summary>
        public void attachmentDownloadFinished(string attachmentGUID)
        {
            this.downloadedAttachmentGUIDs.Add(attachmentGUID);
        }

        public bool isAttachmentDownloaded(string attachmentGUID)
        {
            return this.downloadedAttachmentGUIDs.Contains(attachmentGUID);
        }

        /// <summary>
        /// Opens a link or file with its default program.
        /// </summary>
        public string shellExecute(string linkaddress)
        {
            return Helpers.ShellExecute(linkaddress);
        }

        public void executeJavaScript(string script)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.JavaScript, script));
        }

        public void renderItemPage(string itemGUID)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.showAlternativesWorkaround, itemGUID));
        }

        public void setSelectedItem(string itemGUID)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.setSelectedItem, itemGUID));
        }

        public void setSelectedItemGUID(string itemGUID)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.setSelectedItemGUID, itemGUID));
        }

        /// <summary>
        /// Selects the item at this index of the item table of the current page.
        /// </summary>
        public void renderItemFromResults(int index)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.renderItemFromResults, index.ToString()));
        }

        public void setPropertyValue(string propertyname, string value)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.UpdateUserEditedPropertyValue, propertyname, value ?? ""));
        }

        /// <summary>
        /// Sets a property value of the item at this index of the item table of the current page.
        /// </summary>
        public void setItemPropertyValue(int index, string propertyname, string value)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.UpdateSinglePropertyValue, index.ToString(), propertyname, value ?? ""));
        }

        public void resetPropertyValues()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.ResetPropertyValues));
        }

        /// <summary>
        /// Shows the selected item's alternatives again, filtered by this file name filter.
        /// </summary>
        public void reopen(string filenamefilter)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.reopen, filenamefilter ?? ""));
        }

        public void reopenWithFilenameFilter()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.reopenWithFilenameFilter));
        }

        public void showLoading()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.showLoading));
        }

        public void resizeUI()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.ResizeUI));
        }

        /// <summary>
        /// Asks for the alternatives of the selected item and returns the request id; the page
        /// polls pollAlternatives until the answer to this id is there.
        /// </summary>
        public int requestAlternatives(bool alwaysHideAlternatives, bool addBuildUpAlternatives, bool groupClean)
        {
            int requestid = ++alternativeRequestId;
            Dictionary<string, object> dataDict = new Dictionary<string, object>();
            dataDict.Add("requestId", requestid);
            dataDict.Add("alwaysHideAlternatives", alwaysHideAlternatives);
            if (addBuildUpAlternatives) dataDict.Add("addBuildUpAlternatives", true);
            enqueue(new ActionInformation(_ownerWindowGUID, groupClean ? ActionInformation.Actions.CreateAlternativesGroupClean : ActionInformation.Actions.CreateAlternatives, dataDict));
            return requestid;
        }

        public string pollAlternatives()
        {
            if (alternativeRequestId == alternativeResponseId)
            {
                return JsonHelpers.Serialize<List<Alternative>>(new List<Alternative>(alternatives));
            }
            return "";
        }

        /// <summary>
        /// The alternative at this index of the last answered list, or null.
        /// </summary>
        private Alternative alternativeAt(int index)
        {
            return index >= 0 && index < alternatives.Count ? alternatives[index] : null;
        }

        public void openAlternative(int index)
        {
            Alternative alt = alternativeAt(index);
            if (alt != null) enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.OpenAlternative, alt));
        }

        public void insertAlternative(int index)
        {
            Alternative alt = alternativeAt(index);
            if (alt != null) enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.InsertAlternative, alt));
        }

        public void dragAlternative(int index)
        {
            Alternative alt = alternativeAt(index);
            if (alt != null) enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.dragAlternative, alt));
        }

        public void downloadAttachment(int index)
        {
            Alternative alt = alternativeAt(index);
            if (alt != null) enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.DownloadAttachment, alt));
        }

        public void activateConfigurator(string pageid, string url)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.ActivateConfigurator, pageid, url));
        }

        public void hideConfigurators(string currentpageid)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.HideConfigurators, currentpageid));
        }

        /// <summary>
        /// The page's library settings form, as JSON of a LibrarySettingsData.
        /// </summary>
        public void submitConfiguration(string json)
        {
            LibrarySettingsData data = JsonHelpers.Deserialize<LibrarySettingsData>(json);
            if (data != null) enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.OnConfigurationSubmitted, data));
        }

        /// <summary>
        /// The page's software settings form, as JSON of a SoftwareSettingsData.
        /// </summary>
        public void submitSoftwareSettings(string json)
        {
            SoftwareSettingsData data = JsonHelpers.Deserialize<SoftwareSettingsData>(json);
            if (data != null) enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.OnSoftwareSettingsSubmitted, data));
        }

        public void updateLibrary(string supplierguid)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.UpdateLibraryFinished, supplierguid));
        }

        public void autoUpdateSuppliers(string supplierguid)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.AutoUpdateSuppliers, supplierguid));
        }

        public void downloadUpdateManually()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.DownloadUpdateManually));
        }

        public void downloadAndInstallUpdate()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.DownloadAndInstallUpdate));
        }

        /// <summary>
        /// Asks the CAD program to open the library again, loading this user configuration.
        /// </summary>
        public void restartUI(string userConfigurationToLoad)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.CancelRestartUI, new RestartUIEventArgs() { SupplierGUID = supplierGUID, UserConfigurationToLoad = userConfigurationToLoad }));
        }

        public void showWindow()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.ShowWindow));
        }

        public void showAbout()
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.ShowAbout));
        }

        /// <summary>
        /// Calls the ICADExtension in this file of the supplier, in the CAD program's process or in
        /// this one, and returns the request GUID; getExtensionCallResult gives the result once the
        /// call has finished.
        /// </summary>
        public string callCADExtension(string fileGUID, string parameters, bool sameProcess)
        {
            SupplierDataset supplierdataset = GetSupplierDataset(supplierGUID);
            if (supplierdataset == null) return "";
            string requestGUID = Helpers.CreateGUID();
            ThreadMessageHandler.ExtensionCallDatas[requestGUID] = new ExtensionCallData()
            {
                SupplierGuid = supplierGUID,
                CADSoftware = _cadSoftware,
                Parameters = parameters,
                DllFilePath = Helpers.GetFullFilePathOnDisk(supplierdataset, fileGUID)
            };
            enqueue(new ActionInformation(_ownerWindowGUID, sameProcess ? ActionInformation.Actions.ShowExtensionDocumentSameProcess : ActionInformation.Actions.ShowExtensionDocument, requestGUID));
            return requestGUID;
        }

        /// <summary>
        /// Null until the call has finished.
        /// </summary>
        public string getExtensionCallResult(string requestGUID)
        {
            ExtensionCallData data;
            if (ThreadMessageHandler.ExtensionCallDatas.TryGetValue(requestGUID, out data) && data.HasFinished)
            {
                return data.ResultValue;
            }
            return null;
        }
    }
}
