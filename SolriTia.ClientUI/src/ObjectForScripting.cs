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
    /// (alternatives, a finished download, a ready node page) are kept here.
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
        /// Requests and responses are matched by id, as in TemplateNetScripting.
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

        public void setPreselectedLocalization(string localization)
        {
            this.preselectedLocalization = localization;
        }

        public void setPreselectedItemGuid(string itemGuid)
        {
            this.preselectedItemGuid = itemGuid;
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

        /// <summary>
        /// Called by the window when the files of an attachment have been downloaded.
        /// </summary>
        public void attachmentDownloadFinished(string attachmentGUID)
        {
            this.downloadedAttachmentGUIDs.Add(attachmentGUID);
        }

        /// <summary>
        /// Opens a link or file with its default program.
        /// </summary>
        public string shellExecute(string linkaddress)
        {
            return Helpers.ShellExecute(linkaddress);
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

        /// <summary>
        /// Shows the selected item's alternatives again, filtered by this file name filter.
        /// </summary>
        public void reopen(string filenamefilter)
        {
            enqueue(new ActionInformation(_ownerWindowGUID, ActionInformation.Actions.reopen, filenamefilter ?? ""));
        }
    }
}
