/*
 * Dynamic updater that inspects elements added or modified in a transaction and defers all
 * follow-up work to ApplicationClass.ProcessActions. When a create-similar selection is pending,
 * it first queues schema transfer for the added elements. It then queues an elevator action for
 * family instances whose family name has a fixed prefix, and logs the item GUIDs of added elements
 * that carry the stored schema. Modified elevator instances queue the same action. Every exception
 * is caught and dropped, so Execute never throws back into Revit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriteRia
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;
    using ElreRia;
    using ProdLib_Common;
    using static ProdLib_Common.ConstsAndEnums;
    using ProdLibExtensibleStorage;

    /// <summary>
    /// Upon modification to the dependent element, update the count
    /// property of the dependent element to represent the number of
    /// times the host element has been modified.
    /// </summary>
    public class ElementUpdater : IUpdater
    {
        /// <summary>
        /// The fixed GUID combined with the add-in id forms the identity returned by GetUpdaterId.
        /// </summary>
        AddInId mAddinId = null;
        UpdaterId mUpdaterId = null;

        public ElementUpdater(AddInId id)
        {
            mAddinId = id;
            mUpdaterId = new UpdaterId(mAddinId, new Guid("BF2AA2F6-2FE8-4D0A-BA73-1681C1FF1967"));
        }

        // update to be executed.
        public void Execute(UpdaterData data)
        {
            try
            {
                Document doc = data.GetDocument();

                ICollection<ElementId> addedElementsIds = data.GetAddedElementIds();
                // Schema transfer runs before the elevator and logging loop, and only while a
                // create-similar selection is pending.
                if (ApplicationClass._CreateSimilarSelection != null)
                    TransferProdLibSchema(doc, addedElementsIds is null ? null : addedElementsIds.ToList());

                List<string> ProdLibSchemaItemGUIDs = new();
                foreach (ElementId id in addedElementsIds)
                {
                    Element el = doc.GetElement(id);

                    // elevator 
                    if (el is FamilyInstance && ((FamilyInstance)el).Symbol.FamilyName.StartsWith("KONE_Elevator"))
                    {
                        ApplicationClass.ProcessActions.Enqueue(new ActionInformation("", ActionInformation.Actions.ElevatorCreated, ((FamilyInstance)el).Id.Value.ToString(), "", ""));
                    }

                    // Only the item GUID is needed for logging, so the supplier GUID is discarded.
                    if (ReadItemAndSupplierGuidsFromSchema(el, out var itemGUID, out _))
                    {
                        ProdLibSchemaItemGUIDs.Add(itemGUID);
                    }
                }

                if (ProdLibSchemaItemGUIDs.Count > 0)
                {
                    // A single log entry covers the whole batch of added schema items, and it
                    // always carries the Beams structural type.
                    SolriTia.Logger.Logger.Log(ProdLibSchemaItemGUIDs, $"{CADSoftware.Revit} {ApplicationClass.CADVersion}", "", StructuralTypes.Beams, true);
                }


                foreach (ElementId id in data.GetModifiedElementIds())
                {
                    Element el = doc.GetElement(id);

                    // Modified instances queue the same ElevatorCreated action as added ones.
                    if (el is FamilyInstance && ((FamilyInstance)el).Symbol.FamilyName.StartsWith("KONE_Elevator"))
                    {
                        ApplicationClass.ProcessActions.Enqueue(new ActionInformation("", ActionInformation.Actions.ElevatorCreated, ((FamilyInstance)el).Id.Value.ToString(), "", ""));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetAdditionalInformation()
        {
            return "ElementUpdater";
        }

        public ChangePriority GetChangePriority()
        {
            // Decides where this updater falls in the order Revit runs updaters.
            return ChangePriority.DoorsOpeningsWindows;
        }

        public UpdaterId GetUpdaterId()
        {
            return mUpdaterId;
        }

        public string GetUpdaterName()
        {
            return "ElementUpdater"; ;
        }

        // copy old created schema to newly created object
        private void TransferProdLibSchema(Document doc, List<ElementId> addedIds)
        {
            // Takes a snapshot of the pending selection as a list so it can be indexed in step
            // with the added ids.
            var similarTypes = ApplicationClass._CreateSimilarSelection?.ToList();
            // Ids are paired by position, so the counts must match; e.g. 3 added elements and 2
            // selected sources transfer nothing.
            if (similarTypes is null || addedIds is null || similarTypes.Count() == 0 || addedIds.Count() == 0 || similarTypes.Count() != addedIds.Count())
                return;
                
            ActionInformation callerInformation = null;
            int counter = -1;
            foreach (var id in addedIds)
            {
                counter++;
                SchemaDbObject dbObject = new();

                Element newElement = doc.GetElement(id);
                // Schema data on the new element's type takes precedence, so the source element's
                // data is used only when the type has none.
                Element typeElement = SchemaBase.GetTypeElement(newElement);
                if (typeElement != null && dbObject.HasEntity(typeElement) && dbObject.Load(typeElement))
                {
                    // schema data copy from type prevents from transfering schema from copied instance
                    if (callerInformation is null)
                        callerInformation = new ActionInformation("", ActionInformation.Actions.TransferProdLibDataTypeInstance, new Dictionary<string, object>());
                    // Keyed by the new element's id as a string; a fresh schema object follows so
                    // the next element does not overwrite the one just stored.
                    callerInformation.DataDict[newElement.Id.Value.ToString()] = dbObject;
                    dbObject = new();
                    continue;
                }

                // transfer ProdLib schema data from source to newly created copy
                Element selectedType = doc.GetElement(similarTypes[counter]);
                if (dbObject.HasEntity(selectedType) && dbObject.Load(selectedType))
                {
                    if (callerInformation is null)
                        callerInformation = new ActionInformation("", ActionInformation.Actions.TransferProdLibDataTypeInstance, new Dictionary<string, object>());
                    callerInformation.DataDict[newElement.Id.Value.ToString()] = dbObject;
                    dbObject = new();
                    continue;
                }
            }

            // All transfers are queued as a single action, and only if at least one element
            // received data.
            if (callerInformation != null)
                ApplicationClass.ProcessActions.Enqueue(callerInformation);
        }

        #region local functions

        /// <summary>
        /// Gets the item and supplier GUIDs from the given Revit element.
        /// </summary>
        /// <param name="elem">The Revit element.</param>
        /// <param name="itemGUID">The item GUID.</param>
        /// <param name="supplierGUID">The supplier GUID.</param>
        /// <returns>True if the GUIDs are successfully retrieved; otherwise, false.</returns>
        private bool ReadItemAndSupplierGuidsFromSchema(Element elem, out string itemGUID, out string supplierGUID)
        {
            // Reads only the stored schema; unlike EditCommandClass's helper, native walls,
            // floors, roofs and ceilings return false here.
            itemGUID = supplierGUID = null;

            // PL standard object
            SchemaDbObject dbObject = new();
            if (dbObject.HasEntity(elem))
            {
                if (!dbObject.Load(elem))
                    return false;

                itemGUID = dbObject.ItemGuid;
                supplierGUID = dbObject.SupplierGuid;

                return true;
            }

            return false;
        }

        #endregion local functions
    }
}
