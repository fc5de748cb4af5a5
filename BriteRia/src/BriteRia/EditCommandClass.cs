/*
 * Reopens the product selection window in update mode so the user can change elements already
 * placed in the model. Execute reads the first selected element's item and supplier identifiers
 * through GetItemAndSupplierGuidsFromElement. That helper handles elements that carry the stored
 * schema and also, when the build-up extension is installed, walls without a curtain grid, floors,
 * roofs and ceilings. Execute prefills the window with the stored property values, language and
 * attachment name, and the window's insert request is only queued to
 * ApplicationClass.ProcessActions. window_OnEditRequested applies a request to every id saved in
 * _editedElementsIds, so it relies on Execute having captured the selection on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RevitUtils;
using RevitUtilsUI;
using Autodesk.Revit.Attributes;
using ElreRia;
using ProdLibExtensibleStorage;
using SolriTia.IPCCommon;
using DaldeVo;
using System.Windows;
using System.IO;
using SolriTia.Logger;
using ProdLib_Common;
using static ProdLib_Common.ConstsAndEnums;
using System.Globalization;

namespace BriteRia
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction around the command, so any document
    /// change made from it must open its own.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    class EditCommandClass : AbstractCommandClassForSupplier
    {
        /// <summary>
        /// Holds the whole selection captured in Execute, not just the first element;
        /// window_OnEditRequested iterates it later, after Execute has returned.
        /// </summary>
        public ICollection<ElementId> _editedElementsIds;

        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // If the window left open by a previous run cannot be closed, the command fails before
            // reading the selection.
            if (!IPCWrapper_MainWindow.CloseLastInstance())
                return Autodesk.Revit.UI.Result.Failed;

            // Stores this instance in the shared base-class field before the entry point is set up
            // from commandData.
            _currentCommandClassInstance = this;
            SetCommandEntryPoint(commandData);

            // With an empty selection no window is shown, yet the command still returns Succeeded.
            _editedElementsIds = UIDoc.Selection.GetElementIds();
            if (_editedElementsIds.Count > 0)
            {
                // Only the first selected element decides the item, supplier and prefilled values;
                // the availability check requires every selected element to share the same item
                // and supplier GUIDs.
                ElementId elemId = _editedElementsIds.First();
                Element elem = UIDoc.Document.GetElement(elemId);

                // Starts null and is passed by ref, so the helper creates and loads the schema
                // object and hands it back here for reading InsertArgs.
                SchemaDbObject? loadedSchema = null;
                if (GetItemAndSupplierGuidsFromElement(elem, out string itemGUID, out string supplierGUID, out bool editable, ref loadedSchema, out bool isSupplierInstalled))
                {
                    if (!isSupplierInstalled)
                    {
                        // Fallback display name is the GUID without its prefix, e.g. "Supplier_X1"
                        // becomes "X1"; it is replaced by the dataset row's Name when the GUID is
                        // found.
                        string supplierName = supplierGUID.Replace("Supplier_", "");
                        var prodLibDataset = InsertEditTools.GetSolriTiaDataset();
                        if (prodLibDataset != null)
                        {
                            SolriTiaDataset.SuppliersRow supplier = prodLibDataset.Suppliers.FindByGUID(supplierGUID);
                            if (supplier != null)
                                supplierName = supplier.Name;
                        }

                        MessageBox.Show("Supplier " + supplierName + " is not installed. Please install it before editing this element.", "ProdLib", MessageBoxButton.OK, MessageBoxImage.Information);
                        return Autodesk.Revit.UI.Result.Failed;
                    }

                    // build user edited values
                    PropertyValues uesrEditedValues = new();
                    // Each stored key is renamed with Helpers.ModifyParameterName; if two keys map
                    // to the same name, the later value overwrites the earlier one. The result is
                    // grouped under the item GUID.
                    if (loadedSchema.InsertArgs?.PropertyValues != null)
                    {
                        Dictionary<string, string> tempDict = new();
                        foreach (KeyValuePair<string, string> kvp in loadedSchema.InsertArgs.PropertyValues)
                        {
                            string changedKey = Helpers.ModifyParameterName(kvp.Key);
                            string value = kvp.Value;
                            tempDict[changedKey] = value;
                        }
                        uesrEditedValues[itemGUID] = tempDict;
                    }

                    IPCWrapper_MainWindow queue_window;
                    queue_window = new();
                    queue_window.CadSoftware = CADSoftware.Revit;
                    // Parsed with the invariant culture so the decimal separator does not depend
                    // on the user's locale.
                    queue_window.SoftwareVersion = Convert.ToDecimal(ApplicationClass.CADVersion, CultureInfo.InvariantCulture);
                    // The insert request goes to queue_window_OnEditRequested, which only enqueues
                    // it, so the document is not edited from inside the window's event.
                    queue_window.OnInsertRequested += new EventHandler<InsertRequestEventArgs>(queue_window_OnEditRequested);
                    queue_window.OnCADEXtensionRequested += AbstractCommandClassForSupplier.queue_window_OnCADEXtensionRequested;
                    // Marks the window as updating an existing element and passes along the
                    // attachment name stored at insert time, which may be null.
                    queue_window.updateMode = true;
                    queue_window.updateAttachmentName = loadedSchema.InsertArgs?.AttachementName;

                    // The structural type is set only when one can be determined for the element;
                    // otherwise the window keeps its own value.
                    StructuralTypes? structuralType = InsertEditTools.GetStructuralType(elem);
                    if (structuralType != null)
                        queue_window.RevitStructuralType = (StructuralTypes)structuralType;

                    queue_window.UserEditedPropertyValues = uesrEditedValues;
                    queue_window.PreselectedItemGUID = itemGUID;
                    if (!String.IsNullOrEmpty(loadedSchema.InsertArgs?.Lang))
                        queue_window.PreselectedLocalization = loadedSchema.InsertArgs.Lang;

                    // Static, so the supplier GUID is shared by every window instance, not just
                    // this one.
                    IPCWrapper_MainWindow.MainSupplierGUID = supplierGUID;

                    queue_window.Show();
                }
            }

            // Also reached when the element has no readable identifiers, so that case reports
            // success without showing anything.
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Gets the item and supplier GUIDs from the given Revit element.
        /// </summary>
        /// <param name="elem">The Revit element.</param>
        /// <param name="itemGUID">The item GUID.</param>
        /// <param name="supplierGUID">The supplier GUID.</param>
        /// <param name="editable">Whether the item is editable.</param>
        /// <param name="schema">The schema object.</param>
        /// <param name="isSupplierInstalled">Whether the supplier is installed.</param>
        /// <returns>True if the GUIDs are successfully retrieved; otherwise, false.</returns>
        public static bool GetItemAndSupplierGuidsFromElement(Element elem, out string itemGUID, out string supplierGUID, out bool editable, ref SchemaDbObject? schema, out bool isSupplierInstalled)
        {
            // Outputs are reset first; isSupplierInstalled defaults to true, so every false return
            // reports the supplier as installed.
            itemGUID = supplierGUID = null;
            editable = false;
            isSupplierInstalled = true;

            // Creates a schema object only when the caller passed null; through ref the caller's
            // variable then refers to it.
            schema ??= new SchemaDbObject();

            // PL standard object
            if (schema.HasEntity(elem))
            {
                // An element that has the entity but fails to load, or whose stored type is not an
                // item, is rejected rather than treated as a native Revit element.
                if (!schema.Load(elem))
                    return false;

                if (schema.Type != SchemaDbObject.TypeItems)
                    return false;

                itemGUID = schema.ItemGuid;
                supplierGUID = schema.SupplierGuid;
                editable = schema.IsItemEditable;
                // Installed means the supplier's dataset file exists on disk at the helper's path.
                isSupplierInstalled = File.Exists(Helpers.GetSupplierDatasetPath(supplierGUID));

                return true;
            }
            // Revit types
            else
            {
                // Without the build-up extension, elements that carry no schema are never
                // editable.
                if (SystemExtension.IsBuildUpInstaled())
                {
                    // Curtain walls have a non-null CurtainGrid and fall through to the final
                    // false, since they match none of the later branches.
                    if (elem is Wall && ((Wall)elem).CurtainGrid == null)
                    {
                        itemGUID = SystemExtension.BuildUpAnyWallGUID;
                        supplierGUID = SystemExtension.BuildUpSupplierGUID;
                        editable = true;
                        isSupplierInstalled = File.Exists(ElreRia.Helpers.GetSupplierDatasetPath(SystemExtension.BuildUpSupplierGUID));

                        return true;
                    }
                    else if (elem is Floor)
                    {
                        itemGUID = SystemExtension.BuildUpAnyFloorGUID;
                        supplierGUID = SystemExtension.BuildUpSupplierGUID;
                        editable = true;
                        isSupplierInstalled = File.Exists(ElreRia.Helpers.GetSupplierDatasetPath(SystemExtension.BuildUpSupplierGUID));

                        return true;
                    }
                    else if (elem is RoofBase)
                    {
                        itemGUID = SystemExtension.BuildUpAnyRoofGUID;
                        supplierGUID = SystemExtension.BuildUpSupplierGUID;
                        editable = true;
                        isSupplierInstalled = File.Exists(ElreRia.Helpers.GetSupplierDatasetPath(SystemExtension.BuildUpSupplierGUID));

                        return true;
                    }
                    else if (elem is Ceiling)
                    {
                        itemGUID = "BuildUpAnyCeiling";
                        supplierGUID = SystemExtension.BuildUpSupplierGUID;
                        editable = true;
                        isSupplierInstalled = File.Exists(ElreRia.Helpers.GetSupplierDatasetPath(SystemExtension.BuildUpSupplierGUID));

                        return true;
                    }
                }
            }
            return false;
        }

        // processes events from queue window inside autodesk context
        private void queue_window_OnEditRequested(object sender, InsertRequestEventArgs insertInfo)
        {
            // Wraps the request as an InsertEditStructuralObject action in the shared queue
            // instead of acting on it directly.
            ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null, ActionInformation.Actions.InsertEditStructuralObject, insertInfo));
        }

        // processes events from queue window inside autodesk context
        public void window_OnEditRequested(object sender, InsertRequestEventArgs insertInfo)
        {
            // Clears the shared record of added element ids before any edit creates new ones.
            ApplicationClass.ClearAddedElementsIds();

            Document doc = UIDoc.Document;
            // The supplier dataset is chosen by the GUID carried in the request, not by the one
            // stored on the element.
            InsertEditTools editTools = new(UIDoc, CommandData, InsertEditTools.GetSupplierDataset(insertInfo.SupplierGUID), InsertEditTools.GetSolriTiaDataset());
            foreach (ElementId elemId in _editedElementsIds)
            {
                // The same request object is reused and overwritten for each element, so each edit
                // call sees only the current element's id in both its long and int forms.
                insertInfo.UpdateMode = true;
                insertInfo.SelectedObjectIdLong = elemId.Value;
                insertInfo.SelectedObjectId = (int)elemId.Value;

                // ToLower makes the check case-insensitive, so ".DLL" also runs the item
                // extension; a non-empty result string is shown as a message. Requests matching no
                // branch are skipped for that element.
                if (Path.GetExtension(insertInfo.FullFilename).ToLower() == ".dll")
                {
                    string updateResult = editTools.launchItemExtension(insertInfo);
                    if (updateResult != "") MessageBox.Show(updateResult);
                }
                else if (insertInfo.StructuralType == StructuralTypes.Family || insertInfo.StructuralType == StructuralTypes.Columns || insertInfo.StructuralType == StructuralTypes.Beams)
                    editTools.insertFamilyObject(insertInfo);
                else if (insertInfo.StructuralType == StructuralTypes.Walls)
                    editTools.insertSystemFamilyWall(insertInfo);
                else if (insertInfo.StructuralType == StructuralTypes.Floors)
                    editTools.insertSystemFamilyFloor(insertInfo);
                else if (insertInfo.StructuralType == StructuralTypes.Roofs)
                    editTools.insertSystemFamilyRoof(insertInfo);
            }
        }
    }
}
