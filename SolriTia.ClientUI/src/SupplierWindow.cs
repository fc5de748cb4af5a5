using System.Collections.Generic;
using ElreRia;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// One supplier library opened in the MainWindow: its datasets, the item selected in it and the
    /// property values of that item. MainWindow.GetOrCreateSupplierWindow creates and fills it.
    /// </summary>
    public class SupplierWindow
    {
        public string SupplierGUID;
        /// <summary>
        /// Actions queued from this supplier's pages carry it as their OwnerWindowGUID.
        /// </summary>
        public string InstanceGUID = Helpers.CreateGUID();
        /// <summary>
        /// The name that an action's SupplierWindowName refers to.
        /// </summary>
        public string Name { get { return InstanceGUID; } }
        public string SelectedItemGUID = "";
        public string LastClickedItemGUID = "";
        public string _supplierName = "";
        public bool _isCustomLibrary = false;
        public SupplierDataset _supplierdataset = new SupplierDataset();
        public SolriTiaDataset _prodlibdataset = new SolriTiaDataset();
        public List<List<PropertyValueInfo>> _propertyValuesWithInfos;

        public SupplierWindow(string supplierGUID)
        {
            SupplierGUID = supplierGUID;
        }
    }
}
